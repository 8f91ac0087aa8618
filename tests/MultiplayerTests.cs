using System;
using System.IO;
using System.Linq;
using Host;
using Mirror;
using UnityEngine;
using Xunit;

// Jobs 27 and 28: the game hosted in-process (Mirror host mode), the save sent to a joiner in parts, joining a remote
// host failing as the game handles it; multiplayer mini-games run from the console.
public class MultiplayerFixture : IDisposable
{
	public readonly string data = Path.Combine(Path.GetTempPath(), "game-mp-" + Path.GetRandomFileName());
	public readonly bool running;
	public bool backAtMenuAfterJoin;
	public readonly string joinLog;
	GenericMachineInstanceRef home, loot;

	public MultiplayerFixture()
	{
		TestStart.Boot(data);
		// first the main menu's Join Multiplayer: the remote host (the Steam transport) never answers
		if (Game.WaitForMainMenu())
			joinLog = MultiplayerTests.Logged(() =>
			{
				UnityEngine.Object.FindObjectOfType<MainMenuUI>().JoinMultiplayerAsClient();
				Game.RunFrames(5);
				backAtMenuAfterJoin = Game.WaitForMainMenu(3000) && !NetworkClient.active && !NetworkServer.active && !NetworkConnector.IsClient;
			});
		running = Game.NewGame();
	}

	/// <summary>A team nexus (Team_1) and a loot nexus, built once by what PlayerBuilder sends, the team set as the nexus key does.</summary>
	public (GenericMachineInstanceRef home, GenericMachineInstanceRef loot) Nexuses()
	{
		if (home.IsValid()) return (home, loot);
		home = MultiplayerTests.BuildNexus(new Vector3Int(12, 20, 12));
		loot = MultiplayerTests.BuildNexus(new Vector3Int(20, 20, 12));
		home.Get<NexusInstance>().NetworkAction_SetTeam(EMultiplayerTeam.Team_1);
		Game.RunFrames(3);
		return (home, loot);
	}

	public void Dispose()
	{
		Game.Shutdown();
		try { Directory.Delete(data, true); } catch (IOException) { }
	}
}

[Collection("Game")]
public class MultiplayerTests : IClassFixture<MultiplayerFixture>
{
	readonly MultiplayerFixture game;
	public MultiplayerTests(MultiplayerFixture f) { game = f; Assert.True(f.running, "new game running"); }

	static MultiplayerGameState Mp => MultiplayerGameState.instance;
	static NetworkedPlayer Me => Player.instance.networkedPlayer;

	static void Send(NetworkAction a, int frames = 3) { NetworkMessageRelay.instance.SendNetworkAction(a); Game.RunFrames(frames); }

	/// <summary>What PlayerBuilder sends for one nexus placed by the default builder.</summary>
	internal static GenericMachineInstanceRef BuildNexus(Vector3Int at)
	{
		ResourceInfo def = GameDefines.instance.resources.First(r => r.name == "Nexus");
		Player.instance.inventory.AddResources(def, 1);
		Send(new SimpleBuildAction { info = new SimpleBuildInfo { machineType = def.uniqueId, minGridPos = at, variationIndex = -1 }, resourceCostID = def.uniqueId, resourceCostAmount = 1 });
		Assert.True(GridManager.instance.TryGetMachine(at, out GenericMachineInstanceRef m), "nexus built at " + at);
		return m;
	}

	internal static string Logged(Action a)
	{
		TextWriter before = UnityEngine.Debug.output;
		var log = new StringWriter();
		UnityEngine.Debug.output = log;
		try { a(); } finally { UnityEngine.Debug.output = before; }
		return log.ToString();
	}

	[Fact]
	public void TheGameIsHostedWithTheLocalPlayerListedAndItsActionsSynced()
	{
		Assert.True(NetworkServer.active && NetworkClient.isHostClient, "host mode");
		Assert.True(NetworkConnector.IsHost);
		Assert.True(GameState.instance.allPlayers.TryGetValue("host", out NetworkedPlayer host));
		Assert.Same(Me, host);
		Assert.True(host.isLocalPlayer && host.FinishedLoading);
		Assert.True(GameState.instance.TryGetPlayerByNetId(host.netId.ToString(), out _));
		// a player's action goes through the relay, the host runs it and answers the pending action
		var (home, _) = game.Nexuses();
		Assert.Equal(EMultiplayerTeam.Team_1, home.Get<NexusInstance>().team);
		var pending = Wiring.Get<System.Collections.Generic.Dictionary<string, NetworkAction>>(host, "pendingActions");
		Assert.True(pending.Count == 0, string.Join(", ", pending.Values.Select(a => a.actionType + " " + a.GetInfo())));
	}

