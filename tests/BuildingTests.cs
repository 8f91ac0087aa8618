using System;
using Host;
using Multiplayer.Actions.NetworkActions;
using UnityEngine;
using Xunit;

// One new game for the class: building, erasing and changing machines, belts, inserters, terrain tools, explosives.
public class BuildingGame : NewGameFixture
{
	/// <summary>
	/// Building has to use up real items, because the tests check inventory counts before and
	/// after.
	/// </summary>
	public BuildingGame() { Player.instance.cheats.infiniteCrafting = false; }
}

/// <summary>
/// All tests share one game, so each one builds at its own grid spot to keep them from colliding.
/// </summary>
public class BuildingTests : IClassFixture<BuildingGame>
{
	readonly BuildingGame game;
	public BuildingTests(BuildingGame game) { this.game = game; Assert.True(game.running, "new game running"); }

	static InventoryWrapper Inv => Player.instance.inventory;

	// What PlayerBuilder.OnBuild sends for a click, then the frames that let the host run it.
	static void Send(NetworkAction action, int frames = 5)
	{
		NetworkMessageRelay.instance.SendNetworkAction(action);
		Game.RunFrames(frames);
	}

	/// <summary>
	/// First throws if no resource has that name, so a misspelt name fails the test right away.
	/// </summary>
	static ResourceInfo Res(string name) => System.Linq.Enumerable.First(GameDefines.instance.resources, r => r.name == name);

	// What PlayerBuilder.OnBuild sends for one machine placed by the default builder.
	static SimpleBuildAction BuildAction(string machine, Vector3Int at, int rotation = 0, int recipeId = -1)
	{
		ResourceInfo def = Res(machine);
		return new SimpleBuildAction { info = new SimpleBuildInfo { machineType = def.uniqueId, minGridPos = at, rotation = rotation, variationIndex = -1 }, resourceCostID = def.uniqueId, resourceCostAmount = 1, recipeId = recipeId };
	}

	static GenericMachineInstanceRef MachineAt(Vector3Int at) { GridManager.instance.TryGetMachine(at, out var r); return r; }

	[Fact]
	public void BuildThenEraseASmelter()
	{
		Vector3Int at = new Vector3Int(12, 20, 12);
		Inv.AddResources(Res("Smelter"), 1);
		// This is counted after the item is added. A build then leaves before - 1, and an erase
		// that refunds the machine brings the count back to before.
		int before = Inv.GetResourceCount(Res("Smelter"));
		Send(BuildAction("Smelter", at));
		GenericMachineInstanceRef smelter = MachineAt(at);
		Assert.True(smelter.IsValid(), "smelter on the grid");
		Assert.Equal(MachineTypeEnum.Smelter, smelter.typeIndex);
		Assert.Equal(before - 1, Inv.GetResourceCount(Res("Smelter")));

		Send(new EraseMachineAction { info = new EraseMachineInfo { machineIDs = new[] { smelter.instanceId } } });
		Assert.False(MachineManager.instance.GetGenericRefFromId(smelter.instanceId, out _), "smelter gone");
		Assert.False(MachineAt(at).IsValid());
		Assert.Equal(before, Inv.GetResourceCount(Res("Smelter")));
	}

	/// <summary>
	/// Adds the one item the build costs, so a refused build shows up as the assert failing rather
	/// than as a missing item.
	/// </summary>
	static GenericMachineInstanceRef Build(string machine, Vector3Int at, int rotation = 0)
	{
		Inv.AddResources(Res(machine), 1);
		Send(BuildAction(machine, at, rotation));
		GenericMachineInstanceRef r = MachineAt(at);
		Assert.True(r.IsValid(), machine + " built at " + at);
		return r;
	}

	// What ConveyorBuilder.GenerateNetworkData sends for a straight run of belts.
	internal static ConveyorBuildAction BeltAction(Vector3Int start, int count, int rotation)
	{
		ResourceInfo belt = Res("Conveyor Belt");
		var info = new ConveyorBuildInfo { machineType = belt.uniqueId, machineIds = new System.Collections.Generic.List<uint>() };
		info.chainData.Add(new ConveyorBuildInfo.ChainData { start = start, count = count, rotation = rotation, shape = ConveyorInstance.BeltShape.Straight });
		return new ConveyorBuildAction { info = info, resourceCostID = belt.uniqueId, resourceCostAmount = count };
	}

