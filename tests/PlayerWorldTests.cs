using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using Xunit.Abstractions;

// The player in the world the start builds: where it stands, the view the camera controller turns (its field of view from
// the settings) and the tools that aim from that view.
public class PlayerWorldTests : IClassFixture<NewGameFixture>
{
	readonly ITestOutputHelper o;
	public PlayerWorldTests(NewGameFixture f, ITestOutputHelper o) { this.o = o; Assert.True(f.running, "new game running"); }

	static void Tick(int frames = 10) { Game.RunFrames(frames); }

	static ResourceInfo Res(string name) => PlayerTests.Res(name);

	/// <summary>The player's body at a place, the view turned by the camera controller (as mouse look turns it).</summary>
	static void Look(Vector3 at, float pitch, float yaw)
	{
		Player.instance.fpcontroller.transform.position = at;
		Player.instance.camController.SlamToEulerRotation(new Vector3(pitch, yaw, 0f));
		Tick(3); // the turn is made in a frame's late update; the aim is cast in a fixed step after it (not every frame has one)
	}

	/// <summary>The mouse moved right and up (the player's Look action and OnLook message) turns the view right and up, and it holds still once the mouse stops.</summary>
	[Fact]
	public void MouseMovedRightAndUpTurnsTheViewThatWay()
	{
		Transform view = Player.instance.cam.transform;
		Vector3 before = view.forward;
		InputSystem.MoveMouse(new Vector2(2f, 1f)); // held: a move a frame
		try
		{
			Tick(5);
			Assert.True(view.forward.y > before.y, "looks up: " + before + " -> " + view.forward);
			Assert.True(Vector3.Cross(before, view.forward).y > 0f, "turns right: " + before + " -> " + view.forward);
		}
		finally { InputSystem.MoveMouse(Vector2.zero); }
		Vector3 stopped = view.forward;
		Tick(3);
		Assert.Equal(stopped, view.forward);
	}

	[Fact]
	public void FieldOfViewSetInThePauseMenusSettingsIsOnTheCamera()
	{
		GameSettingUI row = Flow.Pause.settingsMenu.GetComponentsInChildren<GameSettingUI>(true).First(r => r.name == nameof(SettingsOptions.Fov));
		float before = SettingsMenu.GetFloatSettingValue(SettingsOptions.Fov);
		Flow.Pause.Open();
		Flow.ClickPause(PauseMenu.PauseMenuOptions.Settings);
		try
		{
			row.slider.Set(88f);
			Assert.Equal(88f, Player.instance.cam.fieldOfView);
		}
		finally { row.slider.Set(before); Tick(1); Flow.Pause.Close(); Flow.Pause.Close(); } // a frame on, the first backs out of the settings, the second closes the menu
	}

	/// <summary>Selected and tuned to iron (its frequency keys: one step down wraps to 999, one up to 100), the omniseeker finds the vein 37 m off where the camera looks.</summary>
	[Fact]
	public void OmniseekerFindsTheOreTheCameraLooksAt()
	{
		var p = Player.instance;
		Assert.DoesNotContain(100, GameState.instance.omniseekerDiscoveredFrequencies);
		Look(new Vector3(50.5f, 20f, 10.5f), 0f, 270f); // toward the iron vein (x 8-13, z 8-13)
		p.toolbar.Select(p.toolbar.GetInfoSetIndex(Res("Omniseeker")));
		Tick(2);
		Wiring.Call(p.omniseeker, "FrequencyPanLeft");
		Wiring.Call(p.omniseeker, "FrequencyPanRight");
		Assert.True(Game.RunUntil(() => GameState.instance.omniseekerDiscoveredFrequencies.Contains(100), 300), "iron found");
	}

	static int Solid(Vector3Int c)
	{
		int n = 0;
		for (int x = -2; x <= 2; x++) for (int y = -2; y <= 2; y++) for (int z = -2; z <= 2; z++)
			if (VoxelManager.instance.CheckVoxel(c + new Vector3Int(x, y, z))) n++;
		return n;
	}

	/// <summary>
	/// The M.O.L.E. selected, each mode chosen (what its mode picker sets) and use held: the voxels around where the player
	/// looks are dug (-1) or filled (+1), each dig heating the tool, with no error from the tool or its settings.
	/// </summary>
	[Fact]
	public void MoleHeldInEachModeWorksWhereThePlayerLooks()
	{
		var p = Player.instance;
		ResourceInfo mole = Res("M.O.L.E.");
		p.toolbar.Select(p.toolbar.GetInfoSetIndex(mole));
		var tm = p.equipment.GetEquipment<TerrainManipulator>(mole);
		Vector3 pit = new Vector3(20.5f, 20f, 22.5f); // standing on the ground
		var steps = new (TerrainManipulator.Mode mode, Vector3 at, float pitch, int sign)[] {
			(TerrainManipulator.Mode.Tunnel, pit, 75f, -1), (TerrainManipulator.Mode.Fill, pit, 75f, 1),
			(TerrainManipulator.Mode.SlopedTunnel, pit, 61f, -1), (TerrainManipulator.Mode.Flatten, pit, 75f, -1),
			(TerrainManipulator.Mode.Subtract, pit - 6 * Vector3.forward, 75f, -1), (TerrainManipulator.Mode.Add, pit + 12 * Vector3.forward, 30f, 1) };
		string log = MultiplayerTests.Logged(() =>
		{
			foreach (var (mode, at, pitch, sign) in steps)
			{
				Look(at, pitch, 90f);
				tm.SetCurrentMode(mode);
				Vector3Int aim = Vector3Int.FloorToInt(p.fpcontroller.camHit.point);
				int before = Solid(aim), heat = tm.pctHeatUsed;
				for (int i = 0; i < 300 && Solid(aim) == before; i++) { p.toolbar.selectedEquippableResource.OnHold(); Tick(1); }
				p.toolbar.selectedEquippableResource.OnRelease();
				o.WriteLine(mode + " at " + aim + ": " + before + " -> " + Solid(aim) + " solid");
				Assert.Equal(sign, System.Math.Sign(Solid(aim) - before));
				Assert.True(tm.pctHeatUsed > heat, mode + " heats the tool");
			}
		});
		Assert.DoesNotContain("at TerrainManipulator", log);
		Assert.DoesNotContain("Trying to get", log); // a game-mode setting read as another type (GameModeSettings)
	}
}
