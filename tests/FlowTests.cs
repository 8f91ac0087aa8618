using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Host;
using UnityEngine;
using UnityEngine.EventSystems;
using Multiplayer.Actions.NetworkActions;
using Xunit;

// The game's flow from the start: main menu, new game, save, load, pause, quit, settings, game-mode settings.
// Each test brings the game (booted once for the class) to where it needs it, the way a player would.
public class FlowFixture : IDisposable
{
	public readonly string data = Path.Combine(Path.GetTempPath(), "game-flow-" + Path.GetRandomFileName());
	public readonly bool menuAtLaunch, continueGreyAtLaunch, loadGreyAtLaunch;
	public readonly int slotsAtLaunch;

	public FlowFixture()
	{
		TestStart.Boot(data);
		menuAtLaunch = Game.WaitForMainMenu();
		if (!menuAtLaunch) return;
		MainMenuItem[] items = Wiring.Get<MainMenuItem[]>(Flow.Menu, "menuSelections");
		continueGreyAtLaunch = items[(int)MainMenuUI.MainMenuOptions.Continue].grayOut;
		loadGreyAtLaunch = items[(int)MainMenuUI.MainMenuOptions.LoadGame].grayOut;
		slotsAtLaunch = Wiring.Get<List<SlotUI>>(Flow.Menu, "slotEntries").Count;
	}

	public void Dispose()
	{
		Game.Shutdown();
		try { Directory.Delete(data, true); } catch (IOException) { }
	}
}

/// <summary>What the player's clicks call, and the waits between them.</summary>
static class Flow
{
	public static MainMenuUI Menu => UnityEngine.Object.FindObjectOfType<MainMenuUI>();
	public static PauseMenu Pause => UIManager.instance.pauseMenu;

	/// <summary>The pointer comes over the item, then clicks it.</summary>
	public static void Click(MouseInteraction item)
	{
		item.OnPointerEnter(new PointerEventData(null));
		item.OnPointerClick(new PointerEventData(null) { button = PointerEventData.InputButton.Left });
	}
	public static void ClickMenu(MainMenuUI.MainMenuOptions o) => Click(Wiring.Get<MainMenuItem[]>(Menu, "menuSelections")[(int)o]);
	public static void ClickPause(PauseMenu.PauseMenuOptions o) => Click(Wiring.Get<MainMenuItem[]>(Pause, "menuSelections")[(int)o]);

	/// <summary>The loading screen's wait and its confirm (the host's own steps after a menu choice).</summary>
	public static bool ConfirmLoading() => (bool)typeof(Game).GetMethod("ConfirmLoading", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { 3000 });

	public static void InGame()
	{
		if (Game.InGame) return;
		Assert.True(Game.NewGame(), "new game running: " + Game.State());
	}

	public static void AtMenu()
	{
		if (Game.AtMainMenu) return;
		FlowManager.QuitToMainMenu();
		Assert.True(Game.WaitForMainMenu(), "back at the main menu");
	}

	public static void Confirm(ConfirmPopupUI popup) => Wiring.Get<UnityEngine.UI.Button>(popup, "confirmButton").onClick.Invoke();

	public static void WaitSaved() => Assert.True(Game.RunUntil(() => !SaveState.isSaving, 300), "save finished");

	public static string[] Saves(string data) => Directory.GetFiles(data, "*.dat", SearchOption.AllDirectories).Select(Path.GetFileName).OrderBy(n => n).ToArray();
}

[Collection("Game")]
public class FlowTests : IClassFixture<FlowFixture>
{
	readonly FlowFixture f;
	public FlowTests(FlowFixture f) { this.f = f; }

	[Fact]
	public void LaunchShowsTheMainMenuWithNothingToContinue()
	{
		Assert.True(f.menuAtLaunch, "\"Main Menu\" up");
		Assert.True(f.continueGreyAtLaunch, "Continue greyed out with no save");
		Assert.True(f.loadGreyAtLaunch, "Load Game greyed out with no save");
		Assert.Equal(0, f.slotsAtLaunch);
	}

