/*
 * Two test classes share one game per class: the fixture boots through the start's builders, waits
 * for the main menu to record the title music's event instance, then starts a new game that every
 * test asserts is running. Tests drive the game as a player would, by sending network actions
 * through the relay or running console commands, and then run frames before checking state.
 * Private state is read by reflection, through the Wiring helper and through Events, which lists
 * the live audio event instances from a static registry. The Game collection keeps these classes
 * from running in parallel with others that share the same singletons.
 */
using System;
using System.IO;
using System.Linq;
using CommandTerminal;
using Host;
using Xunit;

// One new game booted through the start's own builders, shared by the tests of a class.
public sealed class QuestConsoleGame : IDisposable
{
	/// <summary>
	/// A random file name gives each fixture instance its own temporary data folder, so two classes
	/// booting games never share save files.
	/// </summary>
	public readonly string data = Path.Combine(Path.GetTempPath(), "game-tests-" + Path.GetRandomFileName());
	/// <summary>
	/// Holds the result of NewGame; each test class constructor asserts it, so a failed boot fails
	/// every test with the same clear message.
	/// </summary>
	public readonly bool running;
	// The main menu's music: its event instance once the menu is up.
	public readonly FMOD.Studio.EventInstance titleMusic;
	/// <summary>
	/// Stays false, and titleMusic keeps its default zero handle, when the main menu never came up;
	/// the music test checks both.
	/// </summary>
	public readonly bool titlePlaying;

	/// <summary>
	/// The order matters: Boot, then the main menu is awaited and its music captured, and only then
	/// is the new game started, which stops that music.
	/// </summary>
	public QuestConsoleGame()
	{
		TestStart.Boot(data);
		// The event instance is copied while the menu is up; the test later checks this saved
		// handle to prove the same instance was stopped and released once the game began.
		if (Game.WaitForMainMenu()) { titleMusic = FlowManager.instance.titleMusic.eventInstance; titlePlaying = FlowManager.instance.titleMusic.IsPlaying; }
		// NewGame runs even when the main menu wait failed, and the outcome is left for the tests
		// to report.
		running = Game.NewGame();
	}

	/// <summary>
	/// Runs once after all tests of the class that uses this fixture.
	/// </summary>
	public void Dispose()
	{
		// The game is shut down first, so nothing still holds files in the data folder when it is
		// deleted.
		Game.Shutdown();
		// Only an IOException is swallowed, so a folder that cannot be removed does not fail the
		// run; any other exception still propagates.
		try { Directory.Delete(data, true); } catch (IOException) { }
	}
}

// Quests, databank and main receiver; scanning; console commands; audio and music.
[Collection("Game")]
public class QuestConsoleTests : IClassFixture<QuestConsoleGame>
{
	/// <summary>
	/// Kept only for the main menu music test, which reads the values captured before the new game.
	/// </summary>
	readonly QuestConsoleGame game;

	/// <summary>
	/// xUnit builds this class anew for each test but passes the same fixture, so game state
	/// carries over from test to test.
	/// </summary>
	public QuestConsoleTests(QuestConsoleGame game) { this.game = game; Assert.True(game.running, "new game running"); }

	// The FMOD stand-in's live event instances: the event (its path, or its guid's first word), playback state, released, 3D position.
	static System.Collections.Generic.List<(string ev, FMOD.Studio.PLAYBACK_STATE state, bool released, UnityEngine.Vector3 pos)> Events()
	{
		// Reads a public instance field by name; if no such field exists, GetField returns null
		// and the call throws.
		static object F(object o, string n) => o.GetType().GetField(n).GetValue(o);
		var list = new System.Collections.Generic.List<(string, FMOD.Studio.PLAYBACK_STATE, bool, UnityEngine.Vector3)>();
		// The registry type is looked up by name in the assembly that defines EventInstance; its
		// static instances field is read with a null target.
		Type registry = typeof(FMOD.Studio.EventInstance).Assembly.GetType("FMOD.Studio.Registry");
		// Each dictionary value is one event instance object, with desc, attributes, state and
		// released fields.
		foreach (System.Collections.DictionaryEntry e in (System.Collections.IDictionary)registry.GetField("instances").GetValue(null))
		{
			object desc = F(e.Value, "desc");
			FMOD.VECTOR p = ((FMOD.ATTRIBUTES_3D)F(e.Value, "attributes")).position;
			// An event is named by its path when it has one, or else by its guid's Data1 as a
			// decimal string; for example, a reference built with Data1 = 4242 is listed as
			// "4242".
			list.Add(((string)F(desc, "path") ?? ((FMOD.GUID)F(desc, "guid")).Data1.ToString(), (FMOD.Studio.PLAYBACK_STATE)F(e.Value, "state"), (bool)F(e.Value, "released"), new UnityEngine.Vector3(p.x, p.y, p.z)));
		}
		// The list is a snapshot, so tests call Events again after each step instead of holding an
		// older result.
		return list;
	}