	/// <summary>
	/// Returns a ref so that AddResources acts on the machine's own inventory entry.
	/// </summary>
	static ref Inventory Inventory(GenericMachineInstanceRef m, int i = 0) => ref m.GetCommonInfo().inventories[i];

	// Container -> inserter -> belt -> inserter -> container, along +z at column x.
	(GenericMachineInstanceRef from, GenericMachineInstanceRef to, GenericMachineInstanceRef take) Line(int x, string takeInserter)
	{
		GenericMachineInstanceRef from = Build("Container", new Vector3Int(x, 20, 10));
		GenericMachineInstanceRef take = Build(takeInserter, new Vector3Int(x, 20, 12));
		Inv.AddResources(Res("Conveyor Belt"), 5);
		int belts = Inv.GetResourceCount(Res("Conveyor Belt"));
		// Five belts from z 13 in rotation 0 end at z 17, which the assert below checks.
		Send(BeltAction(new Vector3Int(x, 20, 13), 5, 0));
		Assert.Equal(belts - 5, Inv.GetResourceCount(Res("Conveyor Belt")));
		Assert.Equal(MachineTypeEnum.Conveyor, MachineAt(new Vector3Int(x, 20, 17)).typeIndex);
		Build("Inserter", new Vector3Int(x, 20, 18));
		GenericMachineInstanceRef to = Build("Container", new Vector3Int(x, 20, 19));
		return (from, to, take);
	}

	[Fact]
	public void BuildIsRefusedWithoutTheItemOrOnAnOccupiedSpot()
	{
		ResourceInfo chest = Res("Container");
		// Removes every container first, so the first build has no item to spend.
		Inv.myInv.TryRemoveResources(chest.uniqueId, Inv.GetResourceCount(chest));
		Vector3Int at = new Vector3Int(8, 20, 20);
		Send(BuildAction("Container", at));
		Assert.False(MachineAt(at).IsValid(), "nothing built without the item");

		GenericMachineInstanceRef first = Build("Container", at);
		Inv.AddResources(chest, 1);
		// This spot is taken by the first container, as the id check shows. The refused build
		// leaves the one added container in the inventory.
		Send(BuildAction("Container", at + new Vector3Int(1, 0, 1)));
		Assert.Equal(first.instanceId, MachineAt(at + new Vector3Int(1, 0, 1)).instanceId);
		Assert.Equal(1, Inv.GetResourceCount(chest));
	}

	[Fact]
	public void BeltCarriesOreFromOneContainerToTheNext()
	{
		var (from, to, _) = Line(16, "Inserter");
		Inventory(from).AddResources(Res("Iron Ore").uniqueId, 3);
		// Waits at most 600 frames.
		Game.RunUntil(() => Inventory(to).GetResourceCount(Res("Iron Ore").uniqueId) == 3, 600);
		Assert.Equal(3, Inventory(to).GetResourceCount(Res("Iron Ore").uniqueId));
		Assert.Equal(0, Inventory(from).GetResourceCount(Res("Iron Ore").uniqueId));
	}

	[Fact]
	public void BeltRunsAtTheItemsAMinuteOfItsData()
	{
		Vector3Int at = new Vector3Int(40, 20, 36);
		Inv.AddResources(Res("Conveyor Belt"), 1);
		Send(BeltAction(at, 1, 0));
		// the items a minute the machine stats show (MachineStats): the Conveyor Belt's 120
		Assert.Equal(120.0, MachineAt(at).Get<ConveyorInstance>().beltSpeed / 0.42f * 60f, 1);
	}

