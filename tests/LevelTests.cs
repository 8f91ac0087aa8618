using System.Linq;
using Host;
using UnityEngine;
using Xunit;

// The level's objects and data from a new game: water, gates, interactables, scannables and props.
public class LevelTests : IClassFixture<NewGameFixture>
{
	public LevelTests(NewGameFixture f) { Assert.True(f.running, "new game running"); }

	static ResourceInfo Res(string name) => PlayerTests.Res(name);

	static Vector3 Spawn => UnityEngine.Object.FindObjectOfType<PlayerSpawnLocation>(true).transform.position;

	static void Aim(Vector3 eye, Vector3 target) => MachineAimTests.Aim(eye, target);

	/// <summary>The item put on the toolbar's last key and that key pressed.</summary>
	static void Select(ResourceInfo item)
	{
		var p = Player.instance;
		p.toolbar.SetToolbarKey(p.toolbar.toolbarCapacity - 1, item);
		p.toolbar.Select(p.toolbar.toolbarCapacity - 1);
		Game.RunFrames(2);
	}

	/// <summary>The interact press (PlayerInteraction.ProcessInput) on what the aim from eye to target meets.</summary>
	static void Interact(Vector3 eye, Vector3 target)
	{
		Aim(eye, target);
		IInteractable aimed = Player.instance.interaction.GetTargetInteractable();
		Assert.True(aimed != null, "the aim meets an interactable at " + target);
		aimed.Interact();
		Game.RunFrames(3);
	}

	[Fact]
	public void WaterWheelBuiltOnThePondByTheBuilderTurnsItsGenerator()
	{
		for (int x = 26; x <= 31; x++) FactoryTests.Build("Metal Floor", new Vector3Int(x, 20, 57));
		var gen = FactoryTests.Build("Crank Generator", new Vector3Int(30, 21, 57));
		var p = Player.instance;
		ResourceInfo wheel = Res("Water Wheel");
		Assert.True(p.inventory.AddResources(wheel, 1));
		Select(wheel);
		// aimed at the pond beside the generator, the use key
		Aim(new Vector3(33.5f, 23f, 52f), new Vector3(33.5f, 20f, 57.5f));
		Vector3Int at = p.builder.CurrentGridPlacementInfo.minPos;
		MachineAimTests.Key(69);
		Game.RunFrames(25);
		Assert.True(GridManager.instance.TryGetMachine(at, out GenericMachineInstanceRef built) && built.typeIndex == MachineTypeEnum.WaterWheel, "wheel built at " + at);
		var g = gen.Get<PowerGeneratorInstance>();
		Assert.Equal(1, g.axleConnector.connectionGroup.numberOfWaterWheels);
		Assert.True(g.powerInfo.curPowerConsumption < 0 && g.curPowerDuration == 0, "the uncranked generator makes power: " + g.powerInfo.curPowerConsumption);
	}

	/// <summary>
	/// The level's gate machine at its grid place, pressed on its panel: the screen that opens takes the cost from the
	/// player's grid into its input (the screen's own slot handlers), then its button is clicked.
	/// </summary>
	static GenericMachineInstanceRef OpenGate<T>(Vector3Int pos, string cost, int count) where T : UIMenu
	{
		Assert.True(GridManager.instance.TryGetMachine(pos, out GenericMachineInstanceRef gate), "the level's gate at " + pos);
		Player.instance.inventory.AddResources(Res(cost), count);
		Interact(pos + new Vector3(0.5f, 1.5f, -3f), pos + new Vector3(0.5f, 1.5f, -0.5f));
		T screen = UnityEngine.Object.FindObjectOfType<T>(true);
		Assert.True(screen.isOpen, typeof(T).Name + " open");
		// the player's stack picked up, put down on the input (which takes the cost), the rest put back
		InventoryGridUI player = UIManager.instance.playerInventoryUI.playerInventoryGridUI as InventoryGridUI;
		ScreenTests.Click(player.ui.inventorySlots.First(s => s.resourceType == Res(cost)));
		ScreenTests.Click(Wiring.Get<JoystickNavContainer>(screen, "inventoryMenus").GetUIForInventoryIndex(0).ui.inventorySlots[0]);
		if (!MouseCursorBuffer.instance.uiStack.isEmpty) ScreenTests.Click(player.ui.inventorySlots[0]);
		Assert.True(MouseCursorBuffer.instance.uiStack.isEmpty, "the rest back with the player");
		Assert.Equal(count, gate.GetInventory(0).GetResourceCount(Res(cost).uniqueId));
		Flow.Click(Wiring.Get<ProductionTerminalUpgradeButton>(screen, "mouseUpgradeButton"));
		Game.RunFrames(3);
		UIManager.instance.CloseAllMenus();
		return gate;
	}

