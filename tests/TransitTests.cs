using System;
using System.Linq;
using Host;
using Multiplayer.Actions.NetworkActions;
using UnityEngine;
using Xunit;

// Voltage steppers, high-voltage cables and the mass transit line, built as the player's builders send them.
public class TransitTests : IClassFixture<NewGameFixture>
{
	public TransitTests(NewGameFixture game) { Assert.True(game.running, "new game running"); }

	static T Asset<T>(string name) where T : UnityEngine.Object => AssetLoader.Load<T>(name);
	static int Id(string name) => Asset<ResourceInfo>(name).uniqueId;
	static GenericMachineInstanceRef At(Vector3Int pos) { GridManager.instance.TryGetMachine(pos, out GenericMachineInstanceRef m); return m; }

	/// <summary>What PlayerBuilder.OnBuild sends for one machine of the default builder.</summary>
	static GenericMachineInstanceRef Build(string machine, Vector3Int pos, int rotation = 0) => FactoryTests.Build(machine, pos, rotation);

	static void Floors(int x0, int x1, int z) { for (int x = x0; x <= x1; x++) Build("Metal Floor", new Vector3Int(x, 20, z)); }

	static void Crank(GenericMachineInstanceRef gen) => PowerGeneratorDefinition.ActivateCrank(gen.Cast<PowerGeneratorInstance>());

	/// <summary>The player puts the item on the toolbar's first key and selects it (null: the key emptied); the builder comes up in the next frame.</summary>
	internal static void Pick(string item)
	{
		Player.instance.toolbar.SetToolbarKey(0, item == null ? null : Asset<ResourceInfo>(item));
		Player.instance.toolbar.Select(0);
		Game.RunFrames(2);
	}

	/// <summary>The player draws a high-voltage cable from one machine's port (its first, or the one given) to another's first: the cable
	/// in hand, aimed at the first port, the use key pressed (the start snaps to the port), then aimed at the second and pressed again.</summary>
	internal static GenericMachineInstanceRef Cable(GenericMachineInstanceRef from, GenericMachineInstanceRef to, int fromPort = 0)
	{
		Player.instance.inventory.myInv.AddResources(Id("High Voltage Cable"), 1);
		Pick("High Voltage Cable");
		AimAtPort(from, fromPort);
		MachineAimTests.Key(69);
		AimAtPort(to);
		MachineAimTests.Key(69);
		Pick(null);
		Game.RunFrames(3);
		return from.GetGridInfo().hvcPorts[fromPort].connectedCable.AsGeneric();
	}

	/// <summary>The player looks, from 4 m out in front of a machine's high-voltage port, at the machine's side low behind the port's
	/// 2 x 2 space (where a cell of that space backs onto the machine).</summary>
	static void AimAtPort(GenericMachineInstanceRef m, int index = 0)
	{
		HVCPortConnection port = m.GetGridInfo().hvcPorts[index];
		Vector3Int facing = Vector3Int.RoundToInt(Quaternion.Euler(0f, port.rotation, 0f) * Vector3.forward);
		Vector3Int cell = new[] { 0, 1, 2, 3 }.Select(i => port.minPos + new Vector3Int(i % 2, 0, i / 2))
			.First(c => GridManager.instance.TryGetMachine(c - facing, out GenericMachineInstanceRef behind) && behind.instanceId == m.instanceId);
		Vector3 side = cell + new Vector3(0.5f, 0.3f, 0.5f) - 0.5f * (Vector3)facing;
		MachineAimTests.Aim(side + 4f * (Vector3)facing, side);
	}

