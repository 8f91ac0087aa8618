using System;
using System.Collections.Generic;
using Host;
using Multiplayer.Actions.NetworkActions;
using UnityEngine;
using Xunit;

/// <summary>
/// Every test of this class runs in the one game of the shared fixture, so each builds at its own
/// cells and puts back any shared setting or unlock it changes.
/// </summary>
public class FactoryTests : IClassFixture<NewGameFixture>
{
	public FactoryTests(NewGameFixture game)
	{
		Assert.True(game.running, "new game running");
	}

	static T Asset<T>(string name) where T : UnityEngine.Object => AssetLoader.Load<T>(name);
	static int Id(string name) => Asset<ResourceInfo>(name).uniqueId;

	/// <summary>What PlayerBuilder.OnBuild sends when the player places a machine (no eyedropped recipe); the host runs it on the next tick.</summary>
	internal static GenericMachineInstanceRef Build(string machine, Vector3Int pos, int rotation = 0)
	{
		// The build action below names a cost of one of the machine, so one is put in the player's
		// inventory to pay it.
		Player.instance.inventory.myInv.AddResources(Id(machine), 1);
		NetworkMessageRelay.instance.SendNetworkAction(new SimpleBuildAction
		{
			info = new SimpleBuildInfo { machineType = Id(machine), minGridPos = pos, rotation = rotation, variationIndex = -1 },
			resourceCostID = Id(machine), resourceCostAmount = 1, recipeId = -1,
		});
		// The host runs the action on a later tick. Three frames leave room for that before the
		// grid is read.
		Game.RunFrames(3);
		Assert.True(GridManager.instance.TryGetMachine(pos, out GenericMachineInstanceRef built), machine + " built at " + pos);
		return built;
	}

	/// <summary>A shift-click on a stack of the player's inventory with the machine's screen open.</summary>
	internal static void Give(GenericMachineInstanceRef machine, string res, int count)
	{
		Player.instance.inventory.myInv.AddResources(Id(res), count);
		var stack = ResourceStack.CreateSimpleStack(Id(res), count);
		Inventory.TransferResourcesWithPlayer(machine.CastToInterface(), true, -1, -1, SlotTransferMode.All, in stack);
		Game.RunFrames(2);
	}

	static int Count(GenericMachineInstanceRef machine, int inventory, string res) => machine.GetInventory(inventory).GetResourceCount(Id(res));

	[Fact]
	public void SmelterSmeltsOreWithFuel()
	{
		var smelter = Build("Smelter", new Vector3Int(4, 20, 30));
		Give(smelter, "Iron Ore", 3);
		Give(smelter, "Biobrick", 1);
		// The wait's result is not asserted; the exact counts below catch both a timeout and an
		// overshoot.
		Game.RunUntil(() => Count(smelter, 0, "Iron Ingot") >= 3, 600);
		Assert.Equal(3, Count(smelter, 0, "Iron Ingot"));
		// Inventory 0 holds the output, 1 the ore and 2 the fuel, as the counts read them.
		Assert.Equal(0, Count(smelter, 1, "Iron Ore"));
		Assert.Equal(0, Count(smelter, 2, "Biobrick"));
		// The one brick has left the fuel slot but is not burnt out: the fuel left is strictly
		// between 0 and 1.
		Assert.True(smelter.Get<SmelterInstance>().fuelLeft is > 0 and < 1);
	}

	[Fact]
	public void CrankedGeneratorPowersAssemblerOverFloors()
	{
		for (int x = 4; x <= 9; x++) Build("Metal Floor", new Vector3Int(x, 20, 36));
		var gen = Build("Crank Generator", new Vector3Int(4, 21, 36));
		var asm = Build("Assembler", new Vector3Int(7, 21, 36));
		ChangeFilterAction.SendSetFilterNetworkAction(asm, Asset<SchematicsRecipeData>("Recipe Iron Frame").uniqueId);
		Game.RunFrames(2);
		Give(asm, "Iron Ingot", 4);
		// With no crank, 30 frames yield no frame. This shows the assembler waits for power, not
		// for ingots.
		Game.RunFrames(30);
		Assert.Equal(0, Count(asm, 0, "Iron Frame"));
		PowerGeneratorDefinition.ActivateCrank(gen.Cast<PowerGeneratorInstance>());
		// 4 ingots make exactly 2 frames, at 2 ingots a frame.
		Game.RunUntil(() => Count(asm, 0, "Iron Frame") >= 2, 900);
		Assert.Equal(2, Count(asm, 0, "Iron Frame"));
	}

