using System;
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Xunit.Abstractions;

/// <summary>
/// Tests share the fixture's game. Changed game-mode settings are reset in finally, and the pick is
/// selected again after other toolbar items.
/// </summary>
public class PlayerTests : IClassFixture<NewGameFixture>
{
	readonly NewGameFixture game;
	readonly ITestOutputHelper o;
	public PlayerTests(NewGameFixture f, ITestOutputHelper o) { game = f; this.o = o; Assert.True(f.running, "new game running"); }

	static void Tick(int frames = 10) { Game.RunFrames(frames); }

	/// <summary>
	/// Every action is followed by ten frames so the host has run it before the asserts.
	/// </summary>
	static void Send(NetworkAction a) { NetworkMessageRelay.instance.SendNetworkAction(a); Tick(); }

	/// <summary>The game's own resource of that name (its lookup by id).</summary>
	internal static ResourceInfo Res(string name) => SaveState.GetResInfoFromId(AssetLoader.Load<ResourceInfo>(name).uniqueId);

	[Fact]
	public void HandCraftTakesIngredientsAndAddsOutputAfterTheCraftTime()
	{
		var inv = Player.instance.inventory;
		ResourceInfo ingot = Res("Copper Ingot"), wire = Res("Copper Wire");
		int ingots = inv.GetResourceCount(ingot), wires = inv.GetResourceCount(wire);
		// One craft costs 1 ingot at once but yields its 2 wires only when the craft time ends.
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
		// 3 frames take 6 ingots up front, 2 a frame.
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
		// At 2 ingots a frame, as many frames as there are ingots cannot be paid while any are
		// held. Both requests must leave the ingots and the queue untouched.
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
		// One ore goes in the last empty slot, apart from the player's ore stack. The sort must
		// merge it back, leaving exactly one ore stack.
		int last = Array.FindLastIndex(raw.myStacks, st => st.isEmpty);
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
		// Relies on the new chest taking the index equal to the old count.
		return list.myArray[count].commonInfo.instanceId;
	}

	/// <summary>A click (left, or right) on the slot that shows that inventory slot in the grid, the key held from the frame before.</summary>
	static void Click(InventoryUI grid, int slot, KeyCode key = KeyCode.None, bool right = false)
	{
		if (key != KeyCode.None) Input.PressKey(key);
		Tick(1);
		grid.GetSlot(slot).OnPointerClick(new PointerEventData(null) { button = right ? PointerEventData.InputButton.Right : PointerEventData.InputButton.Left });
		if (key != KeyCode.None) Input.ReleaseKey(key);
		Tick();
	}