	// The settings' frame-rate limiter, listed more than once at their start, opens on one click of its button.
	[Fact]
	public void TheFrameRateLimiterDropdownOpensOnItsButton()
	{
		DropdownUI d = UnityEngine.Object.FindObjectOfType<SettingsMenu>(true).GetComponentsInChildren<GameSettingUI>(true).First(r => r.name == nameof(SettingsOptions.FramerateLimiter)).dropdown;
		Wiring.Get<UnityEngine.UI.Button>(d, "openButton").onClick.Invoke();
		bool opened = d.ShowingOptions;
		if (opened) d.ToggleList(false); // a click beside the list closes it
		Assert.True(opened, "opened");
	}

	[Fact]
	public void CustomNewGameAppliesThePresetMapAndSettings()
	{
		Flow.AtMenu();
		Flow.ClickMenu(MainMenuUI.MainMenuOptions.NewGame);
		NewGameUI ng = Wiring.Get<NewGameUI>(Flow.Menu, "newGameMenu");
		Assert.True(ng.IsOpen);
		// Custom: the last preset button; preset "Relaxed" and the first map from the dropdowns; fuel use at 200 %
		Wiring.Get<List<NewGameUIPresetButton>>(ng, "_uiPresetButtons").Last().SelectPreset();
		Wiring.Get<DropdownUI>(ng, "m_presetDropdown").Set(1);
		if (Flow.Menu.ConfirmSubMenu.isOpen) Flow.Confirm(Flow.Menu.ConfirmSubMenu); // "change preset?"
		Wiring.Get<DropdownUI>(ng, "m_mapDropdown").Set(0);
		GameSettingsUIItem fuel = ng.GetComponentsInChildren<GameSettingsUIItem>(true).First(i => i.SettingsItem.Setting == EGameModeSettingType.General_FuelConsumptionMultiplier);
		fuel.TryToggleOverrideByPlayer();
		Wiring.Get<SliderUI>(fuel, "m_settingsSlider").Set(200f);
		Wiring.Get<UnityEngine.UI.Button>(ng, "m_startGameButton").onClick.Invoke();
		// a modified preset asks first (no achievements): confirm
		ConfirmPopupUI popup = Flow.Menu.ConfirmSubMenu;
		Assert.True(popup.isOpen, "the confirm popup");
		Flow.Confirm(popup);
		Assert.True(Flow.ConfirmLoading(), "in game: " + Game.State());

		GameInstanceSettings gm = GameState.instance.gameModeSettings;
		Assert.Equal(200, gm.GetIntValue(EGameModeSettingType.General_FuelConsumptionMultiplier));
		Assert.Equal(50, gm.GetIntValue(EGameModeSettingType.General_CraftingCostMultiplier)); // Relaxed
		DrillDefinition drill = GameDefines.instance.resources.OfType<DrillDefinition>().First();
		Assert.Equal(drill.fuelConsumptionRate * 2f, drill.runtimeSettings.fuelConsumptionRate, 3);
		Assert.Equal(1, SaveState.instance.metadata.preset);
		Assert.True(SaveState.instance.metadata.presetModified);
		Assert.Contains(SaveState.instance.gameModeSettings, s => s.settingType == (int)EGameModeSettingType.General_FuelConsumptionMultiplier && s.settingValue == 200f);
		// starting inventory and unlocks given, the simulation ticking
		Assert.True(Player.instance.inventory.GetResourceCount(FlowManager.instance.curLevel.startingResources.startingResources.First().info) > 0);
		Assert.All(FlowManager.instance.curLevel.startingUnlockedUnlocks, u => Assert.True(TechTreeState.instance.IsUnlockActive(u.uniqueId)));
		int tick = MachineManager.instance.curTick;
		Game.RunFrames(30);
		Assert.True(MachineManager.instance.curTick > tick, "the simulation ticks");

		// kept in the save: saved, back to the menu (defaults again), then the save picked from the Load Game list
		SaveState.QuickSave();
		Flow.WaitSaved();
		int slot = SaveState.currentSlot;
		string file = "save_" + SaveState.instance.metadata.time + ".dat";
		Flow.AtMenu();
		Flow.ClickMenu(MainMenuUI.MainMenuOptions.LoadGame);
		Flow.Click(Wiring.Get<List<SlotUI>>(Flow.Menu, "slotEntries").First(e => e.slot == slot));
		Flow.Click(Wiring.Get<List<SaveDescriptionUI>>(Flow.Menu, "saveEntries").First(e => Wiring.Get<SaveState.SaveMetadata>(e, "mySave").fileName == file));
		Assert.True(Flow.ConfirmLoading(), "loaded: " + Game.State());
		Assert.Equal(200, GameState.instance.gameModeSettings.GetIntValue(EGameModeSettingType.General_FuelConsumptionMultiplier));
		Assert.Equal(drill.fuelConsumptionRate * 2f, drill.runtimeSettings.fuelConsumptionRate, 3);
		Assert.True(SaveState.instance.metadata.presetModified);
	}

