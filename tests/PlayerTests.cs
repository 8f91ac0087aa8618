using System;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class PlayerGameFixture : IDisposable
{
	public readonly string data = Path.Combine(Path.GetTempPath(), "game-tests-" + Path.GetRandomFileName());
	public readonly bool running;
	public PlayerGameFixture()
	{
		Game.Boot(data);
		running = Game.NewGame();
	}
	public void Dispose()
	{
		Game.Shutdown();
		try { Directory.Delete(data, true); } catch (IOException) { }
	}
}

public class PlayerTests : IClassFixture<PlayerGameFixture>
{
	readonly PlayerGameFixture game;
	readonly ITestOutputHelper o;
	public PlayerTests(PlayerGameFixture f, ITestOutputHelper o) { game = f; this.o = o; Assert.True(f.running, "new game running"); }

	static void Tick(int frames = 10) { Game.RunFrames(frames); }

	static void Send(NetworkAction a) { NetworkMessageRelay.instance.SendNetworkAction(a); Tick(); }

	[Fact]
	public void PickaxeHitDigsTheVoxelAndGivesOre()
	{
		var p = Player.instance;
		var pick = p.equipment.GetComponentInChildren<Pickaxe>(true);
		ResourceInfo iron = SaveState.GetResInfoFromId(VoxelManager.instance.GetVoxelType(new Vector3Int(10, 19, 10)).oreTypeUniqueId);
		int before = p.inventory.GetResourceCount(iron);
		Vector3Int coord = new Vector3Int(10, 19, 10);
		for (int i = 0; i < 20 && VoxelManager.instance.GetVoxelType(coord) != null; i++)
		{
			var voxel = VoxelManager.instance.GetVoxelType(coord);
			o.WriteLine("hit " + i + " " + voxel + " strength " + pick.strength + " tier " + pick.miningTier);
			Send(new HitVoxelAction { previousMaterial = voxel.uniqueId, info = new HitVoxelInfo { coord = coord, digPower = pick.strength,
				minBreakStrength = VoxelManager.instance.GetAdjustedVoxelHardness(coord, voxel.minBreakStrength) } });
		}
		o.WriteLine("after " + VoxelManager.instance.GetVoxelType(coord) + " iron " + p.inventory.GetResourceCount(iron) + " was " + before);
		Assert.Null(VoxelManager.instance.GetVoxelType(coord));
		Assert.True(p.inventory.GetResourceCount(iron) > before);
	}

	static ResourceInfo Res(string name) => AssetLoader.Load<ResourceInfo>(name);

	[Fact]
	public void HandCraftTakesIngredientsAndAddsOutputAfterTheCraftTime()
	{
		var inv = Player.instance.inventory;
		ResourceInfo ingot = Res("Copper Ingot"), wire = Res("Copper Wire");
		int ingots = inv.GetResourceCount(ingot), wires = inv.GetResourceCount(wire);
		Send(new CraftAction { info = new CraftInfo(), resID = wire.uniqueId, amount = 1 });
		Assert.Equal(ingots - 1, inv.GetResourceCount(ingot));
		Assert.Equal(wires, inv.GetResourceCount(wire));
		Assert.True(Game.RunUntil(() => inv.GetResourceCount(wire) == wires + 2, 300), "wire after the craft time");
		Assert.True(Player.instance.crafting.craftingQueue.isEmpty);
	}

	[Fact]
	public void CancelledCraftGivesTheIngredientsBack()
	{
		var inv = Player.instance.inventory;
		ResourceInfo ingot = Res("Iron Ingot"), frame = Res("Iron Frame");
		int ingots = inv.GetResourceCount(ingot), frames = inv.GetResourceCount(frame);
		Send(new CraftAction { info = new CraftInfo(), resID = frame.uniqueId, amount = 3 });
		Assert.Equal(ingots - 6, inv.GetResourceCount(ingot));
		Send(new CraftAction { info = new CraftInfo(), clear = true });
		Assert.Equal(ingots, inv.GetResourceCount(ingot));
		Assert.Equal(frames, inv.GetResourceCount(frame));
		Assert.True(Player.instance.crafting.craftingQueue.isEmpty);
	}

	[Fact]
	public void CraftWithoutIngredientsOrNegativeAmountFails()
	{
		var inv = Player.instance.inventory;
		ResourceInfo frame = Res("Iron Frame");
		int ingots = inv.GetResourceCount(Res("Iron Ingot"));
		Send(new CraftAction { info = new CraftInfo(), resID = frame.uniqueId, amount = -1 });
		Send(new CraftAction { info = new CraftInfo(), resID = frame.uniqueId, amount = ingots });
		Assert.Equal(ingots, inv.GetResourceCount(Res("Iron Ingot")));
		Assert.True(Player.instance.crafting.craftingQueue.isEmpty);
	}