	[Fact]
	public void HighVoltageCableBetweenSteppersPowersTheFarSide()
	{
		Floors(4, 8, 30);
		Crank(Build("Crank Generator", new Vector3Int(4, 21, 30)));
		var near = Build("Voltage Stepper", new Vector3Int(7, 21, 30));
		Floors(4, 8, 16);
		var far = Build("Voltage Stepper", new Vector3Int(7, 21, 16), 180); // its port faces the near one's
		var asm = Build("Assembler", new Vector3Int(4, 21, 16));
		ChangeFilterAction.SendSetFilterNetworkAction(asm, Asset<SchematicsRecipeData>("Recipe Iron Frame").uniqueId);
		Player.instance.inventory.myInv.AddResources(Id("Iron Ingot"), 2);
		var ingots = ResourceStack.CreateSimpleStack(Id("Iron Ingot"), 2);
		Inventory.TransferResourcesWithPlayer(asm.CastToInterface(), true, -1, -1, SlotTransferMode.All, in ingots);
		Game.RunFrames(30);
		Assert.Equal(0f, asm.GetPowerInfo().powerSatisfaction);
		Assert.False(far.Get<VoltageStepperInstance>().isOn);

		var cable = Cable(near, far);
		Assert.Equal(MachineTypeEnum.HighVoltageCable, cable.typeIndex);
		Assert.Equal(HVCPortStatus.InUse, near.GetGridInfo().hvcPorts[0].status);
		Assert.Equal(HVCPortStatus.InUse, far.GetGridInfo().hvcPorts[0].status);
		int hv = cable.GetPowerInfo().hvNetwork;
		Assert.True(hv >= 0, "cable in a high-voltage network");
		Assert.Equal(hv, near.GetPowerInfo().hvNetwork);
		Assert.Equal(hv, far.GetPowerInfo().hvNetwork);
		Assert.Equal(2, HighVoltageNetwork.GetNetwork(hv).voltageSteppers.Count);
		Assert.Equal(PowerNetwork.GetNetwork(near.GetPowerInfo().powerNetwork).parentNetwork, PowerNetwork.GetNetwork(far.GetPowerInfo().powerNetwork).parentNetwork);
		Assert.True(Game.RunUntil(() => asm.GetInventory(0).GetResourceCount(Id("Iron Frame")) >= 1, 600), "the assembler ran on power carried over the cable");
		Assert.True(far.Get<VoltageStepperInstance>().isSteppingVoltage);
		Assert.True(cable.Get<HighVoltageCableInstance>().isOn);
	}

	[Fact]
	public void ErasingTheHighVoltageCableCutsTheFarSide()
	{
		Floors(30, 34, 26); // beside the player standing at the spawn (30, 20, 30)
		Crank(Build("Crank Generator", new Vector3Int(30, 21, 26)));
		var near = Build("Voltage Stepper", new Vector3Int(33, 21, 26));
		Floors(30, 34, 16);
		var far = Build("Voltage Stepper", new Vector3Int(33, 21, 16), 180);
		var asm = Build("Assembler", new Vector3Int(30, 21, 16));
		var cable = Cable(near, far);
		Game.RunFrames(5);
		Assert.Equal(1f, asm.GetPowerInfo().powerSatisfaction);

		NetworkMessageRelay.instance.SendNetworkAction(new EraseMachineAction { info = new EraseMachineInfo { machineIDs = new[] { cable.instanceId } } });
		Game.RunFrames(5);
		Assert.False(MachineManager.instance.GetGenericRefFromId(cable.instanceId, out _), "cable gone");
		Assert.Equal(HVCPortStatus.Available, near.GetGridInfo().hvcPorts[0].status);
		Assert.NotEqual(near.GetPowerInfo().hvNetwork, far.GetPowerInfo().hvNetwork);
		Assert.Equal(0f, asm.GetPowerInfo().powerSatisfaction);
		Assert.False(far.Get<VoltageStepperInstance>().isOn);
	}