	[Fact]
	public void PauseMenuSaveAndAutosaveWriteDatFiles()
	{
		Flow.InGame();
		string world = SaveState.instance.metadata.worldName;
		Flow.Pause.Open();
		Flow.ClickPause(PauseMenu.PauseMenuOptions.SaveGame);
		Flow.WaitSaved();
		Assert.Contains(Flow.Saves(Path.Combine(f.data, SaveState.instance.metadata.worldName)), n => n.StartsWith("save_"));
		Flow.Pause.Close();

		// autosave every 3 s of play with the fast-autosave cheat: the first two free names in turn
		bool autosaveSetting = SettingsMenu.autoSaveEnabled;
		SettingsMenu.autoSaveEnabled = true;
		Player.instance.cheats.fastAutoSave = true;
		try
		{
			string dir = Path.Combine(f.data, SaveState.instance.metadata.worldName);
			Assert.True(Game.RunUntil(() => File.Exists(Path.Combine(dir, "autosave2.dat")) && !SaveState.isSaving, 900), "two autosaves");
			Assert.True(File.Exists(Path.Combine(dir, "autosave1.dat")));
		}
		finally { Player.instance.cheats.fastAutoSave = false; SettingsMenu.autoSaveEnabled = autosaveSetting; }
	}

	[Fact]
	public void ContinueBringsBackTheSavedGame()
	{
		Flow.InGame();
		Vector3 pos = new Vector3(41f, 22f, 37f);
		Player.instance.fpcontroller.transform.position = pos;
		ResourceInfo res = GameDefines.instance.resources.First(r => r != null && !(r is BuilderInfo));
		int before = Player.instance.inventory.GetResourceCount(res);
		Player.instance.inventory.AddResources(res, 7);
		int slot = SaveState.currentSlot;
		SaveState.QuickSave();
		Flow.WaitSaved();
		Player.instance.inventory.TryRemoveResources(res, before + 7);

		// quit to the main menu, with nothing thrown on the way: the save is listed and Continue is on
		string log = MultiplayerTests.Logged(() =>
		{
			Flow.Pause.Open();
			Flow.ClickPause(PauseMenu.PauseMenuOptions.MainMenu);
			Assert.True(Game.WaitForMainMenu(), "main menu");
		});
		Assert.DoesNotContain("[Exception]", log);
		Assert.False(Wiring.Get<MainMenuItem[]>(Flow.Menu, "menuSelections")[0].grayOut, "Continue on");
		Assert.Contains(Wiring.Get<List<SlotUI>>(Flow.Menu, "slotEntries"), s => s.slot == slot);

		Flow.ClickMenu(MainMenuUI.MainMenuOptions.Continue);
		Assert.True(Flow.ConfirmLoading(), "loaded: " + Game.State());
		Assert.Equal(slot, SaveState.currentSlot);
		Assert.Equal(slot, SaveState.instance.metadata.slot);
		Assert.True(Vector3.Distance(pos, Player.instance.fpcontroller.transform.position) < 1f, "position back: " + Player.instance.fpcontroller.transform.position);
		Assert.Equal(before + 7, Player.instance.inventory.GetResourceCount(res));
		Assert.All(FlowManager.instance.curLevel.startingUnlockedUnlocks, u => Assert.True(TechTreeState.instance.IsUnlockActive(u.uniqueId)));
	}

	// A scan marked in the save of a loaded game (the load retired the save's old scanned list) is kept.
	[Fact]
	public void ScanMarkedAfterALoadIsKept()
	{
		Flow.InGame();
		SaveState.QuickSave();
		Flow.WaitSaved();
		Flow.AtMenu();
		Flow.ClickMenu(MainMenuUI.MainMenuOptions.Continue);
		Assert.True(Flow.ConfirmLoading(), "loaded: " + Game.State());
		SaveState.instance.MarkItemScanned(ScanProps.techLookup, false);
		Assert.Contains(ScanProps.techLookup, SaveState.instance.voxeland.scannedItems);
	}

