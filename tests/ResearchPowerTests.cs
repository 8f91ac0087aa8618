using System;
using Host;
using Multiplayer.Actions.NetworkActions;
using UnityEngine;
using Xunit;

// Research with placed cores, the production terminal's upgrade, solar power, the lightning rod.
public class ResearchPowerTests : IClassFixture<NewGameFixture>
{
	public ResearchPowerTests(NewGameFixture game) { Assert.True(game.running, "new game running"); }

	static T Asset<T>(string name) where T : UnityEngine.Object => AssetLoader.Load<T>(name);
	static int Id(string name) => Asset<ResourceInfo>(name).uniqueId;
	static InventoryWrapper Inv => Player.instance.inventory;

	static void Send(NetworkAction action, int frames = 3)
	{
		NetworkMessageRelay.instance.SendNetworkAction(action);
		Game.RunFrames(frames);
	}

	/// <summary>What PlayerBuilder.OnBuild sends for one machine of the default builder.</summary>
	static GenericMachineInstanceRef Build(string machine, Vector3Int pos) => FactoryTests.Build(machine, pos);

	/// <summary>Metal floor along x with a cranked generator on its start and an accumulator on its end.</summary>
	static GenericMachineInstanceRef ChargedAccumulator(int x0, int x1, int z)
	{
		for (int x = x0; x <= x1; x++) Build("Metal Floor", new Vector3Int(x, 20, z));
		PowerGeneratorDefinition.ActivateCrank(Build("Crank Generator", new Vector3Int(x0, 21, z)).Cast<PowerGeneratorInstance>());
		return Build("Accumulator", new Vector3Int(x1, 21, z));
	}

	[Fact]
	public void PlacedCoresPayForResearch()
	{
		ChargedAccumulator(4, 7, 4);
		Game.RunUntil(() => PowerState.instance.GetCurrentAccumulatorEnergy() > 200, 600);
		var core = Asset<ResearchCoreDefinition>("Research Core 480nm (Blue)");
		var unlock = Asset<Unlock>("Unlock Blast Smelting");
		var tech = TechTreeState.instance;
		Assert.False(tech.CanResearchTech(unlock), "no cores placed yet");

		// the research core builder's two presses: a 1 x 2 strip of cores (ResearchCoreBuilder.GenerateNetworkData, PlayerBuilder.OnBuild)
		Inv.AddResources(core.uniqueId, 2);
		int cores = Inv.GetResourceCount(core.uniqueId);
		Send(new ResearchCoreBuildAction { info = new ResearchCoreBuildInfo { machineType = core.uniqueId, startCorner = new Vector3Int(10, 20, 4), endCorner = new Vector3Int(11, 20, 4) }, resourceCostID = core.uniqueId, resourceCostAmount = 2 });
		Assert.True(GridManager.instance.TryGetMachine(new Vector3Int(11, 20, 4), out var placed) && placed.typeIndex == MachineTypeEnum.ResearchCore, "cores on the grid");
		Assert.Equal(cores - 2, Inv.GetResourceCount(core.uniqueId));

		// the tech tree's research button (TechTreeGrid)
		Assert.True(tech.TryResearchTech(unlock), "can research");
		Game.RunFrames(3);
		Assert.True(tech.IsRecipeKnown(Asset<SchematicsRecipeData>("Recipe Steel Slab")), "recipe known");
		Assert.Equal(10, tech.usedResearchCores[(int)ResearchCoreDefinition.CoreType.Blue]);
	}

	static void Give(GenericMachineInstanceRef machine, string res, int count)
	{
		Inv.AddResources(Id(res), count);
		var stack = ResourceStack.CreateSimpleStack(Id(res), count);
		Inventory.TransferResourcesWithPlayer(machine.CastToInterface(), true, -1, -1, SlotTransferMode.All, in stack);
		Game.RunFrames(2);
	}

	[Fact]
	public void SolarPanelByTheCrystalPowersAnAssembler()
	{
		// the level's crystal stands at (18, 21, 18) with a radius of 6
		for (int x = 14; x <= 18; x++) for (int z = 14; z <= 16; z++) Build("Metal Floor", new Vector3Int(x, 20, z));
		var panel = Build("Solar Panel", new Vector3Int(17, 21, 15));
		var asm = Build("Assembler", new Vector3Int(14, 21, 14));
		ChangeFilterAction.SendSetFilterNetworkAction(asm, Asset<SchematicsRecipeData>("Recipe Iron Frame").uniqueId);
		Give(asm, "Iron Ingot", 2);
		Game.RunFrames(10);
		Assert.Equal(-20, panel.GetPowerInfo().curPowerConsumption); // its full 20 kW: the crystal's 40 kW falls off with distance, past the panel's limit
		Assert.Equal(0.2f, asm.GetPowerInfo().powerSatisfaction, 3); // carried over the floor to the assembler's 100 kW

		var far = Build("Solar Panel", new Vector3Int(30, 20, 44)); // out of the crystal's reach
		Game.RunFrames(3);
		Assert.Equal(0, far.GetPowerInfo().curPowerConsumption);
	}

