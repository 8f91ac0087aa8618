using Host;
using UnityEngine;
using Xunit;

// On a new game of its own: the overlap queries met from the start: mass collect over two machines; and a dig
// under a prop, through the voxel's prop links.
public class DigTests : IClassFixture<NewGameFixture>
{
	public DigTests(NewGameFixture f) { Assert.True(f.running, "new game running"); }

	static int Held(string res) => Player.instance.inventory.GetResourceCount(AssetLoader.Load<ResourceInfo>(res).uniqueId);

	// Mass collect, researched: interact held on a chest, dragged over the chest beside it, then pressed, takes both machines' stacks.
	[Fact]
	public void MassCollectTakesTheStacksOfTheMachinesInItsBox()
	{
		var p = Player.instance;
		TechTreeState.instance.UnlockTech(AssetLoader.Load<Unlock>("Unlock Inventory Expansion").uniqueId, false, false);
		FactoryTests.Give(FactoryTests.Build("Container", new Vector3Int(12, 20, 40)), "Iron Ore", 3);
		FactoryTests.Give(FactoryTests.Build("Container", new Vector3Int(15, 20, 40)), "Copper Ore", 30);
		int iron = Held("Iron Ore"), copper = Held("Copper Ore");
		// the interact key held long on the first (with mass collect researched) starts the box; the aim drags it onto the second
		Assert.True(GameState.instance.massCollectSize > 0, "mass collect researched");
		var keys = Rewired.ReInput.players.GetPlayer(0);
		MachineAimTests.Aim(new Vector3(13, 20, 36), new Vector3(13, 21, 40));
		keys.Press(5);
		Game.RunFrames(40);
		MachineAimTests.Aim(new Vector3(13, 20, 36), new Vector3(16, 21, 40));
		keys.Release(5);
		Game.RunFrames(2);
		Assert.True(p.interaction.usingTakeResourcesBox, "the box is up");
		// a short press then takes from the machines in the box
		MachineAimTests.Key(5);
		Assert.Equal((iron + 3, copper + 30), (Held("Iron Ore"), Held("Copper Ore")));
	}

	// Mass collect over a box that also holds an accumulator between the two chests still takes both chests' stacks.
	[Fact]
	public void MassCollectOverAnAccumulatorTakesTheChestsStacks()
	{
		TechTreeState.instance.UnlockTech(AssetLoader.Load<Unlock>("Unlock Inventory Expansion").uniqueId, false, false);
		FactoryTests.Give(FactoryTests.Build("Container", new Vector3Int(22, 20, 40)), "Iron Ore", 3);
		FactoryTests.Build("Accumulator", new Vector3Int(24, 20, 40));
		FactoryTests.Give(FactoryTests.Build("Container", new Vector3Int(25, 20, 40)), "Copper Ore", 30);
		int iron = Held("Iron Ore"), copper = Held("Copper Ore");
		var keys = Rewired.ReInput.players.GetPlayer(0);
		string log = MultiplayerTests.Logged(() =>
		{
			MachineAimTests.Aim(new Vector3(23, 20, 36), new Vector3(23, 21, 40));
			keys.Press(5);
			Game.RunFrames(40);
			MachineAimTests.Aim(new Vector3(23, 20, 36), new Vector3(26, 21, 40));
			keys.Release(5);
			Game.RunFrames(2);
			MachineAimTests.Key(5);
		});
		Assert.DoesNotContain("[Exception]", log);
		Assert.Equal((iron + 3, copper + 30), (Held("Iron Ore"), Held("Copper Ore")));
	}

	// The pickaxe dug into the ground where the plant stands: the voxel under it goes, and the plant with it.
	[Fact]
	public void DiggingTheVoxelUnderAPlantBreaksIt()
	{
		var pm = PropStreaming.PropManager.instance;
		PropStreaming.SpawnData plant = GameObject.Find("Kindlevine Plants").GetComponent<StreamableData>().spawnDataCollections[0].spawnData[0];
		Vector3Int under = plant.voxelAssoc.surfaceVoxels[0];
		Vector3 bare = under + new Vector3(0.8f, 1, 0.8f); // the corner of its top the plant leaves bare
		string log = MultiplayerTests.Logged(() => PlayerTests.Swing(bare + new Vector3(2, 0, 2), bare, () => VoxelManager.instance.GetVoxelType(under) == null));
		Assert.Null(VoxelManager.instance.GetVoxelType(under));
		Assert.True(pm.GetPropState(plant.lookup, out var state) && !state.isAlive, "plant broken");
		Assert.DoesNotContain("PropInstanceVoxelLookup", log);
	}

	// A prop's surface voxel let go at a coordinate whose chunk lies outside the level's grid: nothing is held there.
	[Fact]
	public void SurfaceVoxelOutsideTheGridLetGoQuietly()
	{
		PropStreaming.SpawnData plant = GameObject.Find("Kindlevine Plants").GetComponent<StreamableData>().spawnDataCollections[0].spawnData[0];
		string log = MultiplayerTests.Logged(() => VoxelManager.instance.UnregisterAssociatedFrillSurfaceVoxel(new Vector3Int(3000, 20, 3000), plant.lookup));
		Assert.DoesNotContain("PropInstanceVoxelLookup", log);
	}
}