	/// <summary>
	/// Scans every public field of GameDefines that is enumerable, keeps the elements of type T and
	/// takes the first with the given name; First throws when no asset matches, so a misspelt name
	/// fails the test at once.
	/// </summary>
	internal static T Asset<T>(string name) where T : UniqueIdScriptableObject
		=> GameDefines.instance.GetType().GetFields().Select(f => f.GetValue(GameDefines.instance)).OfType<System.Collections.IEnumerable>()
			.SelectMany(l => l.OfType<T>()).First(a => a.name == name);

	/// <summary>
	/// Ten frames give the host time to process the action and apply its effects before the test
	/// asserts on them.
	/// </summary>
	static void Send(NetworkAction action) { NetworkMessageRelay.instance.SendNetworkAction(action); Game.RunFrames(10); }

	// What the console shows last.
	static string LastLine => Terminal.Buffer.Logs.Count > 0 ? Terminal.Buffer.Logs.Last().message : "";

	/// <summary>
	/// Returns whatever line the console shows last; if the command logs nothing, that is an older
	/// line, and the caller's text comparison catches it.
	/// </summary>
	internal static string Run(string line) { PlayerConsoleCheats.RunCommand(line); Game.RunFrames(10); return LastLine; }

	[Fact]
	public void QuestCompletesOnPickupAndRewards()
	{
		PlayerQuestSystem quests = PlayerQuestSystem.instance;
		// Quest id 1 is expected to be active in a fresh game, together with the arrival databank
		// entry and a journal notification.
		QuestData mine = quests.IdToQuestData(1);
		Assert.True(quests.IsQuestActive(mine));
		Assert.Contains(GameState.instance.discoveredDatabankEntries, e => e.name == "Databank Arrival");
		Assert.True(GameState.instance.newMenuNotificationCount[(int)CarouselMenu.CarouselMenuType.Journal] > 0, "the journal counts the new quest");
		ResourceInfo ingot = Asset<ResourceInfo>("Iron Ingot");
		// The ingot count is read before the pickup, so the +5 check holds no matter how many
		// ingots the start gives.
		int ingots = Player.instance.inventory.GetResourceCount(ingot);

		Player.instance.inventory.AddResources(Asset<ResourceInfo>("Scrap Ore"), 3);
		// Two hundred frames leave time for the quest to see the pickup, complete and hand out its
		// reward.
		Game.RunFrames(200);

		Assert.True(quests.IsQuestCompleted(mine));
		Assert.Equal(ingots + 5, Player.instance.inventory.GetResourceCount(ingot));
	}

	[Fact]
	public void QuestStatusActionRecordsWhatTheClientDid()
	{
		Send(new QuestStatusAction { questCompleted = QuestStatusAction.ClientAuthQuests.OpenMenu, extraData = (int)QuestStatusAction.QuestMenus.Map });
		Assert.True(PlayerQuestSystem.instance.HasOpenedMenu(QuestStatusAction.QuestMenus.Map));
		// Called directly on the host with a null sender; a menu value outside QuestMenus (99) is
		// refused with false.
		Assert.False(new QuestStatusAction { questCompleted = QuestStatusAction.ClientAuthQuests.OpenMenu, extraData = 99 }.ProcessOnHost(null));
	}