	[Fact]
	public void FilterInserterTakesOnlyItsFilter()
	{
		var (from, to, filter) = Line(20, "Filter Inserter");
		ChangeFilterAction.SendSetFilterNetworkAction(filter, Res("Copper Ore").uniqueId);
		Game.RunFrames(5);
		Assert.Equal(Res("Copper Ore").uniqueId, filter.Get<InserterInstance>().filterType);
		Inventory(from).AddResources(Res("Iron Ore").uniqueId, 2);
		Inventory(from).AddResources(Res("Copper Ore").uniqueId, 2);
		Game.RunUntil(() => Inventory(to).GetResourceCount(Res("Copper Ore").uniqueId) == 2, 600);
		// Extra frames after the copper arrives, so that iron wrongly let through would have time
		// to reach the container too.
		Game.RunFrames(120);
		Assert.Equal(2, Inventory(to).GetResourceCount(Res("Copper Ore").uniqueId));
		Assert.Equal(0, Inventory(to).GetResourceCount(Res("Iron Ore").uniqueId));
		Assert.Equal(2, Inventory(from).GetResourceCount(Res("Iron Ore").uniqueId));
	}

	[Fact]
	public void AssemblerRecipeIsSetByTheFilterAction()
	{
		GenericMachineInstanceRef assembler = Build("Assembler", new Vector3Int(30, 20, 14));
		SchematicsRecipeData wire = GameDefines.instance.GetSchematicsRecipeDataById(3);
		ChangeFilterAction.SendSetFilterNetworkAction(assembler, wire.uniqueId);
		Game.RunFrames(5);
		Assert.Same(wire, assembler.Get<AssemblerInstance>().targetRecipe);
	}

	[Fact]
	public void RotateTurnsAnInserterAndSwapsItsEnds()
	{
		GenericMachineInstanceRef inserter = Build("Inserter", new Vector3Int(34, 20, 14));
		inserter.IssueRotateCommand(true);
		Game.RunFrames(5);
		// One turn with true gives 90. Two turns with false from there give 90 - 180, which wraps
		// to 270.
		Assert.Equal(90, inserter.GetGridInfo().yawRot);
		inserter.IssueRotateCommand(false);
		inserter.IssueRotateCommand(false);
		Game.RunFrames(5);
		Assert.Equal(270, inserter.GetGridInfo().yawRot);
	}

	static int Solid(Vector3Int min, Vector3Int max) => VoxelManager.instance.GetVoxelCountInSpace(min, max);

	// What TerrainManipulator_TunnelMode sends for a cube tunnel.
	static MOLEAction Tunnel(Vector3Int min, Vector3Int max) => new MOLEAction { info = new MOLEActionInfo {
		centerPt = (Vector3)(min + max) * 0.5f, currentSize = max.x - min.x + 1, shape = MOLEActionInfo.Shape.Cube, type = TerrainManipulator.Mode.Tunnel, intMin = min, intMax = max } };

	[Fact]
	public void MoleTunnelDigsTheBoxForItsDirt()
	{
		Vector3Int min = new Vector3Int(4, 17, 4), max = new Vector3Int(6, 19, 6);
		int dirt = Inv.GetResourceCount(Res("Dirt"));
		// A 3 x 3 x 3 box is 27 voxels, all solid before the dig.
		Assert.Equal(27, Solid(min, max));
		Send(Tunnel(min, max));
		Assert.Equal(0, Solid(min, max));
		Assert.Equal(dirt + 27, Inv.GetResourceCount(Res("Dirt"))); // one dirt a soil voxel
	}

	[Fact]
	public void MoleAddFillsAirAndSubtractTakesItAway()
	{
		Vector3 centre = new Vector3(8.5f, 21.5f, 30.5f);
		Vector3Int min = new Vector3Int(7, 20, 29), max = new Vector3Int(10, 23, 32);
		// The box must start as air, so any solid voxel in it afterwards comes from the Add.
		Assert.Equal(0, Solid(min, max));
		Send(new MOLEAction { info = new MOLEActionInfo { centerPt = centre, currentSize = 3, shape = MOLEActionInfo.Shape.Cube, type = TerrainManipulator.Mode.Add } });
		int added = Solid(min, max);
		Assert.True(added > 0, "voxels added");
		Send(new MOLEAction { info = new MOLEActionInfo { centerPt = centre, currentSize = 3, shape = MOLEActionInfo.Shape.Cube, type = TerrainManipulator.Mode.Subtract } });
		Assert.True(Solid(min, max) < added, "voxels taken away");
	}