	[Fact]
	public void TheHostSendsItsSaveInPartsAndTheJoinerRebuildsIt()
	{
		// what a joining client's NetworkedPlayer asks the host for once it is spawned
		string log = Logged(() => { Me.RequestInitialSaveData(); Game.RunFrames(3); });
		int parts = int.Parse(System.Text.RegularExpressions.Regex.Match(log, @"Sending InitialSaveState in (\d+) parts").Groups[1].Value);
		Assert.True(parts > 1, log);
		Assert.Contains($"Received Initial Save data {parts - 1}/{parts}", log);
		SaveState rebuilt = Wiring.Get<SaveState>(FlowManager.instance, "_saveToLoad");
		Assert.NotNull(rebuilt);
		Assert.Equal(SaveState.instance.buildings.Count, rebuilt.buildings.Count);
		Assert.Equal(SaveState.instance.machineIndexNum, rebuilt.machineIndexNum);
		Wiring.Field(FlowManager.instance, "_saveToLoad", null);
	}

	[Fact]
	public void SaveParts_AreJoinedInIndexOrderOnlyOnceAllArrived()
	{
		FlowManager flow = FlowManager.instance;
		string save = SaveState.instance.SaveAsString();
		int third = save.Length / 3;
		string[] parts = { save.Substring(0, third), save.Substring(third, third), save.Substring(2 * third) };
		Assert.False(flow.LoadInitialSaveDataFromServer(parts[0], 3, 3), "index past the total");
		Assert.False(flow.LoadInitialSaveDataFromServer(parts[0], 0, 0), "no parts");
		Assert.False(flow.LoadInitialSaveDataFromServer(parts[2], 2, 3));
		Assert.False(flow.LoadInitialSaveDataFromServer(parts[0], 0, 3));
		Assert.True(flow.LoadInitialSaveDataFromServer(parts[1], 1, 3));
		// the rebuilt save holds what was sent (re-serializing it would differ: its play time restarts from zero)
		SaveState rebuilt = Wiring.Get<SaveState>(flow, "_saveToLoad");
		Assert.Equal(SaveState.instance.buildings.Count, rebuilt.buildings.Count);
		Assert.Equal(SaveState.instance.machineIndexNum, rebuilt.machineIndexNum);
		Wiring.Field(flow, "_saveToLoad", null);
	}

	[Fact]
	public void JoiningARemoteHostThatNeverAnswersReturnsToTheMainMenu()
	{
		Assert.True(game.backAtMenuAfterJoin, game.joinLog);
		Assert.Contains("Failed to join game! Returning to main menu", game.joinLog);
	}