	[Fact]
	public void DatabankEntryUnlocksOnceAndOnlyForKnownIds()
	{
		DatabankEntryData drill = Asset<DatabankEntryData>("Databank Drill");
		Assert.DoesNotContain(drill, GameState.instance.discoveredDatabankEntries);
		Send(new UnlockDatabankEntryAction { info = new UnlockDatabankEntryInfo { databankEntryID = drill.uniqueId } });
		Assert.Contains(drill, GameState.instance.discoveredDatabankEntries);
		// A second unlock of an entry already discovered returns false, and so does an id that
		// matches no entry (9999).
		Assert.False(new UnlockDatabankEntryAction { info = new UnlockDatabankEntryInfo { databankEntryID = drill.uniqueId } }.ProcessOnHost(null));
		Assert.False(new UnlockDatabankEntryAction { info = new UnlockDatabankEntryInfo { databankEntryID = 9999 } }.ProcessOnHost(null));
	}

	[Fact]
	public void MainReceiverQueuesAndPlaysSignals()
	{
		NarrativeEntryData welcome = Asset<NarrativeEntryData>("Narrative Welcome");
		Send(new MainReceiverAction { info = new MainReceiverInfo { interaction = MainReceiverInfo.ReceiverInteraction.Queue, signalID = welcome.uniqueId } });
		// Queueing the same signal twice leaves a single entry, which the Single assertion below
		// checks.
		Send(new MainReceiverAction { info = new MainReceiverInfo { interaction = MainReceiverInfo.ReceiverInteraction.Queue, signalID = welcome.uniqueId } });
		Assert.Single(MainReceiver.queuedEntries);
		// Dequeue carries no signal id and empties the queue.
		Send(new MainReceiverAction { info = new MainReceiverInfo { interaction = MainReceiverInfo.ReceiverInteraction.Dequeue } });
		Assert.Empty(MainReceiver.queuedEntries);
	}

	[Fact]
	public void ScansCountTowardUnlocksAndFragmentsAreTakenAndDetected()
	{
		var unlocks = TechTreeState.instance.unlockStates;
		int tech = Asset<Unlock>("Unlock Inventory Expansion").uniqueId;
		// The count is read first, so the check is that one scan adds exactly one to it.
		int scans = unlocks[tech].scansCompleted;
		Send(new ScanAction { info = new ScanInfo { lookup = ScanProps.techLookup } });
		Assert.Equal(scans + 1, unlocks[tech].scansCompleted);
		Assert.True(unlocks[tech].isDiscovered);

		// a sonar scanner built near it detects the fragment; scanning takes it from the world
		PropStreaming.PropManager.instance.GetPropData(ScanProps.fragmentLookup, out PropStreaming.SpawnData spawn, out _);
		Build("Sonar Scanner", UnityEngine.Vector3Int.FloorToInt(spawn.matrix.GetPosition()) + new UnityEngine.Vector3Int(3, 0, 0));
		// A hundred and twenty frames give the scanner time to mark the fragment as detected.
		Game.RunFrames(120);
		Assert.True(PropStreaming.PropManager.instance.GetPropData(ScanProps.fragmentLookup, out _, out var found) && found.isDetected, "sonar detected the fragment");
		Send(new ScanAction { info = new ScanInfo { lookup = ScanProps.fragmentLookup } });
		Assert.True(unlocks[Asset<Unlock>("Unlock Advanced Power").uniqueId].isDiscovered);
		// Passes when the prop's data can no longer be found or when it is found but no longer
		// alive.
		Assert.False(PropStreaming.PropManager.instance.GetPropData(ScanProps.fragmentLookup, out _, out var fragment) && fragment.isAlive, "fragment gone");
		// A lookup whose type id (999) matches no prop cannot be scanned.
		Assert.False(new ScanInfo { lookup = new PropStreaming.InstanceLookup { typeID = 999 } }.ScanFragment(out _, ""));
	}

	// What PlayerBuilder sends for one machine placed by the default builder (the machine taken from the inventory).
	static void Build(string machine, UnityEngine.Vector3Int at)
	{
		ResourceInfo def = Asset<ResourceInfo>(machine);
		// The build action charges one of the machine from the inventory, so one is added first;
		// the build itself is not asserted here, and callers check it.
		Player.instance.inventory.AddResources(def, 1);
		Send(new SimpleBuildAction { info = new SimpleBuildInfo { machineType = def.uniqueId, minGridPos = at, variationIndex = -1 }, resourceCostID = def.uniqueId, resourceCostAmount = 1 });
	}