	[Fact]
	public void LightningRodTakesTheStrike()
	{
		// a copper spire in the level's lightning bounds (conductive voxels with a gap between), then the scan VoxelManager runs on the loaded terrain
		var copper = Asset<VoxelMaterial>("Voxel Copper Vein");
		VoxelManager.instance.ModifyVoxelAt(new Vector3Int(55, 19, 25), copper);
		VoxelManager.instance.ModifyVoxelAt(new Vector3Int(55, 27, 25), copper);
		LightningManager.instance.PrecalculateLightning();
		var hit = Build("Container", new Vector3Int(52, 20, 24));
		LightningManager.instance.CalculateLightningProbability(1e6f); // VoxelManager.Update's roll over a long storm
		Assert.True(hit.IsDamaged, "the container beside the spire is struck");

		var rod = Build("Lightning Rod", new Vector3Int(56, 20, 25));
		var shielded = Build("Container", new Vector3Int(57, 20, 22));
		LightningManager.instance.CalculateLightningProbability(1e6f);
		Assert.False(shielded.IsDamaged, "the rod took the strike");
		Assert.False(rod.IsDamaged, "a rod is not damaged");
	}

	[Fact]
	public void ProductionTerminalUpgradesToTier1()
	{
		Assert.True(GridManager.instance.TryGetMachine(new Vector3Int(26, 20, 4), out GenericMachineInstanceRef terminal), "the level's terminal");
		// the player opens it (ProductionTerminalCallbacks.Interact): tier 1 asks 10 frames, 20 wires and 1 MJ over high voltage
		Send(new ActivateMachineAction { info = new ActivateMachineInfo { machineId = terminal.instanceId } });
		Assert.Equal(0, terminal.Get<ProductionTerminalInstance>().interactionState);
		Give(terminal, "Iron Frame", 10);
		Give(terminal, "Copper Wire", 20);

		// two cranked generators and two accumulators, its voltage stepper cabled to the terminal's port
		for (int x = 32; x <= 40; x++) Build("Metal Floor", new Vector3Int(x, 20, 10));
		foreach (int x in new[] { 32, 34 }) PowerGeneratorDefinition.ActivateCrank(Build("Crank Generator", new Vector3Int(x, 21, 10)).Cast<PowerGeneratorInstance>());
		Build("Accumulator", new Vector3Int(39, 21, 10));
		Build("Accumulator", new Vector3Int(40, 21, 10));
		var stepper = Build("Voltage Stepper", new Vector3Int(36, 21, 10));
		TransitTests.Cable(stepper, terminal);
		Assert.True(terminal.GetPowerInfo().hvNetwork >= 0, "terminal on the high-voltage network");

		// the menu's upgrade button (ProductionTerminalMenu)
		UpgradeProductionTerminalAction Upgrade() => new UpgradeProductionTerminalAction { info = new UpgradeProductionTerminalInfo { machineId = terminal.instanceId, unlockLevel = 0 } };
		Send(Upgrade());
		Assert.Equal(0, terminal.Get<ProductionTerminalInstance>().interactionState); // not charged yet
		Assert.True(Game.RunUntil(() => terminal.Get<ProductionTerminalInstance>().curEnergyAvailable >= 1000, 1500), "charged");
		float stored = PowerState.instance.GetCurrentAccumulatorEnergy();
		Send(Upgrade(), 1);
		Assert.Equal(1, terminal.Get<ProductionTerminalInstance>().interactionState);
		Assert.True(TechTreeState.instance.HasTier(TechTreeState.ResearchTier.Tier1), "tier 1 researchable");
		Assert.Equal(0, terminal.GetInventory(0).GetResourceCount(Id("Iron Frame")));
		Assert.Equal(0, terminal.GetInventory(0).GetResourceCount(Id("Copper Wire")));
		Assert.True(PowerState.instance.GetCurrentAccumulatorEnergy() < stored - 900, "1 MJ drawn: " + stored + " -> " + PowerState.instance.GetCurrentAccumulatorEnergy());
	}
}