	[Fact]
	public void DeletedSaveLeavesTheList()
	{
		Flow.InGame();
		SaveState.QuickSave();
		Flow.WaitSaved();
		int slot = SaveState.currentSlot;
		Flow.AtMenu();
		MainMenuUI menu = Flow.Menu;
		int count = SaveState.GetSavesInSlot(slot).Count;
		Flow.ClickMenu(MainMenuUI.MainMenuOptions.LoadGame);
		List<SlotUI> slots = Wiring.Get<List<SlotUI>>(menu, "slotEntries");
		Flow.Click(slots.First(s => s.slot == slot));
		List<SaveDescriptionUI> rows = Wiring.Get<List<SaveDescriptionUI>>(menu, "saveEntries");
		Assert.Equal(count, rows.Count);
		// the row's X button, then the popup's delete
		SaveState.SaveMetadata doomed = Wiring.Get<SaveState.SaveMetadata>(rows[0], "mySave");
		rows[0].OpenDeleteSavePopup();
		DeleteSavePopup popup = Wiring.Get<DeleteSavePopup>(menu, "deleteSavePopup");
		Assert.True(popup.open);
		popup.DeleteSave();
		Assert.False(File.Exists(doomed.absolutePath));
		Assert.Equal(count - 1, SaveState.GetSavesInSlot(slot).Count);
		Assert.DoesNotContain(SaveState.GetSavesInSlot(slot), s => s.absolutePath == doomed.absolutePath);
		Assert.Equal(count - 1, Wiring.Get<List<SaveDescriptionUI>>(menu, "saveEntries").Count);
	}

	[Fact]
	public void DeleteShortcutAfterThePointerLeftTheSaveRowsDoesNothing()
	{
		Flow.InGame();
		SaveState.QuickSave();
		Flow.WaitSaved();
		int slot = SaveState.currentSlot;
		Flow.AtMenu();
		MainMenuUI menu = Flow.Menu;
		Flow.ClickMenu(MainMenuUI.MainMenuOptions.LoadGame);
		Flow.Click(Wiring.Get<List<SlotUI>>(menu, "slotEntries").First(s => s.slot == slot));
		// the pointer passes over a save row and leaves it, then the delete shortcut is pressed
		SaveDescriptionUI row = Wiring.Get<List<SaveDescriptionUI>>(menu, "saveEntries")[0];
		row.OnPointerEnter(new PointerEventData(null));
		row.OnPointerExit(new PointerEventData(null));
		var keys = Rewired.ReInput.players.GetPlayer(0);
		string log = MultiplayerTests.Logged(() => { keys.Press(64); Game.RunFrames(2); keys.Release(64); Game.RunFrames(1); });
		Assert.DoesNotContain("Exception", log);
		Assert.False(Wiring.Get<DeleteSavePopup>(menu, "deleteSavePopup").open);
	}

	[Fact]
	public void SavesFromANewerFormatOrUnreadableAreNotLoaded()
	{
		Flow.AtMenu();
		string dir = Path.Combine(f.data, "handmade");
		Directory.CreateDirectory(dir);
		string Meta(int fmt, int slot) => "{\"build\":\"x\",\"version\":\"" + FlowManager.instance.versionSetting.version + "\",\"saveFmt\":" + fmt
			+ ",\"time\":\"2020_01_01_00_00_00\",\"playTime\":5,\"mpActionsFile\":\"\",\"worldName\":\"handmade\",\"slot\":" + slot + ",\"preset\":0,\"presetModified\":false}";
		File.WriteAllText(Path.Combine(dir, "newer.dat"), Meta(SaveState.TARGET_SAVE_FORMAT + 1, 901) + "\nAAAA");
		File.WriteAllText(Path.Combine(dir, "broken.dat"), Meta(SaveState.TARGET_SAVE_FORMAT, 902) + "\nnot a save body");
		Wiring.Call(Flow.Menu, "HardRefreshSaves");
		List<SlotUI> slots = Wiring.Get<List<SlotUI>>(Flow.Menu, "slotEntries");
		Assert.DoesNotContain(slots, s => s.slot == 901);
		Assert.Contains(slots, s => s.slot == 902);

		// the unreadable one is listed, but picking it loads nothing
		Flow.ClickMenu(MainMenuUI.MainMenuOptions.LoadGame);
		Flow.Click(slots.First(s => s.slot == 902));
		Flow.Click(Assert.Single(Wiring.Get<List<SaveDescriptionUI>>(Flow.Menu, "saveEntries")));
		Assert.False(FlowManager.isTransitioning, "no load started");
		Game.RunFrames(3);
		Assert.True(Game.AtMainMenu);
	}