	[Fact]
	public void BeaconsAndQuestSignalsKeepWaypoints()
	{
		// Reflection returns the dictionary object itself, so later changes show up in the same
		// reference without reading it again.
		var beacons = Host.Wiring.Get<System.Collections.IDictionary>(WaypointManager.instance, "beaconWaypoints");
		int count = beacons.Count;
		Build("Beacon", new UnityEngine.Vector3Int(34, 20, 34));
		Assert.Equal(count + 1, beacons.Count);
		GridManager.instance.TryGetMachine(new UnityEngine.Vector3Int(34, 20, 34), out GenericMachineInstanceRef beacon);
		// Erasing the beacon by its instance id must remove its waypoint, bringing the count back.
		Send(new EraseMachineAction { info = new EraseMachineInfo { machineIDs = new[] { beacon.instanceId } } });
		Assert.Equal(count, beacons.Count);

		QuestData quest = PlayerQuestSystem.instance.IdToQuestData(2);
		var quests = Host.Wiring.Get<System.Collections.IDictionary>(WaypointManager.instance, "questWaypoints");
		WaypointManager.instance.OnAddQuestBeacon(new UnityEngine.Vector3(1, 20, 1), quest);
		// A second beacon for the same quest replaces the first rather than adding one, so a
		// single waypoint remains.
		WaypointManager.instance.OnAddQuestBeacon(new UnityEngine.Vector3(2, 20, 2), quest);
		Assert.Single(quests);
		WaypointManager.instance.OnRemoveQuestBeacon(quest);
		Assert.Empty(quests);
	}

	[Fact]
	public void OmniseekerDiscoversAVeinsFrequencyNearby()
	{
		Assert.DoesNotContain(100, GameState.instance.omniseekerDiscoveredFrequencies);
		Player.instance.fpcontroller.transform.position = new UnityEngine.Vector3(10.5f, 21f, 10.5f);
		// Three hundred frames standing at that spot are allowed for the frequency to be
		// discovered.
		Game.RunFrames(300);
		Assert.Contains(100, GameState.instance.omniseekerDiscoveredFrequencies);
	}

	[Fact]
	public void MainMenuMusicPlaysUntilTheGameStarts()
	{
		// A non-zero handle shows the music was captured at the main menu, so the isValid check
		// below is about that same instance.
		Assert.NotEqual(IntPtr.Zero, game.titleMusic.handle);
		Assert.True(game.titlePlaying, "title music started at the main menu");
		Assert.False(game.titleMusic.isValid(), "title music stopped and released once the game is confirmed");
		Assert.False(FlowManager.instance.titleMusic.eventInstance.isValid());
	}

	[Fact]
	public void DJPlaysBiomeMusicAndQuestMusic()
	{
		DJManager dj = DJManager.instance;
		// Skipping the song restarts playlist selection, which, with no zone playlist, falls to
		// the first biome playlist.
		Run("song_skip");
		Assert.True(dj.biomePlaylists[0].IsPlaying, "no zone playlist: the biome playlist plays");
		Assert.Contains(Events(), e => e.ev == "1002" && e.state == FMOD.Studio.PLAYBACK_STATE.PLAYING);

		// Only the guid's Data1 is set, so Events lists this event as "4242".
		var quest = new FMODUnity.EventReference { Guid = new FMOD.GUID { Data1 = 4242 } };
		dj.PlayAudio(quest);
		Assert.False(dj.biomePlaylists[0].IsPlaying, "the biome music stops for the quest's");
		Assert.Contains(Events(), e => e.ev == "4242" && e.state == FMOD.Studio.PLAYBACK_STATE.PLAYING);
		Game.RunFrames(5);
		// Five frames are enough for the one-shot cue to end and the biome playlist to resume.
		Assert.True(dj.biomePlaylists[0].IsPlaying, "a one-shot quest cue ends and the biome music comes back");
		dj.StopAudio(quest);
		// After StopAudio, any remaining instance of the quest event must already be released.
		Assert.DoesNotContain(Events(), e => e.ev == "4242" && !e.released);
	}