	[Fact]
	public void MiniGame_CreatedCountedDownRunAndEnded_TeamsAndScoresKept()
	{
		var (home, loot) = game.Nexuses();
		LaserGunInfo gunInfo = GameDefines.instance.LaserGunInfo;
		LaserGun gun = Player.instance.equipment.GetEquipment<LaserGun>(gunInfo);
		Assert.NotNull(gun);
		// ready: the laser gun dragged to the toolbar and selected
		Player.instance.toolbar.SetToolbarKey(0, gunInfo);
		Player.instance.toolbar.Select(0);

		PlayerConsoleCheats.RunCommand("mp_start Loot Rush");
		Assert.True(Game.RunUntil(() => Mp.CurrentState == MultiplayerGameState.EGameState.Countdown, 60), "counting down: " + Mp.CurrentState);
		Assert.True(Mp.IsLocalPlayerInGame);
		MultiplayerGameState.PlayerState me = Assert.Single(Mp.RuntimeState.Players);
		Assert.Equal((Me.netId, EMultiplayerTeam.Team_1, home.Get<NexusInstance>().commonInfo.instanceId), (me.PlayerNetId, me.Team, me.NexusInstanceId));
		Assert.True(Game.RunUntil(() => Mp.IsGameRunning, 600), "running: " + Mp.CurrentState);

		// a team nexus keeps its team while a game runs
		Send(new SetNexusTeamAction { info = new SetNexusTeamInfo { machineID = home.Get<NexusInstance>().commonInfo.instanceId, nexusActionType = ENexusActionType.SetTeam, team = EMultiplayerTeam.Team_2 } });
		Assert.Equal(EMultiplayerTeam.Team_1, home.Get<NexusInstance>().team);

		// the trigger: a shot fired at the ground it aims at scores
		Player.instance.cam.transform.rotation = Quaternion.LookRotation(Vector3.down);
		Game.RunFrames(2);
		gun.OnPress();
		Assert.Equal(LaserGun.EState.OnCooldown, gun.State);
		Game.RunFrames(3);
		Assert.Equal(1, Mp.RuntimeState.Players[0].Points);

		// walked into the loot nexus: standing in it for its loot time loots it
		Player.instance.fpcontroller.transform.position = loot.Get<NexusInstance>().gridInfo.BottomCenter + Vector3.up * 0.5f;
		Assert.True(Game.RunUntil(() => Mp.RuntimeState.Players[0].Points == 6, 400), "looted: " + Mp.RuntimeState.Players[0].Points);
		Assert.False(loot.Get<NexusInstance>()._hasPoints);
		Assert.Equal(6, Mp.GetTeamScores()[EMultiplayerTeam.Team_1]);

		PlayerConsoleCheats.RunCommand("mp_end");
		Assert.True(Game.RunUntil(() => Mp.CurrentState == MultiplayerGameState.EGameState.Ended, 60), "ended: " + Mp.CurrentState);
		Assert.Equal(MultiplayerGameState.EGameResult.GameOver, Mp.LastGameResult.Result);
		Assert.Equal(6, Mp.RuntimeState.Players[0].Points);
		Assert.Null(Mp.ActiveGameData);
		Assert.Equal("Loot Rush", Mp.LastGameData.DisplayName);

		// after the game: looting is refused, teams can change again
		Send(new MultiplayerGameLootNexusAction { info = new MultiplayerGameLootNexusInfo { playerID = Me.netId, nexusID = loot.Get<NexusInstance>().commonInfo.instanceId } });
		Assert.Equal(6, Mp.RuntimeState.Players[0].Points);
	}

	[Fact]
	public void Shots_OutsideAGame_LockTheGunOfThePlayerHit_UnknownPlayersAreRefused()
	{
		LaserGun gun = Player.instance.equipment.GetEquipment<LaserGun>(GameDefines.instance.LaserGunInfo);
		Assert.False(Mp.IsGameRunning);
		gun.ResetState();
		string log = Logged(() => Send(new ShootAction { info = new ShootInfo { hitType = ShootInfo.EHitType.Player, hitData = "999" } }));
		Assert.Contains("Player with given id doesn't exist: 999", log);
		Assert.Equal(LaserGun.EState.ReadyToFire, gun.State);
		Send(new ShootAction { info = new ShootInfo { hitType = ShootInfo.EHitType.Player, hitData = Me.netId.ToString() } });
		Assert.Equal(LaserGun.EState.Locked, gun.State);
		// locked for lockDuration, then invincible (a second hit does not lock it again), then ready
		Assert.True(Game.RunUntil(() => gun.State == LaserGun.EState.Invincible, 120));
		Send(new ShootAction { info = new ShootInfo { hitType = ShootInfo.EHitType.Player, hitData = Me.netId.ToString() } });
		Assert.Equal(LaserGun.EState.Invincible, gun.State);
		Assert.True(Game.RunUntil(() => gun.State == LaserGun.EState.ReadyToFire, 300));
	}

	[Fact]
	public void MiniGame_RefusedWithoutAKnownGame()
	{
		string log = Logged(() => { PlayerConsoleCheats.RunCommand("mp_start No Such Game"); Game.RunFrames(2); });
		Assert.Contains("Couldn't find game: No Such Game", log);
		Assert.False(Mp.IsInGame);
		log = Logged(() => Send(new MultiplayerGameAction { info = new MultiplayerGameInfo { multiplayerActionType = EMultiplayerActionType.StartNewGame, data = "99" } }));
		Assert.Contains("Invalid game id: 99", log);
		Assert.False(Mp.IsInGame);
	}
}