	[Fact]
	public void KeyItemsAreKeptOnceAndConsumed()
	{
		var key = AssetLoader.Load<KeyItemData>("Key Elevator Pass");
		GameState.instance.AddKeyItem(key);
		GameState.instance.AddKeyItem(key);
		Assert.True(GameState.instance.CheckForKeyItem(key));
		GameState.instance.ConsumeKeyItem(key);
		Assert.False(GameState.instance.CheckForKeyItem(key));
	}

	[Fact]
	public void SortConsolidatesThePlayerInventory()
	{
		var inv = Player.instance.inventory;
		ref Inventory raw = ref inv.myInv;
		ResourceInfo ore = Res("Iron Ore");
		int total = inv.GetResourceCount(ore);
		int last = raw.myStacks.Length - 1;
		raw.AddResourcesToSlot(ore.uniqueId, last, out _, 1);
		Assert.Equal(ore.uniqueId, raw.myStacks[last].info?.uniqueId);
		Send(new SortInventoryAction { info = new SortInventoryInfo { inventoryIndex = -1 } });
		Assert.True(raw.myStacks[last].isEmpty);
		Assert.Equal(total + 1, inv.GetResourceCount(ore));
		Assert.Equal(1, raw.myStacks.Count(st => !st.isEmpty && st.info == ore));
	}

	[Fact]
	public void ToolbarSelectsTheEquipmentInItsSlot()
	{
		var p = Player.instance;
		ResourceInfo pick = Res("Mining Pick");
		int slot = p.toolbar.GetInfoSetIndex(pick);
		o.WriteLine("pick slot " + slot);
		Assert.True(slot >= 0);
		p.toolbar.Select(slot);
		Tick();
		Assert.Equal(pick, p.toolbar.selectedInfo);
		Assert.NotNull(p.equipment.GetEquipment<Pickaxe>(p.toolbar.selectedInfo));
	}

	[Fact]
	public void TeleportMovesThePlayerAboveThePad()
	{
		var pad = new Vector3(20, 20, 30);
		UIManager.instance.teleporterMenu.TeleportTo(MachineInstanceRef<TeleporterPadInstance>.INVALID_REFERENCE, pad);
		Tick(2);
		o.WriteLine("player at " + Player.instance.fpcontroller.transform.position);
		Assert.Equal(pad + 3f * Vector3.up, Player.instance.fpcontroller.transform.position);
	}

	/// <summary>A container built on the ground as the player's builder sends it; its id.</summary>
	uint BuildChest(Vector3Int at)
	{
		var list = MachineManager.instance.GetMachineList<ChestInstance, ChestDefinition>(MachineTypeEnum.Chest);
		int count = list.curCount;
		ResourceInfo container = Res("Container");
		Send(new SimpleBuildAction { info = new SimpleBuildInfo { machineType = container.uniqueId, minGridPos = at, variationIndex = -1 },
			resourceCostID = container.uniqueId, resourceCostAmount = 1 });
		Assert.Equal(count + 1, list.curCount);
		return list.myArray[count].commonInfo.instanceId;
	}

	[Fact]
	public void ChestTakesAStackFromThePlayerGivesItBackAndLimitsItsSlots()
	{
		var inv = Player.instance.inventory;
		uint id = BuildChest(new Vector3Int(40, 20, 20));
		Assert.True(MachineManager.instance.GetRefFromId(id, out MachineInstanceRef<ChestInstance> chest));
		ResourceInfo ore = Res("Copper Ore");
		int ores = inv.GetResourceCount(ore);
		int slot = Array.FindIndex(inv.myInv.myStacks, st => st.info == ore);
		// a click on the stack in the player's grid while the chest is open
		Inventory.TransferResourcesWithPlayer(chest, true, 0, slot, SlotTransferMode.All, inv.myInv.myStacks[slot]);
		Tick();
		int moved = chest.Get().GetInventory().GetResourceCount(ore.uniqueId);
		o.WriteLine("moved " + moved + " of " + ores);
		Assert.True(moved > 0);
		Assert.Equal(ores - moved, inv.GetResourceCount(ore));

		Send(new ResizeStorageLimitAction { info = new ResizeStorageLimitInfo { machineID = id, targetLimit = 4 } });
		Assert.Equal(4, chest.Get().restrictInputToSlots);

		Send(new TakeAllAction { info = new TakeAllInfo { machineIDs = new[] { id } } });
		Assert.Equal(0, chest.Get().GetInventory().GetResourceCount(ore.uniqueId));
		Assert.Equal(ores, inv.GetResourceCount(ore));
	}