	[Fact]
	public void ChestTakesAStackFromThePlayerGivesItBackAndLimitsItsSlots()
	{
		var inv = Player.instance.inventory;
		uint id = BuildChest(new Vector3Int(40, 20, 20));
		Assert.True(MachineManager.instance.GetRefFromId(id, out MachineInstanceRef<ChestInstance> chest));
		ResourceInfo ore = Res("Copper Ore"), iron = Res("Iron Ore");
		int ores = inv.GetResourceCount(ore), irons = inv.GetResourceCount(iron);
		// the interact key on the chest aimed at opens its screen: the player's grid and the chest's
		MachineAimTests.Aim(new Vector3(41, 20, 16), new Vector3(41, 21, 20));
		MachineAimTests.Key(5);
		InventoryNavigator screen = UIManager.instance.inventoryAndStorageMenu;
		Assert.True(screen.isOpen, "the chest's screen is open");
		InventoryUI mine = UIManager.instance.playerInventoryUI.inventoryUI, its = Wiring.Get<JoystickNavContainer>(screen, "inventoryMenus").GetUIForInventoryIndex(0).ui;
		// shift-clicks on the player's copper and iron stacks move them into the chest
		Click(mine, Array.FindIndex(inv.myInv.myStacks, st => st.info == ore), KeyCode.LeftShift);
		Click(mine, Array.FindIndex(inv.myInv.myStacks, st => st.info == iron), KeyCode.LeftShift);
		ref Inventory held = ref chest.Get().GetInventory();
		int moved = held.GetResourceCount(ore.uniqueId);
		Assert.True(moved > 0 && held.GetResourceCount(iron.uniqueId) > 0, "both stacks in the chest");
		Assert.Equal(ores - moved, inv.GetResourceCount(ore));
		// half the copper picked up (a right-click) and put in another slot, then a ctrl-click on it brings every copper stack back
		Click(its, 0, right: true);
		Click(its, 2);
		Assert.True(held.myStacks[0].info == ore && held.myStacks[2].info == ore, "two copper stacks");
		// A ctrl-click on one copper stack sends every copper stack back, so the player ends with
		// the starting count.
		Click(its, 2, KeyCode.LeftControl);
		Assert.Equal(0, held.GetResourceCount(ore.uniqueId));
		Assert.Equal(ores, inv.GetResourceCount(ore));

		Send(new ResizeStorageLimitAction { info = new ResizeStorageLimitInfo { machineID = id, targetLimit = 4 } });
		Assert.Equal(4, chest.Get().restrictInputToSlots);

		// Take-all empties the iron back, with the slot limit of 4 in place.
		Send(new TakeAllAction { info = new TakeAllInfo { machineIDs = new[] { id } } });
		Assert.Equal(0, held.GetResourceCount(iron.uniqueId));
		Assert.Equal(irons, inv.GetResourceCount(iron));
		// the interact key closes the screen
		MachineAimTests.Key(5);
		Assert.False(screen.isOpen, "the chest's screen is closed");
	}

	[Fact]
	public void MouseBufferMovesAStackToAnotherSlot()
	{
		var inv = Player.instance.inventory;
		ResourceInfo brick = Res("Biobrick");
		int count = inv.GetResourceCount(brick);
		int from = Array.FindIndex(inv.myInv.myStacks, st => st.info == brick);
		int to = Array.FindLastIndex(inv.myInv.myStacks, st => st.isEmpty);
		// The whole stack goes to the cursor buffer and leaves its slot empty.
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
		// The pickup's reward is 3 scrap ore.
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
		// The panel stands while the door is closed.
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
		// The disk is hidden only after the pedestal's animation, so the wait allows up to 200
		// frames.
		Assert.True(Game.RunUntil(() => !disk.activeSelf, 200), "disk taken after its animation");
		Assert.True(Wiring.Get<bool>(pedestal, "interacted"));
	}