	[Fact]
	public void CableToTheGroundEndsInAJunctionBoxThatIsHandedOnWhenItsCableIsErased()
	{
		Floors(40, 44, 27);
		Crank(Build("Crank Generator", new Vector3Int(40, 21, 27)));
		var near = Build("Voltage Stepper", new Vector3Int(43, 21, 27));
		Floors(40, 44, 12);
		var far = Build("Voltage Stepper", new Vector3Int(43, 21, 12), 180);
		var asm = Build("Assembler", new Vector3Int(40, 21, 12));
		// the first cable from the near stepper's port to the ground (aimed at it, in the far stepper's direction)
		Player.instance.inventory.myInv.AddResources(Id("High Voltage Cable"), 1);
		Pick("High Voltage Cable");
		AimAtPort(near);
		MachineAimTests.Key(69);
		MachineAimTests.Aim(new Vector3(44.5f, 21, 16), new Vector3(44.5f, 20, 20.5f));
		MachineAimTests.Key(69);
		Pick(null);
		Game.RunFrames(3);
		var first = near.GetGridInfo().hvcPorts[0].connectedCable.AsGeneric();
		Assert.True(first.Get<HighVoltageCableInstance>().hasEndSplitter, "a junction box at the free end");
		Vector3Int box = first.Get<HighVoltageCableInstance>().endConn.minSplitterPos;
		Assert.Equal(first.instanceId, At(box).instanceId);
		HVCPortConnection boxPort = first.GetGridInfo().hvcPorts[6]; // the box's free port facing the far stepper
		Assert.Equal(HVCPortStatus.Available, boxPort.status);
		var second = Cable(first, far, 6);
		Assert.False(second.Get<HighVoltageCableInstance>().hasStartSplitter, "plugged into the box");
		Assert.Equal(near.GetPowerInfo().hvNetwork, far.GetPowerInfo().hvNetwork);
		Assert.Equal(1f, asm.GetPowerInfo().powerSatisfaction);

		NetworkMessageRelay.instance.SendNetworkAction(new EraseMachineAction { info = new EraseMachineInfo { machineIDs = new[] { first.instanceId } } });
		Game.RunFrames(5);
		Assert.True(second.Get<HighVoltageCableInstance>().hasStartSplitter, "the box handed to the cable left on it");
		Assert.Equal(second.instanceId, At(box).instanceId); // the box's cells now the second cable's
		Assert.Equal(HVCPortStatus.Available, near.GetGridInfo().hvcPorts[0].status);
		Assert.Equal(far.GetPowerInfo().hvNetwork, second.GetPowerInfo().hvNetwork);
		Assert.NotEqual(near.GetPowerInfo().hvNetwork, far.GetPowerInfo().hvNetwork);
		Assert.Equal(0f, asm.GetPowerInfo().powerSatisfaction);
	}

	/// <summary>What MassTransitBuilder.GenerateNetworkData sends for a pole or depot, chained from the piece the player clicked or built last.</summary>
	static GenericMachineInstanceRef Transit(string machine, Vector3Int pos, GenericMachineInstanceRef from = default, int height = 0)
	{
		var info = new MassTransitBuildInfo { machineType = Id(machine), minGridPos = pos, variationIndex = 0, overrideHeight = height, nextCableChainPoint = pos };
		if (from.IsValid())
		{
			info.cableStartPoint = from.GetGridInfo().minPos;
			info.cableConnections.Add(from.instanceId);
			info.cableConnectionSides.Add(true);
		}
		Player.instance.inventory.myInv.AddResources(Id(machine), 1);
		Player.instance.inventory.myInv.AddResources(Id("Monorail Track"), 1);
		NetworkMessageRelay.instance.SendNetworkAction(new MassTransitBuildAction { info = info, resourceCostID = Id(machine), resourceCostAmount = 1 });
		Game.RunFrames(3);
		Assert.True(At(pos).IsValid(), machine + " built at " + pos);
		return At(pos);
	}

	[Fact]
	public void TransitLineCarriesGoodsFromDepotToDepot()
	{
		Floors(4, 26, 56);
		Crank(Build("Crank Generator", new Vector3Int(9, 21, 56)));
		Build("Accumulator", new Vector3Int(12, 21, 56)); // a batch leaves on an energy spike drawn from accumulators
		int depots = Player.instance.inventory.GetResourceCount(Id("Monorail Depot")), rails = Player.instance.inventory.GetResourceCount(Id("Monorail Track"));
		Pick("Monorail Depot");
		var a = Transit("Monorail Depot", new Vector3Int(4, 21, 56));
		var pole = Transit("Monorail Pole", new Vector3Int(15, 21, 56), a, 4);
		var b = Transit("Monorail Depot", new Vector3Int(22, 21, 56), pole);
		Pick(null);
		Assert.Equal(depots, Player.instance.inventory.GetResourceCount(Id("Monorail Depot"))); // two given, two built
		Assert.Equal(rails + 1, Player.instance.inventory.GetResourceCount(Id("Monorail Track"))); // three given, two laid
		Assert.Equal(MachineTypeEnum.TransitPole, pole.typeIndex);
		Assert.True(pole.Get<TransitPoleInstance>().frontCable.IsValid() && pole.Get<TransitPoleInstance>().backCable.IsValid(), "a rail on each side of the pole");
		Assert.True(a.Get<TransitDepotInstance>().pairedDepot.instanceId == b.instanceId, "depots paired over the line");
		Assert.Equal(2, b.Get<TransitDepotInstance>().cables.Length);

		Player.instance.inventory.myInv.AddResources(Id("Iron Ore"), 3);
		var ore = ResourceStack.CreateSimpleStack(Id("Iron Ore"), 3);
		Inventory.TransferResourcesWithPlayer(a.CastToInterface(), true, -1, -1, SlotTransferMode.All, in ore);
		Game.RunFrames(2);
		Assert.Equal(3, a.GetInventory(1).GetResourceCount(Id("Iron Ore")));
		float speed = Player.instance.cheats.simSpeed;
		Player.instance.cheats.simSpeed = 16f; // the sim-speed cheat: the lifts' animations take half a minute
		try
		{
			Assert.True(Game.RunUntil(() => b.GetInventory(0).GetResourceCount(Id("Iron Ore")) == 3, 600), "unloaded at the far depot");
		}
		finally { Player.instance.cheats.simSpeed = speed; }
		Assert.Equal(0, a.GetInventory(1).GetResourceCount(Id("Iron Ore")));
		Assert.False(a.Get<TransitDepotInstance>().packingBatch.isActive);
	}