	[Fact]
	public void MoleLeavesAProtectedAreaAndAnInvalidShapeAlone()
	{
		Vector3Int min = new Vector3Int(44, 17, 44), max = new Vector3Int(46, 19, 46);
		Send(Tunnel(min, max));
		// All 27 voxels must still be there after the tunnel, since the area is expected to be
		// protected.
		Assert.Equal(27, Solid(min, max));
		// a flatten with a sphere is refused before any voxel is touched
		Vector3Int free = new Vector3Int(4, 17, 24);
		Send(new MOLEAction { info = new MOLEActionInfo { centerPt = free + new Vector3(1, 1, 1), currentSize = 3, shape = MOLEActionInfo.Shape.Sphere, type = TerrainManipulator.Mode.Flatten, intMin = free, intMax = free + new Vector3Int(2, 2, 2) } });
		Assert.Equal(27, Solid(free, free + new Vector3Int(2, 2, 2)));
	}

	[Fact]
	public void MiningChargeBlowsACraterAndIsUsedUp()
	{
		ResourceInfo charge = Res("Mining Charge");
		Vector3Int at = new Vector3Int(20, 20, 30);
		Inv.AddResources(charge, 1);
		int before = Inv.GetResourceCount(charge);
		// A 5 x 5 x 5 box under the charge at (20,20,30): x 18 to 22, y 15 to 19, z 28 to 32.
		int below = Solid(new Vector3Int(18, 15, 28), new Vector3Int(22, 19, 32));
		Send(new ExplosiveBuildAction { info = new ExplosiveBuildInfo { machineType = charge.uniqueId, minGridPos = at, variationIndex = -1, blastDirection = Vector3.down }, resourceCostID = charge.uniqueId, resourceCostAmount = 1, recipeId = -1 });
		GenericMachineInstanceRef placed = MachineAt(at);
		Assert.Equal(MachineTypeEnum.Explosive, placed.typeIndex);
		Assert.Equal(before - 1, Inv.GetResourceCount(charge));
		// Detonated directly, so the test does not wait on a fuse.
		placed.Get<ExplosiveInstance>().Detonate();
		Game.RunFrames(5);
		Assert.True(Solid(new Vector3Int(18, 15, 28), new Vector3Int(22, 19, 32)) < below, "crater");
		Assert.False(MachineManager.instance.GetGenericRefFromId(placed.instanceId, out _), "charge gone");
	}

	[Fact]
	public void StairsAreBuiltFromTheirAction()
	{
		ResourceInfo stairs = Res("Stairs");
		Inv.AddResources(stairs, 2);
		int before = Inv.GetResourceCount(stairs);
		Vector3Int at = new Vector3Int(30, 20, 30);
		// A dragDiff of zero places a single set of stairs.
		Send(new StairsBuildAction { info = new StairsBuildInfo { machineType = stairs.uniqueId, startCorner = at, dragDiff = Vector3Int.zero, rotation = 0, machineIds = new System.Collections.Generic.List<uint>() }, resourceCostID = stairs.uniqueId, resourceCostAmount = 1 });
		Assert.Equal(MachineTypeEnum.Stairs, MachineAt(at).typeIndex);
		Assert.Equal(before - 1, Inv.GetResourceCount(stairs));
	}

	[Fact]
	public void MultiPlaceLaysARowOfFloorsAndTakesOneEach()
	{
		ResourceInfo floor = Res("Metal Floor");
		Inv.AddResources(floor, 5);
		int before = Inv.GetResourceCount(floor);
		var info = new MultiPlaceBuildInfo { machineType = floor.uniqueId, startCorner = new Vector3Int(4, 20, 50), endCorner = new Vector3Int(7, 20, 50), rotation = 0,
			buildMode = (int)BuilderInfo.BuildMode.HorizontalLine, variationIndex = -1, machineIds = new System.Collections.Generic.List<uint>() };
		// x runs from 4 to 7, which is four floors at one item each.
		Send(new MultiPlaceBuildAction { info = info, resourceCostID = floor.uniqueId, resourceCostAmount = 4 });
		for (int x = 4; x <= 7; x++) Assert.Equal(MachineTypeEnum.Structure, MachineAt(new Vector3Int(x, 20, 50)).typeIndex);
		Assert.Equal(before - 4, Inv.GetResourceCount(floor));
	}

