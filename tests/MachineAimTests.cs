using Host;
using Multiplayer.Actions.NetworkActions;
using UnityEngine;
using Xunit;

// Machines in the world as the player meets them: their visuals, aimed at and opened or set off, placed, turned and erased
// through the player's builder.
public class MachineAimTests : IClassFixture<NewGameFixture>
{
	public MachineAimTests(NewGameFixture game) { Assert.True(game.running, "new game running"); }

	static ResourceInfo Res(string name) => PlayerTests.Res(name);
	static GenericMachineInstanceRef At(Vector3Int pos) { GridManager.instance.TryGetMachine(pos, out GenericMachineInstanceRef m); return m; }

	/// <summary>The player stands at eye and looks at target.</summary>
	internal static void Aim(Vector3 eye, Vector3 target)
	{
		var p = Player.instance;
		p.fpcontroller.transform.position = eye;
		Game.RunFrames(2);
		p.cam.transform.rotation = Quaternion.LookRotation(target - p.cam.transform.position);
		Game.RunFrames(3);
	}

	/// <summary>The key of the action (src/InputHandler.cs: use 69, rotate right 38, erase 43, variant 109) held for that many frames (a press: one) and let go.</summary>
	internal static void Key(int action, int frames = 1)
	{
		var keys = Rewired.ReInput.players.GetPlayer(0);
		keys.Press(action);
		Game.RunFrames(frames);
		keys.Release(action);
		Game.RunFrames(5);
	}

	/// <summary>The use key.</summary>
	static void Press() => Key(69);

	[Fact]
	public void MachinesInViewAreUpdatedThroughTheirVisuals()
	{
		string log = MultiplayerTests.Logged(() =>
		{
			FactoryTests.Build("Solar Panel", new Vector3Int(30, 20, 40));
			Aim(new Vector3(31, 21.5f, 36), new Vector3(31, 20.5f, 41));
			Game.RunFrames(30);
		});
		Assert.Single(UnityEngine.Object.FindObjectsOfType<SolarPanelVisuals>());
		Assert.DoesNotContain("Can't update", log);
	}

	[Fact]
	public void AnAimedChargeGoesOff()
	{
		var p = Player.instance;
		p.inventory.AddResources(Res("Mining Charge"), 1);
		// stuck on the ground through the builder: drawn where it was aimed, facing up out of the ground
		TransitTests.Pick("Mining Charge");
		Aim(new Vector3(20.5f, 21.5f, 8), new Vector3(20.5f, 20f, 12.5f));
		Press();
		TransitTests.Pick(null);
		GenericMachineInstanceRef charge = At(new Vector3Int(20, 20, 12));
		Assert.Equal(MachineTypeEnum.Explosive, charge.typeIndex);
		Assert.True(charge.GetStreamedMachineInstance(out IStreamedMachineInstance streamed));
		StreamedHologramData drawn = ((DefaultStreamedMachineInstance<ExplosiveInstance, ExplosiveDefinition>)streamed).GetStreamedDataRef().hologramData;
		// aimed at the top of the charge as drawn, the aim meets it
		Aim(new Vector3(20.5f, 21.5f, 8), drawn.currentHologramPosition + drawn.currentHologramRotation * Vector3.forward * 0.75f);
		Assert.Equal("Detonate", p.interaction.GetTargetInteractable().interactButtonPromptOverride);
		p.interaction.GetTargetInteractable().Interact();
		Game.RunFrames(5);
		Assert.False(At(new Vector3Int(20, 20, 12)).IsValid(), "the charge went off");
	}

	[Fact]
	public void AnInserterIsPlacedThroughTheBuilder()
	{
		Player.instance.inventory.AddResources(Res("Inserter"), 1);
		TransitTests.Pick("Inserter");
		Aim(new Vector3(24.5f, 22, 10), new Vector3(24.5f, 20, 14.5f));
		Press();
		TransitTests.Pick(null);
		Assert.Equal(Res("Inserter").uniqueId, At(new Vector3Int(24, 20, 14)).GetCommonInfo().resId);
	}

	[Fact]
	public void AnAimedMachineIsTurnedAndErasedThroughTheBuilder()
	{
		var p = Player.instance;
		var smelter = FactoryTests.Build("Smelter", new Vector3Int(12, 20, 20));
		int before = p.inventory.GetResourceCount(Res("Smelter"));
		Aim(new Vector3(13, 21.5f, 16), new Vector3(13, 21, 21));
		Assert.Equal(smelter, p.builder.TargetInteractionMachineRef);
		// the rotate right key on the machine aimed at
		Key(38);
		Assert.Equal(90, smelter.GetGridInfo().yawRot);
		// the erase key enters erase mode; the use key's release erases the machine aimed at, and the erase key leaves the mode
		Key(43);
		Assert.True(p.builder.InEraseMode, "erase mode");
		Press();
		Key(43);
		Assert.False(p.builder.InEraseMode, "erase mode left");
		Assert.False(At(new Vector3Int(12, 20, 20)).IsValid(), "erased");
		Assert.Equal(before + 1, p.inventory.GetResourceCount(Res("Smelter")));
	}