	[Fact]
	public void ABatchOfTwoKindsWaitingForRoomAtTheFarDepotIsUnloadedOnce()
	{
		Floors(4, 26, 52);
		Crank(Build("Crank Generator", new Vector3Int(9, 21, 52)));
		Build("Accumulator", new Vector3Int(12, 21, 52));
		Pick("Monorail Depot");
		var a = Transit("Monorail Depot", new Vector3Int(4, 21, 52));
		var pole = Transit("Monorail Pole", new Vector3Int(15, 21, 52), a, 4);
		var b = Transit("Monorail Depot", new Vector3Int(22, 21, 52), pole);
		Pick(null);
		for (int i = 0; i < 7; i++) b.GetInventory(0).AddResourcesToSlot(Id("Limestone"), i, out _, 1); // one slot of the far depot's output left free

		foreach (string ore in new[] { "Iron Ore", "Copper Ore" })
		{
			Player.instance.inventory.myInv.AddResources(Id(ore), 3);
			var stack = ResourceStack.CreateSimpleStack(Id(ore), 3);
			Inventory.TransferResourcesWithPlayer(a.CastToInterface(), true, -1, -1, SlotTransferMode.All, in stack);
			Game.RunFrames(2);
		}
		float speed = Player.instance.cheats.simSpeed;
		Player.instance.cheats.simSpeed = 16f;
		try
		{
			Assert.True(Game.RunUntil(() => b.GetInventory(0).GetResourceCount(Id("Iron Ore")) > 0, 600), "the iron unloaded into the free slot");
			Game.RunFrames(60); // the copper doesn't fit: the depot retries
			Assert.Equal(3, b.GetInventory(0).GetResourceCount(Id("Iron Ore")));
			b.GetInventory(0).TryRemoveResources(Id("Limestone"), 1);
			Assert.True(Game.RunUntil(() => b.GetInventory(0).GetResourceCount(Id("Copper Ore")) == 3, 600), "the copper unloaded once room was made");
		}
		finally { Player.instance.cheats.simSpeed = speed; }
		Assert.Equal(3, b.GetInventory(0).GetResourceCount(Id("Iron Ore")));
	}

	/// <summary>A powered line of depot, pole and depot at z; three of each ore given sent from the first depot. Returns both depots.</summary>
	static (GenericMachineInstanceRef a, GenericMachineInstanceRef b) Line(int z, params string[] ores)
	{
		Floors(4, 26, z);
		Crank(Build("Crank Generator", new Vector3Int(9, 21, z)));
		Build("Accumulator", new Vector3Int(12, 21, z));
		Pick("Monorail Depot");
		var a = Transit("Monorail Depot", new Vector3Int(4, 21, z));
		var pole = Transit("Monorail Pole", new Vector3Int(15, 21, z), a, 4);
		var b = Transit("Monorail Depot", new Vector3Int(22, 21, z), pole);
		Pick(null);
		foreach (string ore in ores)
		{
			Player.instance.inventory.myInv.AddResources(Id(ore), 3);
			var stack = ResourceStack.CreateSimpleStack(Id(ore), 3);
			Inventory.TransferResourcesWithPlayer(a.CastToInterface(), true, -1, -1, SlotTransferMode.All, in stack);
			Game.RunFrames(2);
		}
		return (a, b);
	}