	[Fact]
	public void EyedroppedRecipeComesWithTheNewAssembler()
	{
		SchematicsRecipeData wire = GameDefines.instance.GetSchematicsRecipeDataById(3);
		Vector3Int at = new Vector3Int(30, 20, 20);
		Inv.AddResources(Res("Assembler"), 1);
		Send(BuildAction("Assembler", at, 0, wire.uniqueId));
		Assert.Same(wire, MachineAt(at).Get<AssemblerInstance>().targetRecipe);
	}

	[Fact]
	public void ReplaceSwapsAnInserterForAFilterInserter()
	{
		Vector3Int at = new Vector3Int(36, 20, 20);
		GenericMachineInstanceRef inserter = Build("Inserter", at);
		// its visuals, the Inserter Prefab (which Filter Inserter names too), are made for the Inserter
		Assert.Same(Res("Inserter"), inserter.Get<InserterInstance>().myDef.builderPrefab.BuildInfoType);
		Inv.AddResources(Res("Filter Inserter"), 1);
		// Both counts are taken before the replace. It should spend one Filter Inserter and give
		// back one Inserter.
		int filters = Inv.GetResourceCount(Res("Filter Inserter")), plain = Inv.GetResourceCount(Res("Inserter"));
		Send(new ReplaceAction { info = new ReplaceInfo { machineInstanceID = inserter.instanceId, replaceOptionIndex = 1, machineIDsToReplace = new System.Collections.Generic.List<uint> { inserter.instanceId } } });
		GenericMachineInstanceRef now = MachineAt(at);
		Assert.Equal(Res("Filter Inserter").uniqueId, now.GetCommonInfo().resId);
		Assert.Equal(filters - 1, Inv.GetResourceCount(Res("Filter Inserter")));
		Assert.Equal(plain + 1, Inv.GetResourceCount(Res("Inserter")));
	}

	[Fact]
	public void SwapVariantIsRefusedForAMachineWithoutVariants()
	{
		GenericMachineInstanceRef inserter = Build("Inserter", new Vector3Int(38, 20, 20));
		inserter.IssueSwapVariationCommand(1);
		Game.RunFrames(5);
		// Accepts -1 or 0, since either means no variant was applied.
		Assert.True(inserter.GetCommonInfo().variationIndex <= 0);
	}

	[Fact]
	public void MemoryTreeFindsRoomAndItsCoresAreBuilt()
	{
		GenericMachineInstanceRef tree = Build("Memory Tree", new Vector3Int(10, 20, 40));
		Game.RunFrames(5);
		Assert.True(tree.Get<MemoryTreeInstance>().canBuild, "room for cores (MemoryTreeCanBuildAction)");
		Assert.True(tree.Get<MemoryTreeInstance>().FindCorePlace(out Vector3Int place));
		ResearchCoreDefinition core = (ResearchCoreDefinition)Res("Research Core 480nm (Blue)");
		// what MemoryTreeMachineList sends for the cores its trees grew
		var pending = new MemoryTreeInstance.PendingCore { place = place, machineId = MachineManager.instance.CreateNewInstanceId(), memoryTreeId = tree.instanceId, coreType = core.uniqueId, type = core.coreType };
		Send(new MemoryTreeCoreBuildAction { info = new MemoryTreeCoreBuildInfo { cores = new[] { pending } } });
		Assert.True(MachineManager.instance.GetGenericRefFromId(pending.machineId, out var built), "core built");
		Assert.Equal(core.uniqueId, built.GetCommonInfo().resId);
	}