	[Fact]
	public void MouseBufferMovesAStackToAnotherSlot()
	{
		var inv = Player.instance.inventory;
		ResourceInfo brick = Res("Biobrick");
		int count = inv.GetResourceCount(brick);
		int from = Array.FindIndex(inv.myInv.myStacks, st => st.info == brick);
		int to = Array.FindLastIndex(inv.myInv.myStacks, st => st.isEmpty);
		MouseCursorBuffer.instance.TryPickUpFromMyInventory(from, SlotTransferMode.All);
		Tick();
		o.WriteLine("buffer " + MouseCursorBuffer.instance.uiStack.count + " from " + from + " to " + to);
		Assert.True(inv.myInv.myStacks[from].isEmpty);
		Assert.Equal(count, MouseCursorBuffer.instance.uiStack.count);
		MouseCursorBuffer.instance.TryTransferToMyInventorySlot(SlotTransferMode.All, to);
		Tick();
		Assert.Equal(brick, inv.myInv.myStacks[to].info);
		Assert.Equal(count, inv.myInv.myStacks[to].count);
		Assert.True(MouseCursorBuffer.instance.uiStack.isEmpty);
	}

	[Fact]
	public void PickupGivesItsRewardAndIsRemoved()
	{
		var inv = Player.instance.inventory;
		ResourceInfo scrap = Res("Scrap Ore");
		int before = inv.GetResourceCount(scrap);
		Interaction pickup = Interaction.registry[LevelObjects.PICKUP_ID];
		pickup.Interact();
		Tick();
		Assert.Equal(before + 3, inv.GetResourceCount(scrap));
		Assert.True(pickup == null, "pickup removed");
	}

	[Fact]
	public void DoorOpensOnlyWithTheKeyItemAndConsumesIt()
	{
		var key = AssetLoader.Load<KeyItemData>("Key Elevator Pass");
		Interaction door = Interaction.registry[LevelObjects.DOOR_ID];
		GameObject panel = Wiring.Get<GameObject>(door, "_toggleObject");
		door.Interact();
		Tick();
		Assert.True(panel.activeSelf, "closed without the key");
		GameState.instance.AddKeyItem(key);
		door.Interact();
		Tick();
		Assert.False(panel.activeSelf, "opened with the key");
		Assert.False(GameState.instance.CheckForKeyItem(key), "key consumed");
	}

	[Fact]
	public void PedestalIsUsedOnce()
	{
		PedestalInteraction pedestal = UnityEngine.Object.FindObjectOfType<PedestalInteraction>();
		GameObject disk = Wiring.Get<GameObject>(pedestal, "recipeDisk");
		pedestal.Interact();
		Assert.True(Game.RunUntil(() => !disk.activeSelf, 200), "disk taken after its animation");
		Assert.True(Wiring.Get<bool>(pedestal, "interacted"));
	}

	[Fact]
	public void HoverPackLiftsThePlayerOnJump()
	{
		var fpc = Player.instance.fpcontroller;
		Stilts pack = Player.instance.equipment.hoverPack;
		GameState.instance.gameModeSettings.Values[(int)EGameModeSettingType.Player_HoverpackAlwaysAvailable].BoolValue = true;
		try
		{
			Rigidbody body = Wiring.Get<Rigidbody>(fpc, "m_Rigidbody");
			// the jump key on the ground jumps; pressed again in the air it starts the hover pack
			Wiring.Field(fpc, "jumpDownThisFixedFrame", true);
			Tick(1);
			o.WriteLine("active " + pack.active + " velocity " + body.velocity + " pos " + body.position);
			Assert.False(pack.active);
			Assert.True(body.velocity.y > 0, "jumped");
			Wiring.Field(fpc, "jumpDownThisFixedFrame", true);
			Tick(1);
			o.WriteLine("active " + pack.active + " velocity " + body.velocity + " pos " + body.position);
			Assert.True(pack.active);
			Assert.Equal(pack.raiseSpeed, body.velocity.y, 3);
		}
		finally
		{
			GameState.instance.gameModeSettings.Values[(int)EGameModeSettingType.Player_HoverpackAlwaysAvailable].BoolValue = false;
		}
	}