	[Fact]
	public void OneShotsVoiceOverAndConsoleEvents()
	{
		AudioManager.instance.PlayOneShotpAtPos("buildClick", new UnityEngine.Vector3(1, 2, 3));
		// A one-shot is released at once but keeps playing, so both flags are expected together.
		Assert.Contains(Events(), e => e.ev == "2001" && e.state == FMOD.Studio.PLAYBACK_STATE.PLAYING && e.released);
		Assert.Null(AudioManager.instance.GetAudioClip("nothing"));

		// The quotes keep the event path, which contains spaces, as a single argument.
		PlayerConsoleCheats.RunCommand("ae \"event:/SFX/Machine SFX/Power Loss\"");
		Assert.Contains(Events(), e => e.ev == "event:/SFX/Machine SFX/Power Loss" && e.state == FMOD.Studio.PLAYBACK_STATE.PLAYING && e.released);

		Assert.StartsWith("Playing voice over for narrative entry: Narrative Welcome", Run("vo \"Narrative Welcome\""));
	}

	[Fact]
	public void MapOpensOnThePlayer()
	{
		MapMenuUI map = UIManager.instance.mapMenu;
		// Opening the map counts as opening the map menu for the quest system, which is asserted
		// below.
		map.Open(); // what the map key calls (UIManager: InputHandler.OpenMap)
		Player.instance.fpcontroller.transform.position = new UnityEngine.Vector3(20f, 21f, 25f);
		Game.RunFrames(5);
		Assert.True(map.isOpen && Player.instance.mapCam.cam.gameObject.activeInHierarchy, "map open, its camera on");
		Assert.True(PlayerQuestSystem.instance.HasOpenedMenu(QuestStatusAction.QuestMenus.Map));
		// the map is drawn around the player, within the echosketch range
		Assert.True(UnityEngine.Vector3.Distance(new UnityEngine.Vector3(20f, 21f, 25f), UnityEngine.Shader.GetGlobalVector("_MAP_PlayerPosition")) < 0.01f);
		// The map range shader value equals the integer value of the echosketch range upgrade.
		Assert.Equal(GameState.instance.upgradeStates[(int)UpgradeType.EchosketchRange].intVal, UnityEngine.Shader.GetGlobalFloat("_MAP_Range"));
		map.Close(true);
		Assert.False(map.isOpen);
	}

