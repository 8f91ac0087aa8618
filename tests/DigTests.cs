using System.Collections.Generic;
using Host;
using UnityEngine;
using Xunit;

// Issue 31 on a new game of its own: texts the game formats through its translation lookup; the overlap queries
// met from the start: mass collect over two machines; and a dig under a prop, through the voxel's prop links.
public class DigTests : IClassFixture<NewGameFixture>
{
	public DigTests(NewGameFixture f) { Assert.True(f.running, "new game running"); }

	// The toolbar's row numbers go through the lookup ("{0}"); with no translation of it the game shows its own format.
	[Fact]
	public void ToolbarRowNumbersShowWithoutATranslation()
	{
		ToolbarUI ui = UIManager.instance.toolbarUI;
		TMPro.TextMeshProUGUI primary = Wiring.Get<TMPro.TextMeshProUGUI>(Wiring.Get<ToolbarIndexUI>(ui, "primaryToolbarIndexUI"), "toolbarIndex");
		Assert.Equal((Player.instance.toolbar.selectedToolbar + 1).ToString(), primary.text);
	}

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
		// the long hold on the first (PlayerInteraction.ProcessInput, with mass collect researched) starts the box; the aim drags it onto the second
		p.fpcontroller.transform.position = new Vector3(13, 20, 36);
		Game.RunFrames(2);
		p.cam.transform.rotation = Quaternion.LookRotation(new Vector3(13, 21, 40) - p.cam.transform.position);
		Game.RunFrames(3);
		Assert.True(GameState.instance.massCollectSize > 0, "mass collect researched");
		Wiring.Field(p.interaction, "currentTakeResourceMode", 1); // MachineMultiCollect
		Game.RunFrames(2);
		p.cam.transform.rotation = Quaternion.LookRotation(new Vector3(16, 21, 40) - p.cam.transform.position);
		Game.RunFrames(3);
		// the short press then sends the machines in the box
		var targets = Wiring.Get<List<IMachineInstanceRef>>(p.interaction, "targetTakeResourceSources");
		NetworkMessageRelay.instance.SendNetworkAction(new TakeAllAction { info = new TakeAllInfo { machineIDs = targets.ConvertAll(m => m.instanceId).ToArray() } });
		Game.RunFrames(3);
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
}