	[Fact]
	public void DrillDigsOreWithFuel()
	{
		// a pit dug beside the iron vein (x, z 8-13, y 14-19): the drill faces its wall
		for (int x = 9; x <= 10; x++) for (int y = 16; y <= 19; y++) for (int z = 6; z <= 7; z++) VoxelManager.instance.ModifyVoxelAt(new Vector3Int(x, y, z), null);
		var drill = Build("Mining Drill", new Vector3Int(9, 16, 6));
		Give(drill, "Biobrick", 1);
		Game.RunUntil(() => Count(drill, 0, "Iron Ore") >= 2, 900);
		Assert.True(Count(drill, 0, "Iron Ore") >= 2);
		Assert.Null(VoxelManager.instance.GetVoxelType(new Vector3Int(9, 16, 8))); // the first voxel of the wall is dug out
	}

	/// <summary>A strip of metal floor (a power conduit) along x at ground level with a cranked generator on its start.</summary>
	static GenericMachineInstanceRef CrankedStrip(int x0, int x1, int z)
	{
		for (int x = x0; x <= x1; x++) Build("Metal Floor", new Vector3Int(x, 20, z));
		var gen = Build("Crank Generator", new Vector3Int(x0, 21, z));
		PowerGeneratorDefinition.ActivateCrank(gen.Cast<PowerGeneratorInstance>());
		Game.RunFrames(3);
		return gen;
	}

	[Fact]
	public void ThresherThreshesPlantsWithFuel()
	{
		var thresher = Build("Thresher", new Vector3Int(4, 20, 46));
		Give(thresher, "Kindlevine", 2);
		Give(thresher, "Biobrick", 1);
		Game.RunUntil(() => Count(thresher, 0, "Kindlevine Seed") >= 2, 900);
		Assert.Equal(2, Count(thresher, 0, "Kindlevine Seed"));
		Assert.Equal(0, Count(thresher, 1, "Kindlevine"));
		Assert.True(thresher.Get<ThresherInstance>().currentFuelInfo != null || Count(thresher, 2, "Kindlevine Stems") > 0, "burning or refuelled with stems");
	}

	[Fact]
	public void PlanterGrowsSeedsOnPowerAndIsHarvested()
	{
		var def = Asset<PlanterDefinition>("Planter");
		float efficiency = def.runtimeSettings.craftingEfficiency;
		def.runtimeSettings.craftingEfficiency = 30f; // as the planter-speed game-mode setting does, so 60 s grow in 2
		// The definition is a loaded asset shared by every later build, so its efficiency is
		// restored even if an assertion throws.
		try
		{
			CrankedStrip(4, 7, 50);
			var planter = Build("Planter", new Vector3Int(6, 21, 50));
			Give(planter, "Kindlevine Seed", 1);
			// Seeded, the slot is growing at once, before any frame runs.
			Assert.Equal(PlanterInstance.PlantState.Growing, planter.Get<PlanterInstance>().plantSlots[0].state);
			Assert.True(Game.RunUntil(() => planter.Get<PlanterInstance>().plantSlots[0].state == PlanterInstance.PlantState.Harvestable, 300), "grown");
			Assert.Equal(1, Count(planter, 0, "Kindlevine"));
			int before = Player.instance.inventory.GetResourceCount(Id("Kindlevine"));
			NetworkMessageRelay.instance.SendNetworkAction(new HarvestPlantAction { info = new HarvestPlantInfo { machineID = planter.instanceId, plantIndex = 0 } });
			Game.RunFrames(3);
			// Harvesting moves the grown plant to the player and empties the slot.
			Assert.Equal(before + 1, Player.instance.inventory.GetResourceCount(Id("Kindlevine")));
			Assert.Equal(PlanterInstance.PlantState.Empty, planter.Get<PlanterInstance>().plantSlots[0].state);
		}
		finally { def.runtimeSettings.craftingEfficiency = efficiency; }
	}