	// In the game, the pause menu's pick of an unreadable save loads nothing, and the menu's buttons still answer: submit tries it again.
	[Fact]
	public void PauseMenuButtonsStillAnswerAfterAnUnreadableSave()
	{
		Flow.InGame();
		string dir = Path.Combine(f.data, "handmade-pause");
		Directory.CreateDirectory(dir);
		File.WriteAllText(Path.Combine(dir, "broken.dat"), "{\"build\":\"x\",\"version\":\"" + FlowManager.instance.versionSetting.version + "\",\"saveFmt\":" + SaveState.TARGET_SAVE_FORMAT
			+ ",\"time\":\"2020_01_01_00_00_00\",\"playTime\":5,\"mpActionsFile\":\"\",\"worldName\":\"handmade-pause\",\"slot\":990,\"preset\":0,\"presetModified\":false}\nnot a save body");
		try
		{
			// a save of the game's own first, so the menu lists the saves anew
			SaveState.QuickSave();
			Flow.WaitSaved();
			Flow.Pause.Open();
			Flow.ClickPause(PauseMenu.PauseMenuOptions.LoadGame);
			Flow.Click(Wiring.Get<List<SlotUI>>(Flow.Pause, "slotEntries").First(s => s.slot == 990));
			Assert.Contains("Failed to load save file", MultiplayerTests.Logged(() => Flow.Click(Assert.Single(Wiring.Get<List<SaveDescriptionUI>>(Flow.Pause, "saveEntries")))));
			Assert.False(FlowManager.isTransitioning, "no load started");
			Assert.Contains("Failed to load save file", MultiplayerTests.Logged(() => MachineAimTests.Key(59)));
		}
		finally
		{
			while (Flow.Pause.paused) Flow.Pause.Close(); // backs out of the save list and the slots, then closes
			Directory.Delete(dir, true);
		}
	}

	[Fact]
	public void ReplayPlaysTheRecordedHostActions()
	{
		// a fresh game saved at once: the replay's ticks count from the save's own tick (a loaded game starts at tick 0)
		Flow.AtMenu();
		Flow.InGame();
		SaveState.QuickSave();
		Flow.WaitSaved();
		SaveState.SaveMetadata md = SaveState.instance.metadata;
		int slot = SaveState.currentSlot;
		string file = "save_" + md.time + ".dat";
		// the host's recorded actions, one JSON line each: the "O" cheat (a stack of each raw resource) a few ticks in
		CheatAction cheat = new CheatAction { info = new CheatInfo { keyPressed = KeyCode.O, tick = SaveState.instance.startTick + 5 } };
		string line = JsonUtility.ToJson(new SaveState.SerializedHostAction { type = NetworkAction.NetworkActionType.Cheat, actionStr = JsonUtility.ToJson(cheat), networkID = "host" });
		File.WriteAllText(Path.Combine(f.data, md.worldName, md.mpActionsFile.Substring(1) + "host.json"), line + "\n");
		Flow.AtMenu();

		// the save's replay list (what the save row's replay callback opens), then its one entry
		SaveState.SaveMetadata save = SaveState.GetSavesInSlot(slot).First(m => m.fileName == file);
		Flow.Menu.OpenLoadReplayData(save);
		LoadReplayPopup popup = Wiring.Get<LoadReplayPopup>(Flow.Menu, "loadReplayPopup");
		Assert.True(popup.open);
		Game.RunFrames(1);
		ReplayOption option = Assert.Single(popup.GetComponentsInChildren<ReplayOption>(true));
		option.OnClick();
		Assert.True(Flow.ConfirmLoading(), "replay loaded: " + Game.State());
		Assert.True(FlowManager.isReplayMode);
		int items = Player.instance.inventory.myInv.GetTotalResourceCount();
		Assert.True(Game.RunUntil(() => Player.instance.inventory.myInv.GetTotalResourceCount() > items, 120), "the recorded cheat ran");
	}