	/// <summary>The line at z with three iron ore sent, run until their batch rides the rail from the first depot to the pole (the
	/// far depot's second rail). Returns the far depot.</summary>
	static GenericMachineInstanceRef BatchOnTheFirstRail(int z)
	{
		var b = Line(z, "Iron Ore").b;
		Assert.True(RunFast(() => b.Get<TransitDepotInstance>().myBatches.Any(x => x.isActive && x.isVisible && x.cableIndex == 1), 600), "the batch on the rail to the pole");
		return b;
	}

	/// <summary>Game.RunUntil at the sim-speed cheat's 16 times, the speed put back after.</summary>
	static bool RunFast(Func<bool> condition, int maxFrames)
	{
		float speed = Player.instance.cheats.simSpeed;
		Player.instance.cheats.simSpeed = 16f;
		try { return Game.RunUntil(condition, maxFrames); }
		finally { Player.instance.cheats.simSpeed = speed; }
	}

	static void Erase(GenericMachineInstanceRef m)
	{
		NetworkMessageRelay.instance.SendNetworkAction(new EraseMachineAction { info = new EraseMachineInfo { machineIDs = new[] { m.instanceId } } });
		Game.RunFrames(3);
	}

	[Fact]
	public void ErasingARailWithABatchStalledOnItGivesBackTheCargoOnce()
	{
		var b = BatchOnTheFirstRail(48);
		var near = b.Get<TransitDepotInstance>().cables[0].cableRef;
		var far = b.Get<TransitDepotInstance>().cables[1].cableRef;

		// the rail at the far depot erased: the batch on the other rail stalls there; then that rail is erased
		Erase(near.AsGeneric());
		Assert.Single(far.Get().stalledBatches);
		int held = Player.instance.inventory.GetResourceCount(Id("Iron Ore"));
		Erase(far.AsGeneric());
		Assert.Equal(held + 3, Player.instance.inventory.GetResourceCount(Id("Iron Ore")));
	}

	// the batch is the far depot's (bound for it), the depot built later
	[Fact]
	public void ErasingARailUnderABatchGivesBackItsCargo()
	{
		var b = BatchOnTheFirstRail(36);
		int held = Player.instance.inventory.GetResourceCount(Id("Iron Ore"));
		Erase(b.Get<TransitDepotInstance>().cables[1].cableRef.AsGeneric());
		Assert.Equal(held + 3, Player.instance.inventory.GetResourceCount(Id("Iron Ore")));
	}

	[Fact]
	public void ErasingADepotWhilePackingGivesBackWhatItPacked()
	{
		var a = Line(10, "Iron Ore", "Copper Ore").a;
		Assert.True(RunFast(() => a.Get<TransitDepotInstance>().packingBatch.currentLoad?.Length == 2, 2000), "the iron packed, the copper packing");
		int iron = Player.instance.inventory.GetResourceCount(Id("Iron Ore")), copper = Player.instance.inventory.GetResourceCount(Id("Copper Ore"));
		Erase(a);
		Assert.Equal((iron + 3, copper + 3), (Player.instance.inventory.GetResourceCount(Id("Iron Ore")), Player.instance.inventory.GetResourceCount(Id("Copper Ore"))));
	}

	[Fact]
	public void ErasedRailUnpairsTheDepotsAndANewRailPairsThemAgain()
	{
		Pick("Monorail Depot");
		var a = Transit("Monorail Depot", new Vector3Int(4, 21, 4));
		var pole = Transit("Monorail Pole", new Vector3Int(15, 21, 4), a, 4);
		var b = Transit("Monorail Depot", new Vector3Int(22, 21, 4), pole);
		var rail = b.Get<TransitDepotInstance>().cables[0].cableRef;

		NetworkMessageRelay.instance.SendNetworkAction(new EraseMachineAction { info = new EraseMachineInfo { machineIDs = new[] { rail.instanceId } } });
		Game.RunFrames(5);
		Assert.False(MachineManager.instance.GetGenericRefFromId(rail.instanceId, out _), "rail gone");
		Assert.False(a.Get<TransitDepotInstance>().pairedDepot.IsValid());
		Assert.False(b.Get<TransitDepotInstance>().pairedDepot.IsValid());
		Assert.Single(a.Get<TransitDepotInstance>().cables);
		Assert.Empty(b.Get<TransitDepotInstance>().cables);

		// the player picks the rail, clicks the pole, then the depot
		Pick("Monorail Track");
		Assert.IsType<MassTransitBuilder>(Player.instance.builder.CurrentBuilder);
		var info = new MassTransitBuildInfo { machineType = Id("Monorail Track"), variationIndex = 0, cableStartPoint = pole.GetGridInfo().minPos, nextCableChainPoint = b.GetGridInfo().minPos };
		info.cableConnections.Add(pole.instanceId); info.cableConnectionSides.Add(false);
		info.cableConnections.Add(b.instanceId); info.cableConnectionSides.Add(true);
		Player.instance.inventory.myInv.AddResources(Id("Monorail Track"), 1);
		NetworkMessageRelay.instance.SendNetworkAction(new MassTransitBuildAction { info = info, resourceCostID = Id("Monorail Track"), resourceCostAmount = 1 });
		Pick(null);
		Game.RunFrames(3);
		Assert.Equal(b.instanceId, a.Get<TransitDepotInstance>().pairedDepot.instanceId);
		Assert.Equal(a.instanceId, b.Get<TransitDepotInstance>().pairedDepot.instanceId);
		Assert.Equal(2, b.Get<TransitDepotInstance>().cables.Length);
	}