	[Fact]
	public void MapTurnsByADragAndZoomsByTheWheel()
	{
		MapCameraController mapCam = Player.instance.mapCam;
		MachineAimTests.Key(150); // the map key
		Assert.True(UIManager.instance.mapMenu.isOpen, "the map key opens the map");
		// a press on the map view (the event system's call), then a drag right and up by a quarter of the screen's height
		var view = UIManager.instance.GetComponentInChildren<MapViewInputListener>(true);
		// The press starts at (960, 540) and the pointer ends at (1230, 810), a move of 270 right
		// and 270 up, which is a quarter of a 1080-pixel height.
		UnityEngine.Input.MovePointer(new UnityEngine.Vector3(960f, 540f));
		view.OnPointerDown(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
		UnityEngine.Input.MovePointer(new UnityEngine.Vector3(1230f, 810f));
		UnityEngine.InputSystem.InputSystem.MoveMouse(new UnityEngine.Vector2(270f, 270f)); // the same drag: the player is on keyboard and mouse
		Game.RunFrames(2);
		// The mouse delta is reset so the drag does not continue into later frames.
		UnityEngine.InputSystem.InputSystem.MoveMouse(UnityEngine.Vector2.zero);
		// Both pivots are private and read by reflection; yaw is taken from y and pitch from x.
		UnityEngine.Vector3 yaw = Host.Wiring.Get<UnityEngine.Transform>(mapCam, "yawPivot").localEulerAngles, pitch = Host.Wiring.Get<UnityEngine.Transform>(mapCam, "pitchPivot").localEulerAngles;
		Assert.True(yaw.y > 1f && yaw.y < 90f, "turned right: " + yaw);
		Assert.True(pitch.x > 1f && pitch.x < 89f, "tilted up from straight down: " + pitch);
		// the held stack's icon follows the pointer on the screen-sized cursor canvas
		Assert.Equal(new UnityEngine.Vector2(1230f, 810f), Host.Wiring.Get<UnityEngine.RectTransform>(UIManager.instance.cursorUI, "cursor").anchoredPosition);
		// let go: the pointer moves on and the map stays
		view.OnPointerUp(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
		// After the pointer is released, moving it must leave the yaw as it was.
		UnityEngine.Input.MovePointer(new UnityEngine.Vector3(100f, 100f));
		Game.RunFrames(2);
		Assert.Equal(yaw, Host.Wiring.Get<UnityEngine.Transform>(mapCam, "yawPivot").localEulerAngles);
		// the wheel turned up draws the camera in, towards the player
		float far = -mapCam.cam.transform.localPosition.z;
		UnityEngine.Input.Scroll(UnityEngine.Vector2.up);
		Game.RunFrames(2);
		Assert.True(-mapCam.cam.transform.localPosition.z < far, "zoomed in: " + mapCam.cam.transform.localPosition);
		MachineAimTests.Key(150);
		Assert.False(UIManager.instance.mapMenu.isOpen, "the map key closes it");
	}

	[Fact]
	public void RunningMachineSoundsAndErasedOneReleasesIt()
	{
		UnityEngine.Vector3Int at = new UnityEngine.Vector3Int(4, 20, 30);
		// Standing about six units from the smelter keeps it in range, so its sound is played.
		Player.instance.fpcontroller.transform.position = new UnityEngine.Vector3(10f, 21f, 30f); // in sight and hearing of it
		Build("Smelter", at);
		GridManager.instance.TryGetMachine(at, out GenericMachineInstanceRef smelter);
		foreach (string res in new[] { "Iron Ore", "Biobrick" })
		{
			ResourceInfo info = Asset<ResourceInfo>(res);
			Player.instance.inventory.AddResources(info, 1);
			// One ore and one biobrick are moved from the player into the smelter, one at a time.
			Inventory.TransferResourcesWithPlayer(smelter.CastToInterface(), true, -1, -1, SlotTransferMode.Single, ResourceStack.CreateSimpleStack(info.uniqueId, 1));
		}
		UnityEngine.Vector3 center = smelter.GetGridInfo().Center;
		// Unity's Vector3 equality is approximate, so the sound's position has to match the
		// machine's grid centre only within a small tolerance.
		Assert.True(Game.RunUntil(() => Events().Any(e => e.ev == "4001" && e.state == FMOD.Studio.PLAYBACK_STATE.PLAYING && e.pos == center), 300), "its sound plays at the smelter while it smelts");
		// The instance stops but is not released while the machine still exists, so it can play
		// again.
		Assert.True(Game.RunUntil(() => Events().Any(e => e.ev == "4001" && e.state == FMOD.Studio.PLAYBACK_STATE.STOPPED && !e.released), 900), "and stops when the ore is done");
		Assert.Equal(1, smelter.GetInventory(0).GetResourceCount(Asset<ResourceInfo>("Iron Ingot")));
		Send(new EraseMachineAction { info = new EraseMachineInfo { machineIDs = new[] { smelter.instanceId } } });
		// Erasing the machine must remove its sound instance from the registry entirely.
		Assert.DoesNotContain(Events(), e => e.ev == "4001");
	}

	[Fact]
	public void AudioZoneThatIgnoresItsOwnTagOnceEnteredStillRecordsTheExit()
	{
		UnityEngine.Transform body = Player.instance.fpcontroller.transform;
		UnityEngine.Vector3 start = body.position, away = new UnityEngine.Vector3(40f, 0f, 0f);
		var go = new UnityEngine.GameObject("Audio zone");
		// The zone is placed 40 units along x from the camera and scaled to 6, and the body is
		// later moved by the same offset, so the camera ends up inside it.
		go.transform.position = Player.instance.cam.transform.position + away;
		go.transform.localScale = new UnityEngine.Vector3(6f, 6f, 6f);
		var zone = go.AddComponent<AudioTriggerZone>();
		Wiring.Field(zone, "zoneTag", "AudioZoneOnce");
		zone.ignoreCondition = AudioTriggerZone.ZoneIgnoreCondition.PlayerZoneTag; // plays on the first entry only
		Wiring.Field(zone, "ignoreConditionZoneTag", "AudioZoneOnce");
		zone.audioTriggers = new[] { new AudioTriggerZone.AudioTrigger { fmodType = AudioTriggerZone.FmodEventParameter.Parameter } };
		Game.RunFrames(3);
		body.position = start + away;
		Game.RunFrames(3);
		Assert.True(PlayerQuestSystem.instance.HasEnteredTriggerZone("AudioZoneOnce"), "entered");
		// Moving back out must still record the exit, even though entering again is ignored
		// because of the zone's own tag.
		body.position = start;
		Game.RunFrames(3);
		Assert.True(PlayerQuestSystem.instance.HasExitedTriggerZone("AudioZoneOnce"), "exited");
		// The zone is destroyed so that it does not trigger in later tests of the class.
		UnityEngine.Object.Destroy(go);
	}

	[Fact]
	public void VoiceLinePlaysForTheSparksSpeaker()
	{
		DialogueEntryPopupUI popup = UIManager.instance.dialoguePopup;
		NarrativeEntryData welcome = Asset<NarrativeEntryData>("Narrative Welcome"); // Sparks; its key is in the audio table
		Assert.False(PlayerQuestSystem.instance.HasDialoguePlayed(welcome));
		popup.OnTriggerNarrativeEntry(welcome, false);
		// The voice line may take many frames to start, so the test waits until the popup's
		// private instance becomes valid.
		Assert.True(Game.RunUntil(() => Host.Wiring.Get<FMOD.Studio.EventInstance>(popup, "voInstance").isValid(), 600), "voice line started");
		FMOD.Studio.EventInstance line = Host.Wiring.Get<FMOD.Studio.EventInstance>(popup, "voInstance");
		Assert.Contains(Events(), e => e.ev == "1102" && e.state == FMOD.Studio.PLAYBACK_STATE.PLAYING);
		// once the line has played out, the popup stops and releases it and counts the entry played
		Assert.True(Game.RunUntil(() => PlayerQuestSystem.instance.HasDialoguePlayed(welcome), 900), "entry played");
		Assert.False(line.isValid(), "line stopped and released");
	}
}

// Console commands, on a game of their own (they fill and clear the inventory the quests watch).
[Collection("Game")]
public class ConsoleCommandTests : IClassFixture<QuestConsoleGame>
{
	public ConsoleCommandTests(QuestConsoleGame game) { Assert.True(game.running, "new game running"); }

	/// <summary>
	/// The helpers forward to QuestConsoleTests so both classes find assets and run commands the
	/// same way.
	/// </summary>
	static T Asset<T>(string name) where T : UniqueIdScriptableObject => QuestConsoleTests.Asset<T>(name);

	static string Run(string line) => QuestConsoleTests.Run(line);

	[Fact]
	public void ConsoleAddsResourcesAndReportsMistakes()
	{
		ResourceInfo ingot = Asset<ResourceInfo>("Iron Ingot");
		int before = Player.instance.inventory.GetResourceCount(ingot);
		Assert.Equal("Added item: " + ingot.displayName + " x7", Run("add \"Iron Ingot\" 7"));
		Assert.Equal(before + 7, Player.instance.inventory.GetResourceCount(ingot));
		// Unknown items, unknown commands, too few arguments and bad upgrade names each produce
		// their own console line.
		Assert.StartsWith("Couldn't find item: nothing", Run("add nothing"));
		Assert.Equal("Command NOSUCH could not be found", Run("nosuch"));
		Assert.StartsWith("UPGRADE requires at least 2 arguments", Run("upgrade x"));
		Assert.Equal("Invalid upgrade type: x", Run("upgrade x 1"));
	}

	[Fact]
	public void ConsoleSetsKeyItemsCoresAndUpgrades()
	{
		KeyItemData core = Asset<KeyItemData>("Key Paladin Core");
		Run("ki \"Key Paladin Core\" true");
		Assert.True(GameState.instance.CheckForKeyItem(core));
		// Without the true argument, the same command clears the key item.
		Run("ki \"Key Paladin Core\"");
		Assert.False(GameState.instance.CheckForKeyItem(core));
		Run("givecores 5");
		// Every entry in the private research core list must be set to 5.
		Assert.All(Host.Wiring.Get<System.Collections.Generic.List<int>>(TechTreeState.instance, "debugResearchCores"), n => Assert.Equal(5, n));
		UpgradeType upgrade = Enum.GetValues<UpgradeType>()[0];
		Run("upgrade " + upgrade + " 150");
		var state = GameState.instance.upgradeStates[(int)upgrade];
		// An int upgrade takes the value as given (150), while a float upgrade reads it as a
		// percent, so 150 becomes 1.5.
		Assert.True(state.isIntUpgrade ? state.intVal == 150 : state.floatVal == 1.5f);
		Run("qa");
		// The header line must carry the current count of active quests.
		Assert.Contains(Terminal.Buffer.Logs, l => (string)l.message == "Active Quests (" + PlayerQuestSystem.instance.activeQuestIds.Count + "):");
	}
}