	[Fact]
	public void AnAimedMachineIsReplacedAndAnAimedBeltSwappedToAHubThroughTheBuilder()
	{
		var p = Player.instance;
		var filter = FactoryTests.Build("Filter Inserter", new Vector3Int(36, 20, 20));
		Aim(new Vector3(36.5f, 21.5f, 16), new Vector3(36.5f, 20.5f, 20.5f));
		Assert.Equal(filter, p.builder.TargetInteractionMachineRef);
		// the Replace Tool taken out follows the aim; the use key's first press starts its box, the second swaps for its first option
		TransitTests.Pick("Replace Tool");
		Press();
		Press();
		TransitTests.Pick(null);
		Assert.Equal(Res("Inserter").uniqueId, At(new Vector3Int(36, 20, 20)).GetCommonInfo().resId);

		// the variant key on the belt aimed at (a belt's variant is sent as it is, the host toggles it)
		NetworkMessageRelay.instance.SendNetworkAction(BuildingTests.BeltAction(new Vector3Int(40, 20, 20), 1, 0));
		Game.RunFrames(5);
		Aim(new Vector3(40.5f, 21.5f, 16), new Vector3(40.5f, 20.2f, 20.5f));
		var belt = p.builder.TargetInteractionMachineRef;
		Assert.Equal(MachineTypeEnum.Conveyor, belt.typeIndex);
		Key(109);
		Assert.True(belt.Get<ConveyorInstance>().isHub, "a hub");
	}

	[Fact]
	public void CoresAreBuiltFromTheBuilder()
	{
		ResourceInfo core = Res("Research Core 480nm (Blue)");
		Player.instance.inventory.AddResources(core, 4);
		int before = Player.instance.inventory.GetResourceCount(core);
		string log = MultiplayerTests.Logged(() =>
		{
			// the first press sets the grid's corner, the drag stretches its preview, the second press builds it
			TransitTests.Pick(core.name);
			Aim(new Vector3(30.5f, 22, 20), new Vector3(30.5f, 20, 24.5f));
			Press();
			Aim(new Vector3(30.5f, 22, 20), new Vector3(31.5f, 20, 25.5f));
			Press();
			TransitTests.Pick(null);
		});
		Assert.DoesNotContain("[Exception]", log);
		for (int x = 30; x <= 31; x++) for (int z = 24; z <= 25; z++) Assert.Equal(MachineTypeEnum.ResearchCore, At(new Vector3Int(x, 20, z)).typeIndex);
		Assert.Equal(before - 4, Player.instance.inventory.GetResourceCount(core));
	}

	// A second grid right after the first: the builder keeps its preview, so it builds and charges that one too.
	[Fact]
	public void TwoGridsOfCoresAreBuiltOneAfterTheOther()
	{
		ResourceInfo core = Res("Research Core 480nm (Blue)");
		Player.instance.inventory.AddResources(core, 8);
		int before = Player.instance.inventory.GetResourceCount(core);
		TransitTests.Pick(core.name);
		for (int x = 33; x <= 36; x += 3)
		{
			Aim(new Vector3(x + 0.5f, 22, 20), new Vector3(x + 0.5f, 20, 24.5f));
			Press();
			Aim(new Vector3(x + 0.5f, 22, 20), new Vector3(x + 1.5f, 20, 25.5f));
			Press();
		}
		TransitTests.Pick(null);
		for (int x = 36; x <= 37; x++) for (int z = 24; z <= 25; z++) Assert.Equal(MachineTypeEnum.ResearchCore, At(new Vector3Int(x, 20, z)).typeIndex);
		Assert.Equal(before - 8, Player.instance.inventory.GetResourceCount(core));
	}

	[Fact]
	public void AHighVoltageCablesEndIsAimedAt()
	{
		for (int x = 4; x <= 8; x++) { FactoryTests.Build("Metal Floor", new Vector3Int(x, 20, 30)); FactoryTests.Build("Metal Floor", new Vector3Int(x, 20, 16)); }
		var near = FactoryTests.Build("Voltage Stepper", new Vector3Int(7, 21, 30));
		var far = FactoryTests.Build("Voltage Stepper", new Vector3Int(7, 21, 16), 180);
		var cable = TransitTests.Cable(near, far);
		Aim(new Vector3(7, 21.5f, 12), new Vector3(7, 21.5f, 16));
		Assert.Equal(cable, Player.instance.builder.TargetInteractionMachineRef);
	}

	// The wire drawn while a new cable builds is in the cable pool's build materials (the host leaves its art empty: named here).
	[Fact]
	public void ABuildingHighVoltageCableIsDrawnInTheBuildMaterials()
	{
		var pool = HighVoltageCablePool.instance;
		foreach (var f in typeof(HighVoltageCablePool).GetFields()) if (f.FieldType == typeof(Material)) { var m = new Material((Shader)null); m.name = f.Name; f.SetValue(pool, m); }
		for (int x = 44; x <= 48; x++) { FactoryTests.Build("Metal Floor", new Vector3Int(x, 20, 30)); FactoryTests.Build("Metal Floor", new Vector3Int(x, 20, 16)); }
		var cable = TransitTests.Cable(FactoryTests.Build("Voltage Stepper", new Vector3Int(47, 21, 30)), FactoryTests.Build("Voltage Stepper", new Vector3Int(47, 21, 16), 180));
		Assert.True(cable.GetStreamedMachineInstance(out IStreamedMachineInstance streamed));
		var holo = (HighVoltageCableHologramData)((DefaultStreamedMachineInstance<HighVoltageCableInstance, HighVoltageCableDefinition>)streamed).GetStreamedDataRef().hologramData;
		Assert.Equal(StreamedHologramData.BuildState.BuildAnim, holo.animState);
		Assert.Equal("buildPlugMaterial", holo.currentCableInstance.startPlug.sharedMaterials[1].name);
		Assert.Equal("buildCableMaterial", holo.currentCableInstance.deformedMeshRenderer.sharedMaterials[1].name);
	}
}
