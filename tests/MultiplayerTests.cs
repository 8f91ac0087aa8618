using System;
using System.IO;
using System.Linq;
using Host;
using Mirror;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class MultiplayerFixture : IDisposable
{
	public readonly string data = Path.Combine(Path.GetTempPath(), "game-mp-" + Path.GetRandomFileName());
	public readonly bool running;

	public MultiplayerFixture()
	{
		Game.Boot(data);
		running = Game.NewGame(1500);
		if (!running && LoadingUI.instance != null) // TEMP until the start ends the cinematic
		{
			var f = typeof(LoadingUI).GetField("currentCinematicState", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			f.SetValue(LoadingUI.instance, Enum.Parse(f.FieldType, "ExitingFadeIn"));
			running = Game.RunUntil(() => Game.InGame, 1500);
		}
	}

	public void Dispose()
	{
		Game.Shutdown();
		try { Directory.Delete(data, true); } catch (IOException) { }
	}
}

public class MultiplayerTests : IClassFixture<MultiplayerFixture>
{
	readonly MultiplayerFixture game;
	readonly ITestOutputHelper output;
	public MultiplayerTests(MultiplayerFixture f, ITestOutputHelper o) { game = f; output = o; }

	static ResourceInfo Res(string name) => GameDefines.instance.resources.First(r => r.name == name);
	static MultiplayerGameState Mp => MultiplayerGameState.instance;

	static void Send(NetworkAction a, int frames = 3) { NetworkMessageRelay.instance.SendNetworkAction(a); Game.RunFrames(frames); }

	/// <summary>What PlayerBuilder sends for one nexus placed by the default builder; returns the machine.</summary>
	static GenericMachineInstanceRef BuildNexus(Vector3Int at)
	{
		ResourceInfo def = Res("Nexus");
		Player.instance.inventory.AddResources(def, 1);
		Send(new SimpleBuildAction { info = new SimpleBuildInfo { machineType = def.uniqueId, minGridPos = at, variationIndex = -1 }, resourceCostID = def.uniqueId, resourceCostAmount = 1 });
		Assert.True(GridManager.instance.TryGetMachine(at, out GenericMachineInstanceRef m), "nexus built");
		return m;
	}

	[Fact]
	public void MiniGame()
	{
		Assert.True(game.running);
		GenericMachineInstanceRef home = BuildNexus(new Vector3Int(12, 20, 12));
		GenericMachineInstanceRef loot = BuildNexus(new Vector3Int(20, 20, 12));
		output.WriteLine("built " + home.typeIndex + " " + loot.typeIndex);
		home.Get<NexusInstance>().NetworkAction_SetTeam(EMultiplayerTeam.Team_1);
		Game.RunFrames(3);
		output.WriteLine("teams " + home.Get<NexusInstance>().team + " " + loot.Get<NexusInstance>().team);
		Player.instance.toolbar.SetToolbarKey(0, GameDefines.instance.LaserGunInfo);
		Player.instance.toolbar.Select(0);
		output.WriteLine("selected " + Player.instance.toolbar.selectedInfo + " gun " + Player.instance.equipment.GetEquipment<LaserGun>(GameDefines.instance.LaserGunInfo));
		PlayerConsoleCheats.RunCommand("mp_start Loot Rush");
		for (int i = 0; i < 10; i++) { Game.RunFrames(60); output.WriteLine(Mp.CurrentState + " " + Mp.IsLocalPlayerInGame + " " + string.Join(",", Mp.RuntimeState.Players?.Select(p => p.PlayerNetId + ":" + p.Team + ":" + p.Points) ?? new string[0])); }
		Player.instance.fpcontroller.TeleportToSpawnInfo(new PlayerSpawnInfo { pos = loot.Get<NexusInstance>().gridInfo.BottomCenter + Vector3.up * 0.5f, rot = Quaternion.identity });
		for (int i = 0; i < 6; i++) { Game.RunFrames(60); output.WriteLine(Mp.CurrentState + " " + string.Join(",", Mp.RuntimeState.Players?.Select(p => p.PlayerNetId + ":" + p.Team + ":" + p.Points) ?? new string[0])); }
		PlayerConsoleCheats.RunCommand("mp_end");
		Game.RunFrames(10);
		output.WriteLine(Mp.CurrentState + " " + Mp.LastGameResult.Result + " " + Mp.LastGameResult.WinningTeam);
	}

	[Fact]
	public void Explore()
	{
		output.WriteLine(Game.State());
		Assert.True(game.running);
		output.WriteLine("server " + NetworkServer.active + " client " + NetworkClient.active + " players " + string.Join(",", GameState.instance.allPlayers.Keys));
		output.WriteLine("local " + Player.instance.networkedPlayer);
	}
}