	[Fact]
	public void TheRailPreviewFromDepotToDepotIsDrawn()
	{
		Pick("Monorail Depot");
		var a = Transit("Monorail Depot", new Vector3Int(40, 21, 50));
		var b = Transit("Monorail Depot", new Vector3Int(50, 21, 50));
		Pick("Monorail Track");
		string log = MultiplayerTests.Logged(() =>
		{
			// the rail in hand, aimed at the first depot, clicked, then aimed at the second
			MachineAimTests.Aim(new Vector3(41.5f, 21, 45), a.GetGridInfo().Center);
			MachineAimTests.Key(69, 2);
			MachineAimTests.Aim(new Vector3(51.5f, 21, 45), b.GetGridInfo().Center);
		});
		Assert.DoesNotContain("Exception", log);
		StreamableMonorailRail preview = Array.Find(UnityEngine.Object.FindObjectsOfType<StreamableMonorailRail>(), r => r.railRenderer.enabled);
		Assert.True(preview != null, "the rail drawn from depot to depot");
		Assert.InRange(preview.transform.position.x, a.GetGridInfo().Center.x + 1, b.GetGridInfo().Center.x - 1);
		Pick(null);
	}

	/// <summary>The player holds the jump key in the air past a long hold (half a second): hooked on a rail or not.</summary>
	static bool HoldJump(PlayerFirstPersonController fpc)
	{
		var keys = Rewired.ReInput.players.GetPlayer(0);
		keys.Press(4);
		Game.RunUntil(() => fpc.IsAttachedToRail, 30);
		keys.Release(4);
		Game.RunFrames(2);
		return fpc.IsAttachedToRail;
	}

	[Fact]
	public void RailRunnerHooksOnTheRailAboveRidesItAndLetsGoOnJump()
	{
		Pick("Monorail Depot");
		var a = Transit("Monorail Depot", new Vector3Int(4, 26, 44));
		var b = Transit("Monorail Depot", new Vector3Int(22, 26, 44), a);
		Pick(null);
		ref TransitCableInstance rail = ref b.Get<TransitDepotInstance>().cables[0].cableRef.Get();
		var fpc = Player.instance.fpcontroller;
		Vector3 above = rail.GetNonDirectionalPosAlongCable(rail.distance / 2, true, false, out _);
		fpc.transform.position = above + 7f * Vector3.down; // in the air under the rail's middle: in the hook's reach (5 m, 1 m round) of the view, not of the feet
		Game.RunFrames(5);
		Assert.False(HoldJump(fpc), "no rail runner, no hook");

		Player.instance.inventory.myInv.AddResources(GameDefines.instance.zipGrinderResource.uniqueId, 1);
		Assert.True(HoldJump(fpc), "hooked on the rail");
		ref RailRunnerState ride = ref GameState.instance.zipGrinderState;
		Vector3 hooked = ride.curAttachPos;
		Game.RunFrames(120);
		Assert.True(ride.isConnected);
		Assert.Equal(ride.curAttachPos + Wiring.Get<Vector3>(fpc, "playerCableOffset"), fpc.transform.position);
		Assert.True(Vector3.Distance(hooked, ride.curAttachPos) > 1f, "carried along the rail");

		MachineAimTests.Key(4);
		Assert.False(fpc.IsAttachedToRail || ride.isConnected, "let go");
	}
}