	[Fact]
	public void ThePlayerStandsOnTheGroundAtTheSpawnAndJumpsFromIt()
	{
		var fpc = Player.instance.fpcontroller;
		fpc.transform.position = GameState.instance.GetSpawnInfoClosestToPlayer().pos;
		Tick(3);
		Assert.True(fpc.m_IsGrounded, "on the ground");
		var input = Rewired.ReInput.players.GetPlayer(0);
		// Released in finally so a failing assert does not leave the key held for later tests.
		input.Press(4);
		try { Tick(5); }
		finally { input.Release(4); }
		Assert.False(fpc.m_IsGrounded, "off the ground");
		Assert.True(Wiring.Get<Rigidbody>(fpc, "m_Rigidbody").velocity.y > 0f, "rising");
		// Lets the player land, so the next test does not start in the air.
		Tick(60);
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
			// off the ground at the spawn, 2 m over it (a jump would not carry the player up: nothing moves it here)
			Vector3 spawn = GameState.instance.GetSpawnInfoClosestToPlayer().pos;
			// Grounded first at the spawn, then lifted 2 m, so the jump is pressed in the air.
			fpc.transform.position = spawn;
			Tick(2);
			fpc.transform.position = spawn + 2f * Vector3.up;
			Tick(2); // a physics step finds it off the ground
			// the jump key pressed in the air (read into a flag that the next physics step takes) starts the hover pack
			MachineAimTests.Key(4);
			Assert.True(pack.active);
			// The pack sets the vertical speed to its raise speed, compared to 3 decimals.
			Assert.Equal(pack.raiseSpeed, body.velocity.y, 3);
			// pressed again it stops
			MachineAimTests.Key(4);
			Assert.False(pack.active);
		}
		finally
		{
			GameState.instance.gameModeSettings.Values[(int)EGameModeSettingType.Player_HoverpackAlwaysAvailable].BoolValue = false;
		}
	}

	[Fact]
	public void TheHeadlampIsLitOnceTheGameStarts()
	{
		Headlamp lamp = Player.instance.GetComponentInChildren<Headlamp>(true);
		Assert.True(lamp.isOn && lamp.enabled);
		Assert.True(Wiring.Get<GameObject>(lamp, "mainObj").activeInHierarchy, "its light shines");
	}

	[Fact]
	public void VehicleSwapsTheBodyForTheVehicleAndBack()
	{
		var fpc = Player.instance.fpcontroller;
		Collider body = Wiring.Get<Collider>(fpc, "bodyCollider"), vehicle = Wiring.Get<Collider>(fpc, "pvCollider");
		fpc.ToggleVehicle();
		Tick(3);
		Assert.True(vehicle.enabled && !body.enabled);
		// In the vehicle the rigidbody takes the vehicle's drag.
		Assert.Equal(Wiring.Get<float>(fpc, "vehicleDrag"), Wiring.Get<Rigidbody>(fpc, "m_Rigidbody").drag);
		fpc.ToggleVehicle();
		Tick(3);
		Assert.True(body.enabled && !vehicle.enabled);
	}

	[Fact]
	public void FlashlightGivenSelectedAndPressedSwitchesItsLight()
	{
		var p = Player.instance;
		ResourceInfo item = Res("Flashlight");
		Assert.True(p.inventory.AddResources(item, 1));
		// given, the game puts it in the toolbar's first free slot and selects it
		Assert.Equal(item, p.toolbar.selectedInfo);
		Tick();
		Flashlight f = p.equipment.GetEquipment<Flashlight>(item);
		Assert.True(f.isOn && f.isActive, "taken out");
		GameObject light = Wiring.Get<GameObject>(f, "lightObj");
		// use pressed: the arms flip the switch, and their animation's click event switches the light
		MachineAimTests.Key(69, 2);
		Assert.False(p.fpcontroller.armsAnimator.GetBool("flashlightOn"), "the arms switch it off");
		Tick(30);
		Assert.False(light.activeSelf, "dark");
		MachineAimTests.Key(69, 2);
		Tick(30);
		Assert.True(light.activeInHierarchy, "lit again");
		// another item selected (on the first row, where the pick is): the flashlight is put away, its light with it
		p.toolbar.Select(p.toolbar.GetInfoSetIndex(Res("Mining Pick")), false, 0);
		Tick();
		Assert.False(f.isOn || light.activeInHierarchy, "put away");
	}

	[Fact]
	public void VehicleOnTheToolbarIsGotInto()
	{
		var p = Player.instance;
		var fpc = p.fpcontroller;
		// Precondition: no earlier test has given the vehicle, so it is not yet on the toolbar.
		Assert.False(p.equipment.vehicle.equippedToToolbar);
		Assert.True(p.inventory.AddResources(Res("Personal Vehicle"), 1));
		Assert.True(p.equipment.vehicle.equippedToToolbar, "on the toolbar: interact held gets in");
		// (given, it was selected on the second row; the pick on the first row again, for the other tests)
		p.toolbar.Select(p.toolbar.GetInfoSetIndex(Res("Mining Pick")), false, 0);
		// what the long interact press calls (PlayerFirstPersonController.LateUpdate), then the long cancel press
		fpc.ToggleVehicle();
		Tick(3);
		Assert.True(Wiring.Get<Collider>(fpc, "pvCollider").enabled, "riding");
		fpc.ToggleVehicle();
		Tick(3);
		Assert.True(Wiring.Get<Collider>(fpc, "bodyCollider").enabled, "on foot");
	}

	[Fact]
	public void HoverPackWornFromTheInventoryHoldsTheStiltHeight()
	{
		var p = Player.instance;
		var fpc = p.fpcontroller;
		Stilts pack = p.equipment.hoverPack;
		ResourceInfo item = Res("Hover Pack");
		// Precondition: the hover pack is not owned. The always-available setting another test
		// sets is reset to false.
		Assert.False(GameState.instance.CanUseHoverPack(), "not owned");
		Assert.True(p.inventory.AddResources(item, 1));
		Assert.True(p.toolbar.GetInfoSetIndex(item) < 0, "worn, not put on the toolbar");
		// 2 m over the ground (its top at y 20), in the air
		fpc.transform.position = new Vector3(50, 22, 10);
		Tick(2);
		MachineAimTests.Key(4); // the jump key in the air
		Assert.True(pack.active);
		// With the pack on, the height the controller holds is its fall height plus the stilt
		// height.
		Assert.Equal(Wiring.Get<float>(fpc, "fallHeight") + pack.stiltHeight, Wiring.Get<float>(fpc, "heightWithStilts"), 3);
		// with the ground in reach it holds the player up, rising at its speed, against gravity
		Tick(5);
		Assert.True(pack.active);
		Assert.Equal(pack.raiseSpeed, Wiring.Get<Rigidbody>(fpc, "m_Rigidbody").velocity.y, 3);
		// taken off, the pack lets go
		p.inventory.TryRemoveResources(item, 1);
		Tick(3);
		Assert.False(pack.active);
	}

	/// <summary>
	/// The player at eye, looking at target, the pickaxe selected and use held: the arms swing, and each swing's impact
	/// event strikes, until done holds.
	/// </summary>
	internal static void Swing(Vector3 eye, Vector3 target, Func<bool> done)
	{
		var p = Player.instance;
		p.fpcontroller.transform.position = eye;
		Tick(2);
		p.toolbar.Select(p.toolbar.GetInfoSetIndex(Res("Mining Pick")));
		Tick(2);
		// Aimed only after the move and the pick's selection have had their frames, so the
		// camera's position is current.
		p.cam.transform.rotation = Quaternion.LookRotation(target - p.cam.transform.position);
		Tick(2);
		Assert.True(p.fpcontroller.hasCamHit, "the camera's aim meets " + target);
		Rewired.Player keys = Rewired.ReInput.players.GetPlayer(0);
		keys.Press(69);
		try
		{
			Tick(2);
			Assert.True(p.fpcontroller.armsAnimator.GetBool("pickaxeOn"), "the arms swing");
			Game.RunUntil(done, 1000); // some 20 swings
		}
		finally { keys.Release(69); }
		Tick(2);
	}

	[Fact]
	public void PickaxeSwungAtTheGroundDigsTheVoxelItAimsAt()
	{
		var inv = Player.instance.inventory;
		Vector3Int coord = new Vector3Int(11, 19, 11);
		ResourceInfo iron = SaveState.GetResInfoFromId(VoxelManager.instance.GetVoxelType(coord).oreTypeUniqueId);
		int before = inv.GetResourceCount(iron);
		// The eye is 3 cells back in z and 2 above the top face; the target is the centre of that
		// face, which lies at y 20 for the voxel at y 19.
		Swing(new Vector3(11.5f, 22f, 8.5f), new Vector3(11.5f, 20f, 11.5f), () => VoxelManager.instance.GetVoxelType(coord) == null);
		Assert.Null(VoxelManager.instance.GetVoxelType(coord));
		Assert.True(inv.GetResourceCount(iron) > before);
	}

	// With infinite ore on, the pickaxe swung at an ore vein still yields ore, and the vein stays.
	[Fact]
	public void PickaxeOnInfiniteOreStillYieldsOre()
	{
		var inv = Player.instance.inventory;
		Vector3Int coord = new Vector3Int(9, 19, 9);
		ResourceInfo iron = SaveState.GetResInfoFromId(VoxelManager.instance.GetVoxelType(coord).oreTypeUniqueId);
		int before = inv.GetResourceCount(iron);
		GameState.instance.gameModeSettings.Values[(int)EGameModeSettingType.World_InfiniteOre].BoolValue = true;
		try { Swing(new Vector3(9.5f, 22f, 6.5f), new Vector3(9.5f, 20f, 9.5f), () => inv.GetResourceCount(iron) > before); }
		finally { GameState.instance.gameModeSettings.Values[(int)EGameModeSettingType.World_InfiniteOre].BoolValue = false; }
		Assert.True(inv.GetResourceCount(iron) > before, "ore mined");
		// With infinite ore the mined vein voxel stays in place.
		Assert.NotNull(VoxelManager.instance.GetVoxelType(coord));
	}

	[Fact]
	public void PickaxeSwungAtABoulderBreaksItForItsReward()
	{
		var pm = PropStreaming.PropManager.instance;
		var inv = Player.instance.inventory;
		StreamableData boulders = GameObject.Find("Boulders").GetComponent<StreamableData>();
		PropStreaming.SpawnData spawn = boulders.spawnDataCollections[0].spawnData[0];
		ResourceInfo limestone = Res("Limestone");
		int before = inv.GetResourceCount(limestone);
		// a hit under the prop's break strength does nothing
		Send(new HitDestructibleAction { info = new HitDestructibleInfo { hitStrength = 0, impactPos = new[] { spawn.matrix.GetPosition() }, impactRadius = 1, propLookups = new[] { spawn.lookup } } });
		Assert.True(pm.GetPropState(spawn.lookup, out var untouched) && untouched.isAlive);
		Assert.Equal(boulders.destructibleData.startHealth, untouched.currentHealth);
		Vector3 at = spawn.matrix.GetPosition() + boulders.boundsCenter;
		// The eye stands 4 units off in x and z from the boulder's centre.
		Swing(at + new Vector3(4, 0, 4), at, () => pm.GetPropState(spawn.lookup, out var s) && !s.isAlive);
		Assert.True(pm.GetPropState(spawn.lookup, out var end));
		Assert.False(end.isAlive, "boulder broken");
		// A broken boulder gives 5 limestone.
		Assert.Equal(before + 5, inv.GetResourceCount(limestone));
	}

	HitVoxelAction Hit(Vector3Int coord, VoxelMaterial seen)
	{
		var pick = Player.instance.equipment.GetComponentInChildren<Pickaxe>(true);
		// Built as the pickaxe would send it: its strength as dig power and the hardness the voxel
		// manager adjusts for that cell.
		return new HitVoxelAction { previousMaterial = seen.uniqueId, info = new HitVoxelInfo { coord = coord, digPower = pick.strength,
			minBreakStrength = VoxelManager.instance.GetAdjustedVoxelHardness(coord, seen.minBreakStrength) } };
	}

	[Fact]
	public void DigIsRefusedForAStaleMaterialOrAVoxelTooHard()
	{
		var inv = Player.instance.inventory;
		Vector3Int rock = new Vector3Int(25, 10, 25), bedrock = new Vector3Int(25, 0, 25);
		VoxelMaterial rockMat = VoxelManager.instance.GetVoxelType(rock), bedrockMat = VoxelManager.instance.GetVoxelType(bedrock);
		Assert.Equal(255, bedrockMat.minBreakStrength);
		// the player saw bedrock where the host has rock: refused
		Send(Hit(rock, bedrockMat));
		Assert.Equal(rockMat, VoxelManager.instance.GetVoxelType(rock));
		// Five hits at full pick strength leave bedrock, of break strength 255, unchanged.
		for (int i = 0; i < 5; i++) Send(Hit(bedrock, bedrockMat));
		Assert.Equal(bedrockMat, VoxelManager.instance.GetVoxelType(bedrock));
	}
}