	[Fact]
	public void VehicleSwapsTheBodyForTheVehicleAndBack()
	{
		var fpc = Player.instance.fpcontroller;
		Collider body = Wiring.Get<Collider>(fpc, "bodyCollider"), vehicle = Wiring.Get<Collider>(fpc, "pvCollider");
		fpc.ToggleVehicle();
		Tick(1);
		Assert.True(vehicle.enabled && !body.enabled);
		Assert.Equal(Wiring.Get<float>(fpc, "vehicleDrag"), Wiring.Get<Rigidbody>(fpc, "m_Rigidbody").drag);
		fpc.ToggleVehicle();
		Tick(1);
		Assert.True(body.enabled && !vehicle.enabled);
	}

	[Fact]
	public void PickaxeHitsBreakABoulderForItsReward()
	{
		var pm = PropStreaming.PropManager.instance;
		var inv = Player.instance.inventory;
		var pick = Player.instance.equipment.GetComponentInChildren<Pickaxe>(true);
		StreamableData boulders = GameObject.Find("Boulders").GetComponent<StreamableData>();
		PropStreaming.SpawnData spawn = boulders.spawnDataCollections[0].spawnData[0];
		ResourceInfo limestone = Res("Limestone");
		int before = inv.GetResourceCount(limestone);
		for (int i = 0; i < 5 && pm.GetPropState(spawn.lookup, out var state) && state.isAlive; i++)
		{
			o.WriteLine("hit " + i + " health " + state.currentHealth);
			Send(new HitDestructibleAction { info = new HitDestructibleInfo { hitStrength = pick.strength, impactPos = new[] { spawn.matrix.GetPosition() }, impactRadius = 1, propLookups = new[] { spawn.lookup } } });
		}
		Assert.True(pm.GetPropState(spawn.lookup, out var end));
		Assert.False(end.isAlive, "boulder broken");
		Assert.Equal(before + 5, inv.GetResourceCount(limestone));
	}

	[Fact]
	public void PropProbe()
	{
		var pm = PropStreaming.PropManager.instance;
		o.WriteLine("types " + string.Join(",", pm.propDataLookup.Keys));
		StreamableData boulders = GameObject.Find("Boulders").GetComponent<StreamableData>();
		var sp = boulders.spawnDataCollections[0].spawnData[0];
		int ci = VoxelManager.ConvertChunkIdToColumnArrayIndex(sp.lookup.chunkID);
		var arr = Wiring.Get<PropStreaming.ChunkData[]>(pm, "chunkDataArray");
		o.WriteLine("chunk " + sp.lookup.chunkID + " idx " + ci + " of " + VoxelManager.GetNumChunks() + " arr " + arr?.Length + " el " + (arr?[ci] != null));
		if (arr?[ci] != null) o.WriteLine("pd " + arr[ci].prefabData.Count + " lookup " + (arr[ci].prefabLookup == null ? "null" : string.Join(",", arr[ci].prefabLookup.Keys)));
		o.WriteLine("state " + pm.GetPropState(sp.lookup, out var st0) + " " + st0.isAlive + " " + st0.currentHealth + " lookup " + (Player.instance.audio.actionSoundTypeLookup == null));
		try { boulders.destructibleData.OnBreak(sp.lookup, 1, 1, Vector3.zero, true); } catch (Exception e) { o.WriteLine("onbreak " + e); }
		try { o.WriteLine("dmg " + pm.DamageProp(sp.lookup, 5, 1, Vector3.zero, true)); } catch (Exception e) { o.WriteLine(e.ToString()); }
		foreach (var f in UnityEngine.Object.FindObjectsOfType<Frobbable>()) o.WriteLine("frob " + f.name + " " + f.lookup + " at " + f.transform.position);
	}

	[Fact]
	public void Probe()
	{
		var p = Player.instance;
		o.WriteLine("pos " + p.transform.position);
		foreach (var r in p.inventory.GetAllResourceTypes()) o.WriteLine(r.name + " " + p.inventory.GetResourceCount(r));
		o.WriteLine("toolbar sel " + p.toolbar.selectedInfo);
		o.WriteLine("equip " + string.Join(",", p.equipment.GetComponentsInChildren<Equipment>(true).Select(e => e.GetType().Name + ":" + e.info)));
		o.WriteLine("voxel at 10,15,10 " + VoxelManager.instance.GetVoxelType(new Vector3Int(10, 15, 10)));
		o.WriteLine("voxel at 10,19,10 " + VoxelManager.instance.GetVoxelType(new Vector3Int(10, 19, 10)));
	}
}