	[Fact]
	public void RemappedKeyIsShownSavedAndReadBack()
	{
		Flow.InGame();
		Rewired.UI.ControlMapper.ControlMapper mapper = InputHandler.instance.controlMapper;
		CarouselMenu tech = UIManager.instance.carouselUI.carouselMenus.Select(c => c.myMenu).First(m => m.menuType == CarouselMenu.CarouselMenuType.TechTree);
		TMPro.TextMeshProUGUI hudKey = Wiring.Get<TMPro.TextMeshProUGUI>(tech.menuIconUI, "keyText");
		Assert.Equal("[T]", hudKey.text);
		// the settings' controls tab: remap; the tech tree's key field, then Y; the mapper's Done (closes, saving)
		UnityEngine.Object.FindObjectOfType<SettingsMenu>(true).OpenControlRemapping();
		Assert.True(mapper.isOpen);
		mapper.AssignKeyboardKey(136, 14, KeyCode.Y);
		mapper.Close(true);
		Assert.Equal("[Y]", hudKey.text);
		Assert.Contains("\"keyCode\":" + (int)KeyCode.Y, SettingsTests.SavedBindings(f.data));
		// the next start's input manager: the default maps, then the saved ones
		Rewired.ReInput.Initialize(AssetLoader.Load<TextAsset>("RewiredInputManager").text);
		Assert.Equal("Y", InputHandler.instance.GetMenuInput(CarouselMenu.CarouselMenuType.TechTree));
	}

	[Fact]
	public void PauseRespawnAndQuitToMenu()
	{
		Flow.InGame();
		Flow.Pause.Open();
		Assert.True(Flow.Pause.paused);
		Assert.Equal(0f, Time.timeScale);

		Vector3 spawn = GameState.instance.GetSpawnInfoClosestToPlayer().pos;
		Player.instance.fpcontroller.transform.position = spawn + new Vector3(60f, 0f, 60f);
		Flow.ClickPause(PauseMenu.PauseMenuOptions.Respawn);
		Assert.False(Flow.Pause.paused);
		Assert.Equal(1f, Time.timeScale);
		Assert.True(Game.RunUntil(() => Vector3.Distance(spawn, Player.instance.fpcontroller.transform.position) < 2f, 300), "respawned at " + spawn);

		Flow.Pause.Open();
		Flow.ClickPause(PauseMenu.PauseMenuOptions.MainMenu);
		Assert.True(Game.WaitForMainMenu(), "main menu");
		Assert.True(Player.instance == null, "the player is gone");
		Assert.False(Mirror.NetworkServer.active, "the host stopped");
	}
}

// Leaving the game: from the main menu (ends the process's player loop, so it runs on its own boot), and at launch without a platform client.
[Collection("Game")]
public class ExitTests
{
	[Fact]
	public void ExitFromTheMainMenuQuits()
	{
		string data = Path.Combine(Path.GetTempPath(), "game-exit-" + Path.GetRandomFileName());
		try
		{
			TestStart.Boot(data);
			Assert.True(Game.WaitForMainMenu());
			Flow.ClickMenu(MainMenuUI.MainMenuOptions.ExitGame);
			Assert.True(Game.quitRequested, "quit requested");
			Assert.True(FlowManager.isQuitting, "FlowManager.OnStartQuit ran");
		}
		finally
		{
			Game.Shutdown();
			FlowManager.isQuitting = false;
			try { Directory.Delete(data, true); Directory.Delete(data + "-other", true); } catch (IOException) { }
		}
	}

	/// <summary>Loads the game, the stand-ins and the start anew, as a process of its own would (their statics fresh).</summary>
	class OwnProcess : System.Runtime.Loader.AssemblyLoadContext
	{
		protected override Assembly Load(AssemblyName name) =>
			name.Name is "Assembly-CSharp" or "Stubs" or "Host" ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;
	}