	[Fact]
	public void ChestStoresWhatThePlayerPutsIn()
	{
		var chest = Build("Container", new Vector3Int(12, 20, 46));
		Give(chest, "Copper Ore", 30);
		Assert.Equal(30, Count(chest, 0, "Copper Ore"));
	}

	[Fact]
	public void TechUnlockChargesCoresAndDeactivationRefunds()
	{
		var tech = TechTreeState.instance;
		var unlock = Asset<Unlock>("Unlock Blast Smelting");
		var steel = Asset<SchematicsRecipeData>("Recipe Steel Slab");
		int blue = (int)ResearchCoreDefinition.CoreType.Blue;
		// Precondition: the blast-smelting tests unlock this same tech but deactivate it in
		// finally, so it is still locked here.
		Assert.False(tech.IsRecipeKnown(steel));

		NetworkMessageRelay.instance.SendNetworkAction(new UnlockTechAction { info = new UnlockTechInfo { unlockID = unlock.uniqueId, drawPower = true } });
		Game.RunFrames(3);
		Assert.True(tech.IsRecipeKnown(steel), "recipe known");
		// The count may already hold cores from earlier uses, so only a charge of at least 10 is
		// asserted. The refund below is checked as an exact drop of 10.
		int charged = tech.usedResearchCores[blue];
		Assert.True(charged >= 10, "cores charged: " + charged);

		NetworkMessageRelay.instance.SendNetworkAction(new DeactivateTechAction { info = new DeactivateTechInfo { unlockID = unlock.uniqueId } });
		Game.RunFrames(3);
		Assert.False(tech.IsRecipeKnown(steel), "recipe forgotten");
		Assert.Equal(charged - 10, tech.usedResearchCores[blue]);
	}

	[Fact]
	public void BlastSmelterMakesSteelOnceResearched()
	{
		int unlock = Asset<Unlock>("Unlock Blast Smelting").uniqueId;
		// Unlocked directly on the tech tree, without the network action and its core charge.
		TechTreeState.instance.UnlockTech(unlock, false, false);
		try
		{
		var blast = Build("Blast Smelter", new Vector3Int(30, 20, 50));
		Give(blast, "Iron Ore", 4);
		Give(blast, "Limestone", 2);
		Give(blast, "Mining Charge", 1);
		Game.RunUntil(() => Count(blast, 0, "Steel Slab") >= 1, 600);
		Assert.True(Count(blast, 0, "Steel Slab") >= 1);
		Assert.Equal(0, Count(blast, 2, "Mining Charge"));
		}
		finally { TechTreeState.instance.DeactivateTech(unlock); }
	}

	[Fact]
	public void BlastSmelterBurnsOneChargeABlast()
	{
		int unlock = Asset<Unlock>("Unlock Blast Smelting").uniqueId;
		TechTreeState.instance.UnlockTech(unlock, false, false);
		try
		{
		var blast = Build("Blast Smelter", new Vector3Int(36, 20, 50));
		Give(blast, "Iron Ore", 2);
		Give(blast, "Limestone", 1);
		Give(blast, "Mining Charge", 3);
		Game.RunUntil(() => Count(blast, 0, "Steel Slab") >= 1, 600);
		// 2 ore and 1 limestone make one blast; of 3 charges exactly 2 remain, so each blast burns
		// one charge.
		Assert.Equal(1, Count(blast, 0, "Steel Slab"));
		Assert.Equal(2, Count(blast, 2, "Mining Charge"));
		}
		finally { TechTreeState.instance.DeactivateTech(unlock); }
	}