	// A damaged machine (as a lightning strike leaves it) in front of the player, the repair kit selected: the press swings the
	// arms, whose use event repairs the machine aimed at for one kit; without a kit it stays damaged.
	[Fact]
	public void RepairKitPressRepairsTheDamagedMachineAimedAt()
	{
		var p = Player.instance;
		ResourceInfo kit = Res("Repair Kit");
		GenericMachineInstanceRef floor = Build("Metal Floor", new Vector3Int(52, 20, 20));
		floor.Damage();
		Inv.AddResources(kit, 2);
		// The player stands at z 17, facing the floor at z 20 along +z.
		p.fpcontroller.transform.position = new Vector3(52.5f, 21.5f, 17f);
		p.toolbar.SetToolbarKey(p.toolbar.toolbarCapacity - 1, kit);
		p.toolbar.Select(p.toolbar.toolbarCapacity - 1);
		Game.RunFrames(2);
		// Aimed only after the frames, once the camera has followed the player's new position.
		p.cam.transform.rotation = Quaternion.LookRotation(new Vector3(52.5f, 20.5f, 20.5f) - p.cam.transform.position);
		Game.RunFrames(2);
		// use held through one swing of the arms: its use event repairs the floor
		MachineAimTests.Key(69, 45);
		Game.RunFrames(5);
		Assert.False(floor.IsDamaged, "repaired");
		Assert.Equal(1, Inv.GetResourceCount(kit));
		// Takes the last kit away, so the second press has no kit to use.
		Inv.TryRemoveResources(kit, 1);
		floor.Damage();
		MachineAimTests.Key(69, 45);
		Game.RunFrames(5);
		Assert.True(floor.IsDamaged, "no kit, no repair");
	}

	// A memory tree on a cranked generator's floor turns a core from its inventory into a research core above it.
	[Fact]
	public void PoweredMemoryTreeGrowsACore()
	{
		var def = (MemoryTreeDefinition)Res("Memory Tree");
		float interval = def.coreBuildInterval;
		// Shortened so the core grows within the wait below. The definition is shared game data,
		// so finally puts the old interval back.
		def.coreBuildInterval = 0.5f;
		try
		{
			// Six floors, x 48 to 53, hold both the generator and the tree.
			for (int x = 48; x <= 53; x++) Build("Metal Floor", new Vector3Int(x, 20, 24));
			GenericMachineInstanceRef gen = Build("Crank Generator", new Vector3Int(48, 21, 24));
			GenericMachineInstanceRef tree = Build("Memory Tree", new Vector3Int(50, 21, 24));
			ResourceInfo core = Res("Research Core 480nm (Blue)");
			Inventory(tree).AddResources(core.uniqueId, 1);
			Vector3Int place = tree.Get<MemoryTreeInstance>().corePlaces[0];
			Game.RunFrames(60);
			// Sixty frames with no power must not grow a core, which shows the cranking is what
			// makes it grow.
			Assert.False(MachineAt(place).IsValid(), "no growth without power");
			PowerGeneratorDefinition.ActivateCrank(gen.Cast<PowerGeneratorInstance>());
			Assert.True(Game.RunUntil(() => MachineAt(place).IsValid(), 300), "core grown");
			Assert.Equal(core.uniqueId, MachineAt(place).GetCommonInfo().resId);
			Assert.Equal(0, Inventory(tree).GetResourceCount(core.uniqueId));
		}
		finally { def.coreBuildInterval = interval; }
	}

	// A belt preview: the sender's own is not drawn again; another player's preview is drawn as belt holograms until it is cleared.
	[Fact]
	public void BeltPreviewsAreDrawnForOtherPlayers()
	{
		var belts = new ConveyorBuilder.TempBeltData[3];
		for (int i = 0; i < 3; i++) belts[i] = new ConveyorBuilder.TempBeltData { pos = new Vector3Int(26, 20, 40 + i), shape = ConveyorBuilder.ConveyorShape.Straight };
		ConveyorBuilder builder = (ConveyorBuilder)Player.instance.builder.GetBuilderForType(BuilderInfo.BuilderType.ConveyorBuilder);
		var previews = Wiring.Get<System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<ConveyorHologramData>>>(builder, "networkBeltPreviews");
		Send(new TempConveyorAction { info = new TempConveyorInfo { beltDatas = belts, canBuildHere = true } });
		Assert.Empty(previews); // the host's own preview is not drawn twice
		// Processed directly as a client message from another owner, which bypasses the send path
		// that skips the host's own preview.
		new TempConveyorInfo { beltDatas = belts, canBuildHere = true, ownerID = "friend" }.ProcessOnClient();
		Assert.Equal(3, previews["friend"].Count);
		// An empty belt list from the same owner clears that owner's preview.
		new TempConveyorInfo { beltDatas = new ConveyorBuilder.TempBeltData[0], ownerID = "friend" }.ProcessOnClient();
		Assert.False(previews.ContainsKey("friend"));
	}
}