	[Fact]
	public void WithoutAPlatformClientTheGameQuitsAtLaunchAndAtAReboot()
	{
		string data = Path.Combine(Path.GetTempPath(), "game-launch-" + Path.GetRandomFileName());
		try
		{
			// Game.Boot without TestStart, in a process where no platform is in place yet; then a second boot there
			Type game = new OwnProcess().LoadFromAssemblyName(new AssemblyName("Host")).GetType("Host.Game");
			for (int boot = 0; boot < 2; boot++)
			{
				game.GetMethod("Boot").Invoke(null, new object[] { data, null });
				Assert.False((bool)game.GetMethod("WaitForMainMenu").Invoke(null, new object[] { 600 }), "main menu at boot " + boot);
				Assert.True((bool)game.GetProperty("quitRequested").GetValue(null), "quit requested at boot " + boot);
			}
		}
		finally
		{
			try { Directory.Delete(data, true); } catch (IOException) { }
		}
	}
}

// Settings from the main menu's settings screen: kept in PlayerPrefs, applied through the callbacks, kept after a restart.
[Collection("Game")]
public class SettingsTests
{
	static string Key(SettingsOptions o) => ((string[])typeof(SettingsMenu).GetField("SettingsOptionsKeys", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))[(int)o];
	static GameSettingUI Row(SettingsOptions o) => Flow.Menu.GetComponentsInChildren<GameSettingUI>(true).First(r => r.name == o.ToString());
	/// <summary>The key bindings the input manager's user data store keeps in the PlayerPrefs file (JSON).</summary>
	public static string SavedBindings(string data)
	{
		using (System.Text.Json.JsonDocument prefs = System.Text.Json.JsonDocument.Parse(File.ReadAllText(Path.Combine(data, "PlayerPrefs.json"))))
			return prefs.RootElement.GetProperty("RewiredUserData_Player0_Maps").GetProperty("v").GetString();
	}

	[Fact]
	public void SettingsAreKeptAndApplied()
	{
		string data = Path.Combine(Path.GetTempPath(), "game-settings-" + Path.GetRandomFileName());
		try
		{
			TestStart.Boot(data);
			Assert.True(Game.WaitForMainMenu());
			Flow.ClickMenu(MainMenuUI.MainMenuOptions.Settings);
			bool autosave = Row(SettingsOptions.Autosave).toggle.IsOn;
			Row(SettingsOptions.Autosave).toggle.Toggle();
			Row(SettingsOptions.MouseSensitivity).slider.Set(0.25f);
			Assert.Equal(!autosave, SettingsMenu.autoSaveEnabled);
			Assert.Equal(!autosave, SettingsMenu.GetBoolSettingValue(SettingsOptions.Autosave));
			Assert.Equal(0.25f, SettingsMenu.GetFloatSettingValue(SettingsOptions.MouseSensitivity), 3);
			// kept in the PlayerPrefs file
			using (System.Text.Json.JsonDocument prefs = System.Text.Json.JsonDocument.Parse(File.ReadAllText(Path.Combine(data, "PlayerPrefs.json"))))
			{
				Assert.Equal(autosave ? 0 : 1, prefs.RootElement.GetProperty(Key(SettingsOptions.Autosave)).GetProperty("v").GetInt32());
				Assert.Equal(0.25f, prefs.RootElement.GetProperty(Key(SettingsOptions.MouseSensitivity)).GetProperty("v").GetSingle(), 3);
			}
		}
		finally
		{
			Game.Shutdown();
			try { Directory.Delete(data, true); } catch (IOException) { }
		}
	}

	[Fact]
	public void SettingsAreAppliedAfterARestart()
	{
		string data = Path.Combine(Path.GetTempPath(), "game-restart-" + Path.GetRandomFileName());
		try
		{
			TestStart.Boot(data);
			Assert.True(Game.WaitForMainMenu());
			Flow.ClickMenu(MainMenuUI.MainMenuOptions.Settings);
			Row(SettingsOptions.Fullscreen).dropdown.Set("Windowed");
			Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
			Game.Shutdown();
			// a start on another data folder has the default; the next start on this one reads it back from its PlayerPrefs
			TestStart.Boot(data + "-other");
			Assert.NotEqual(FullScreenMode.Windowed, Screen.fullScreenMode);
			TestStart.Boot(data);
			Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
		}
		finally
		{
			Game.Shutdown();
			try { Directory.Delete(data, true); Directory.Delete(data + "-other", true); } catch (IOException) { }
		}
	}
}