	[Fact]
	public void GateOpensWithItsCostAndTheElevatorIsRepaired()
	{
		var gate = OpenGate<ResourceGateUI>(new Vector3Int(40, 20, 30), "Iron Ingot", 10);
		Assert.True(gate.Get<ResourceGateInstance>().beenActivated, "gate open");
		Assert.Equal(0, gate.GetInventory(0).GetResourceCount(Res("Iron Ingot").uniqueId));
		var elevator = OpenGate<RepairableElevatorUI>(new Vector3Int(6, 20, 40), "Iron Frame", 5);
		Assert.True(elevator.Get<RepairableElevatorInstance>().beenActivated, "elevator repaired");
	}

	[Fact]
	public void EachPlacedInteractableAnswersTheInteractPress()
	{
		Vector3 s = Spawn;
		Interaction hatch = Interaction.registry[LevelObjects.HATCH_ID], log = Interaction.registry[LevelObjects.LOG_ID];
		Interact(s + new Vector3(0, 0.5f, -2), hatch.transform.position);
		Assert.Equal(SaveState.InteractionState.Toggled, SaveState.instance.voxeland.interactedObjects[LevelObjects.HATCH_ID]);
		NarrativeEntryData entry = Wiring.Get<NarrativeEntryData>(log, "_dialogue");
		Assert.False(UIManager.instance.dialoguePopup.IsPlayingOrQueued(entry));
		Interact(s + new Vector3(3, 0.5f, 0), log.transform.position);
		Assert.True(UIManager.instance.dialoguePopup.IsPlayingOrQueued(entry), "the dialogue plays");
	}

	[Fact]
	public void HeldScanOnAScannableCounts()
	{
		var unlocks = TechTreeState.instance.unlockStates;
		int tech = AssetLoader.Load<Unlock>("Unlock Inventory Expansion").uniqueId, scans = unlocks[tech].scansCompleted;
		Select(Res("Scanner"));
		PropStreaming.PropManager.instance.GetPropData(ScanProps.techLookup, out PropStreaming.SpawnData spawn, out _);
		Vector3 at = spawn.matrix.GetPosition() + Vector3.up * 0.5f;
		Aim(at + new Vector3(0, 0.5f, -2), at);
		// use held: the scanner's hold each frame until the scan completes
		for (int i = 0; i < 200 && unlocks[tech].scansCompleted == scans; i++)
		{
			Player.instance.toolbar.selectedEquippableResource.OnHold();
			Game.RunFrames(1);
		}
		Assert.Equal(scans + 1, unlocks[tech].scansCompleted);
	}

	[Fact]
	public void OmniseekerFindsTheBoulderAhead()
	{
		StreamableData boulders = GameObject.Find("Boulders").GetComponent<StreamableData>();
		Vector3 at = boulders.spawnDataCollections[0].spawnData[0].matrix.GetPosition();
		// the player at the level's edge, over 30 voxels before the boulder (out of the tool's discovery radius), facing it
		// (+z, as the player starts)
		Player.instance.fpcontroller.transform.position = new Vector3(at.x, at.y + 1, 0.5f);
		Player.instance.cam.transform.rotation = Quaternion.identity;
		Game.RunFrames(2);
		// the boulders' frequency unknown again (the start found it near the spawn, by the tool's discovery radius)
		GameState.instance.omniseekerDiscoveredFrequencies.Remove(300);
		Select(Res("Omniseeker"));
		// the frequency key held: the step key once (100s), the wheel up three times (300, the boulders' frequency)
		PlayerOmniseeker seeker = Player.instance.omniseeker;
		Wiring.Call(seeker, "StepValueDown");
		for (int i = 0; i < 3; i++) Wiring.Call(seeker, "FrequencyPanRight");
		Assert.True(Game.RunUntil(() => GameState.instance.omniseekerDiscoveredFrequencies.Contains(300), 120), "the seek meets the boulder");
	}

	// A frill with a light placed, its collection refreshed, then started: the collection carries the light to registration.
	[Fact]
	public void RefreshedFrillStartsWithItsLight()
	{
		var frill = new GameObject("Lamp Frill").AddComponent<StreamableFrill>();
		frill.transform.position = Spawn;
		frill.lightData = new[] { new StreamableLight.LightData { range = 4, intensity = 1, offset = Spawn } };
		frill.RefreshSpawnDataCollection();
		string log = MultiplayerTests.Logged(() => Game.RunFrames(2));
		Assert.DoesNotContain("Failed to register streamable data from frill 'Lamp Frill'", log);
		Assert.Equal(frill.lightData, frill.spawnDataCollections[0].lightData);
	}
}