	/// <summary>A gate machine the level places: built, then configured by its ResourceGatePlacement as PreBuiltMachine.BuildMe does.</summary>
	static GenericMachineInstanceRef PrebuiltGate(string machine, Vector3Int pos, string config)
	{
		var gate = Build(machine, pos);
		var placement = new GameObject("Prebuilt " + machine).AddComponent<ResourceGatePlacement>();
		placement.configs = new List<GatedDoorConfiguration> { Asset<GatedDoorConfiguration>(config) };
		placement.interactions = new List<MachineMenuInteraction>();
		placement.SetupGateConfiguration(in gate);
		// the player opens it the first time (MachineMenuInteraction)
		NetworkMessageRelay.instance.SendNetworkAction(new ActivateMachineAction { info = new ActivateMachineInfo { machineId = gate.instanceId } });
		Game.RunFrames(2);
		return gate;
	}

	[Fact]
	public void ResourceGateOpensWhenFilled()
	{
		var gate = PrebuiltGate("Resource Gate", new Vector3Int(40, 20, 20), "Gate Valley Door");
		var complete = new CompleteResourceGateAction { info = new CompleteResourceGateInfo { machineId = gate.instanceId } };
		NetworkMessageRelay.instance.SendNetworkAction(complete);
		Game.RunFrames(2);
		// Completion on an empty gate is refused.
		Assert.False(gate.Get<ResourceGateInstance>().beenActivated, "not with an empty gate");
		Give(gate, "Iron Ingot", 10);
		NetworkMessageRelay.instance.SendNetworkAction(new CompleteResourceGateAction { info = new CompleteResourceGateInfo { machineId = gate.instanceId } });
		Game.RunFrames(2);
		Assert.True(gate.Get<ResourceGateInstance>().beenActivated, "gate open");
		// Completion takes the 10 ingots out of the gate.
		Assert.Equal(0, Count(gate, 0, "Iron Ingot"));
	}

	[Fact]
	public void ElevatorRepairedWithFrames()
	{
		var elevator = PrebuiltGate("Elevator", new Vector3Int(46, 20, 20), "Gate Elevator Repair");
		Assert.Equal(0, elevator.Get<RepairableElevatorInstance>().interactionState);
		Give(elevator, "Iron Frame", 5);
		NetworkMessageRelay.instance.SendNetworkAction(new CompleteRepairElevatorAction { info = new CompleteRepairElevatorInfo { machineId = elevator.instanceId, unlockLevel = 0 } });
		Game.RunFrames(2);
		Assert.True(elevator.Get<RepairableElevatorInstance>().beenActivated, "repaired");
		Assert.Equal(0, Count(elevator, 0, "Iron Frame"));
	}

	[Fact]
	public void WaterWheelTurnsGeneratorThroughItsAxle()
	{
		for (int x = 26; x <= 31; x++) Build("Metal Floor", new Vector3Int(x, 20, 57));
		var gen = Build("Crank Generator", new Vector3Int(30, 21, 57));
		var wheel = Build("Water Wheel", new Vector3Int(33, 20, 56), 270); // its axle port meets the generator's across one cell
		var asm = Build("Assembler", new Vector3Int(26, 21, 57));
		ChangeFilterAction.SendSetFilterNetworkAction(asm, Asset<SchematicsRecipeData>("Recipe Iron Frame").uniqueId);
		Give(asm, "Iron Ingot", 2);
		Assert.True(Game.RunUntil(() => Count(asm, 0, "Iron Frame") >= 1, 600), "assembler ran on the wheel's power");
		var group = gen.Get<PowerGeneratorInstance>().axleConnector.connectionGroup;
		Assert.Equal(1, group.numberOfWaterWheels);
		// No crank time means the generator's power came from the wheel alone.
		Assert.Equal(0f, gen.Get<PowerGeneratorInstance>().curPowerDuration); // never cranked
	}

	[Fact]
	public void AccumulatorStoresSurplusPower()
	{
		CrankedStrip(52, 55, 46);
		var acc = Build("Accumulator", new Vector3Int(55, 21, 46));
		// The strip has no consumer but the accumulator, so the surplus it stores builds up over
		// 60 frames.
		Game.RunFrames(60);
		float stored = acc.Get<AccumulatorInstance>().storedEnergy;
		Assert.True(stored > 0f, "charged: " + stored);
		Assert.True(PowerNetwork.GetNetwork(acc.GetPowerInfo().powerNetwork)._totalAccumEnergy > 0f);
	}
}
