// The start as a library: boots the game the way Unity would (first scene, player loop) for the program and the tests.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
	/// <summary>
	/// Boots the game headless: data folder, assets folder, scene builders, the first scene, then frames. What a player
	/// would click on the main menu and the loading screen is done by calling the game's own methods behind those
	/// controls (<see cref="NewGame"/>, <see cref="LoadSlot"/>).
	/// </summary>
	public static class Game
	{
		/// <summary>Frames run since boot.</summary>
		public static int Frame => PlayerLoopRunner.framesRun;

		/// <summary>
		/// Points the game at its data folder and the assets, registers the scene builders and queues the first scene
		/// (built on the first frame). Call once per process, or again after <see cref="Shutdown"/> (tests).
		/// </summary>
		public static void Boot(string dataFolder = "./userdata", string assetsFolder = null)
		{
			// The game keeps state in statics, as it may in Unity where a process runs one game: a second boot in
			// the same process (tests) reuses the running engine, back at the main menu, with the new data folder.
			if (s_Booted)
			{
				Reuse(dataFolder);
				return;
			}
			s_Booted = true;
			PlayerLoopRunner.Reset();
			// HOST_FIRSTCHANCE=1: print where every null reference is thrown (the logged trace can hide inlined frames)
			if (Environment.GetEnvironmentVariable("HOST_FIRSTCHANCE") == "1")
				AppDomain.CurrentDomain.FirstChanceException += (o, e) => { if (e.Exception is NullReferenceException) Console.WriteLine("[first chance] " + e.Exception.TargetSite + "\n" + Environment.StackTrace); };
			string data = Path.GetFullPath(dataFolder ?? "./userdata");
			Directory.CreateDirectory(data);
			Application.persistentDataPath = data;
			AssetLoader.rootFolder = assetsFolder ?? GameAssets.FindAssetsFolder();
			AssetLoader.Clear();
			// the quest, databank and narrative id lookups are built once from the data: a reboot (tests) reads its own data
			foreach (string cache in new[] { "questDataDict", "databankEntryDict", "narrativeEntryDict" })
				typeof(SaveState).GetField(cache, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			Debug.Log("[Host] data folder " + data + ", assets " + AssetLoader.rootFolder);

			// a new process would start with the game's static caches empty (a reboot in the tests reuses this one)
			typeof(SaveState).GetField("resDictionary", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			MachineManager.instance = null;
			GameAssets.MakeReferencedPrefabs();
			Scenes.RegisterAll();

			Assembly game = typeof(FlowManager).Assembly;
			foreach (RuntimeInitializeLoadType t in new[] { RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded, RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad })
				PlayerLoopRunner.RunInitializeOnLoadMethods(game, t);
			SceneManager.LoadScene(Scenes.STARTUP_SCENE_NAME);
			PlayerLoopRunner.Post(() => PlayerLoopRunner.RunInitializeOnLoadMethods(game, RuntimeInitializeLoadType.AfterSceneLoad));
		}

		/// <summary>Runs n frames (fewer if the game quits).</summary>
		public static void RunFrames(int n) { PlayerLoopRunner.RunFrames(n); }

		/// <summary>Runs frames until the condition holds (or maxFrames ran, or the game quit); returns whether it holds.</summary>
		public static bool RunUntil(Func<bool> condition, int maxFrames) { return PlayerLoopRunner.RunUntil(condition, maxFrames); }

		public static bool quitRequested => Application.quitRequested;

		/// <summary>The main menu is up: its scene loaded, no transition running, its script started.</summary>
		public static bool AtMainMenu
		{
			get
			{
				MainMenuUI menu = UnityEngine.Object.FindObjectOfType<MainMenuUI>();
				return menu != null && !FlowManager.isTransitioning && FlowManager.instance != null
					&& FlowManager.instance.currentScreen == FlowManager.ScreenType.MainMenu && SceneManager.GetSceneByName(FlowManager.MAIN_MENU_SCENE_NAME).isLoaded
					&& Wiring.Get<bool>(menu, "m_Started");
			}
		}

		/// <summary>In the game: the game screen loaded, the loading screen dismissed, the host running.</summary>
		public static bool InGame =>
			FlowManager.instance != null && !FlowManager.isTransitioning && FlowManager.instance.currentScreen == FlowManager.ScreenType.Game
			&& LoadingUI.instance == null && MachineManager.instance != null && Mirror.NetworkServer.active;

		public static bool WaitForMainMenu(int maxFrames = 600)
		{
			bool up = RunUntil(() => AtMainMenu, maxFrames);
			if (up) Debug.Log("[Host] main menu up at frame " + Frame + ", " + SaveState.GetAllSaves(null).Count + " save(s) listed");
			return up;
		}

		/// <summary>
		/// The main menu's New Game with the default preset and map: opens the new-game screen and presses its start
		/// button (the game's own listeners run); then waits for the loading screen and confirms it as a key press would.
		/// Returns whether the game is running within maxFrames.
		/// </summary>
		public static bool NewGame(int maxFrames = 3000)
		{
			if (!WaitForMainMenu(maxFrames)) { Debug.LogError("[Host] the main menu did not come up"); return false; }
			MainMenuUI menu = UnityEngine.Object.FindObjectOfType<MainMenuUI>();
			Debug.Log("[Host] New Game");
			Wiring.Call(menu, "NewGame");
			NewGameUI newGame = Wiring.Get<NewGameUI>(menu, "newGameMenu");
			UnityEngine.UI.Button start = Wiring.Get<UnityEngine.UI.Button>(newGame, "m_startGameButton");
			start.onClick.Invoke();
			return ConfirmLoading(maxFrames);
		}

		/// <summary>Load Game on that slot's newest save (what clicking it in the main menu's save list does).</summary>
		public static bool LoadSlot(int slot, int maxFrames = 3000)
		{
			if (!WaitForMainMenu(maxFrames)) { Debug.LogError("[Host] the main menu did not come up"); return false; }
			MainMenuUI menu = UnityEngine.Object.FindObjectOfType<MainMenuUI>();
			SaveState.GetAllSaves(null);
			SaveState.SaveMetadata newest = SaveState.GetSavesInSlot(slot).OrderByDescending(m => m.time).FirstOrDefault();
			if (newest == null)
			{
				Debug.LogError("[Host] no save in slot " + slot + " under " + Application.persistentDataPath);
				return false;
			}
			Debug.Log("[Host] Load Game: slot " + slot + ", " + newest.absolutePath);
			Wiring.Call(menu, "LoadSave", newest, null);
			return ConfirmLoading(maxFrames);
		}

		/// <summary>
		/// Waits for the loading screen to show that loading finished, then confirms it as any key would (LoadingUI.Update:
		/// confirmedLoad and the music's cue), and runs until the game is in.
		/// </summary>
		static bool ConfirmLoading(int maxFrames)
		{
			bool finished = RunUntil(() => LoadingUI.instance != null && Wiring.Get<bool>(LoadingUI.instance, "_loaded"), maxFrames);
			if (!finished)
			{
				Debug.LogError("[Host] the loading screen did not finish loading");
				return false;
			}
			Debug.Log("[Host] game screen loaded at frame " + Frame + "; confirming the loading screen");
			LoadingUI.instance.confirmedLoad = true;
			DJManager.instance.OnFinishInit();
			bool inGame = RunUntil(() => InGame, maxFrames);
			if (inGame) TerrainChunks();
			if (inGame) Debug.Log("[Host] loading screen dismissed, in game at frame " + Frame + ", sim tick " + MachineManager.instance.curTick);
			else Debug.LogError("[Host] the game did not start running: " + State());
			return inGame;
		}

		/// <summary>
		/// The terrain's chunks as Voxeland builds them around the player from its cache: each gets the game's voxel state
		/// through the game's own hook (VoxelManager.CopyOverStateDataToVoxeland), and the terrain's colliders follow it.
		/// </summary>
		static void TerrainChunks()
		{
			VoxelManager vm = VoxelManager.instance;
			vm.GetChunksForRegion(Wiring.Get<Vector3Int>(vm, "_voxBoundsMin"), Wiring.Get<Vector3Int>(vm, "_voxBoundsMax"), out System.Collections.Generic.List<int> ids);
			foreach (int id in ids) vm.CopyOverStateDataToVoxeland(id);
		}

		/// <summary>Where the flow stands (for the log when it stalls).</summary>
		public static string State()
		{
			LoadingUI l = LoadingUI.instance;
			return "transitioning " + FlowManager.isTransitioning + ", screen " + (FlowManager.instance != null ? FlowManager.instance.currentScreen.ToString() : "-")
				+ ", loading screen " + (l != null ? "up (cinematic " + l.isCinematicPlaying + " " + Wiring.Get<object>(l, "currentCinematicState") + ")" : "gone")
				+ ", machines " + (MachineManager.instance != null) + ", server " + Mirror.NetworkServer.active + ", time scale " + Time.timeScale;
		}

		static bool s_Booted;

		/// <summary>A boot after the first in this process: the data folder changes and the game returns to the main menu (unless it quit at launch).</summary>
		static void Reuse(string dataFolder)
		{
			string data = Path.GetFullPath(dataFolder ?? "./userdata");
			Directory.CreateDirectory(data);
			Application.persistentDataPath = data;
			// the launch check's quit stays (the Steam platform in place quit for want of a client): this boot ends there too
			if (Application.quitRequested && Platform.mgr is SteamPlatform) return;
			// the quit request of the earlier run's end is withdrawn; the game's quit handlers (FlowManager.OnStartQuit) stay registered
			typeof(Application).GetProperty("quitRequested").GetSetMethod(true).Invoke(null, new object[] { false });
			FlowManager.isQuitting = false;
			Debug.Log("[Host] data folder " + data);
			if (!AtMainMenu)
			{
				RunUntil(() => !FlowManager.isTransitioning, 3000);
				if (FlowManager.instance.currentScreen != FlowManager.ScreenType.MainMenu) FlowManager.QuitToMainMenu();
			}
			WaitForMainMenu(3000);
			// what a start on this data folder loads from its PlayerPrefs: the saved key bindings, then the settings (FlowManager.Start)
			Rewired.ReInput.Initialize(AssetLoader.Load<TextAsset>("RewiredInputManager").text);
			SettingsMenu.LoadAndInitSettings();
		}

		/// <summary>
		/// Leaves the game for the next <see cref="Boot"/> of this process (tests): back to the main menu, the engine kept
		/// running, as the game's statics outlive a teardown.
		/// </summary>
		public static void Shutdown()
		{
			if (FlowManager.instance != null && !Application.quitRequested)
			{
				RunUntil(() => !FlowManager.isTransitioning, 3000);
				if (FlowManager.instance.currentScreen != FlowManager.ScreenType.MainMenu) FlowManager.QuitToMainMenu();
				WaitForMainMenu(3000);
			}
		}

		/// <summary>What quitting does: OnApplicationQuit, PlayerPrefs saved, every object destroyed (the program's end).</summary>
		public static void Exit() { PlayerLoopRunner.Shutdown(); }
	}
}
