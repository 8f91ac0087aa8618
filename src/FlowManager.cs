/* Purpose: Controls flow of the game and manages
 *          scene changes
 */
using UnityEngine;
using Rewired;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using System;
using GameAnalyticsSDK;
using FMODUnity;
using FMOD;
using FMOD.Studio;
using Mirror;
using Debug = UnityEngine.Debug;
using System.Linq;
using System.Text;
using UnityEngine.PlayerLoop;

/// <summary>
/// Singleton kept alive across scene loads that sequences screen changes. The static entry points
/// store the pending save and the client flag on the instance. They then call LoadScreen, which
/// starts LoadScreenCoroutine. That coroutine clears the old game, loads scenes and addressable
/// groups, initializes the world and then dismisses the loading screen.
/// </summary>
public class FlowManager : MonoBehaviour
{
    /// <summary>
    /// Target of LoadScreen. Any has no case in LoadScreenCoroutine's switch, so a transition to it
    /// loads only the loading scene and waits on no addressable groups.
    /// </summary>
    public enum ScreenType
    {
        Any = 0,
        MainMenu = 1,
        Game = 2,
    }

    /// <summary>
    /// Set in Awake. The static helpers dereference it, so they can only be called after Awake has
    /// run.
    /// </summary>
    public static FlowManager instance;

    public BuildVersionSetting versionSetting;

    /// <summary>
    /// Written near the end of every LoadScreenCoroutine run, including failed ones. A Game-to-Game
    /// load reads it to decide whether to disconnect.
    /// </summary>
    public ScreenType currentScreen = ScreenType.MainMenu;

    /// <summary>
    /// Set at the start of LoadScreenCoroutine and cleared at its end, or just before the failure
    /// path reloads the main menu. While it is set, LoadScreen logs an error and ignores the
    /// request.
    /// </summary>
    public static bool isTransitioning = false;

    /// <summary>
    /// Recomputed on every load as the negation of _joinAsClient.
    /// </summary>
    public static bool isSinglePlayerGame = true;
    public static bool isQuitting = false;
    /// <summary>
    /// True when the pending save has valid replay data. A replay skips the client connect-and-wait
    /// branch and connects as host with a replay-based queue.
    /// </summary>
    public static bool isReplayMode = false;
    public static bool isEditorDebugMode = false;
    public static bool shouldShowWarningMessage = true;

    /// <summary>
    /// Replaced with a new random Guid string each time a game screen loads.
    /// </summary>
    public static string sessionGUID;

    [SerializeField] AudioManager _audioManager;
    public AudioManager audioManager => _audioManager;

    public FMODAudioSource titleMusic;
    [SerializeField] InputHandler _inputHandler;
    public InputHandler inputHandler => _inputHandler;

    /// <summary>Map loaded as default map when launched from editor and not from the main menu or to keep people on what we release as default for fixing bugs</summary>
    public LevelDefinition defaultLevel;
    public LevelDefinition curLevel;

    /// <summary>
    /// Save to load once loading begins
    /// </summary>
    [NonSerialized]
    SaveState _saveToLoad;
    /// <summary>
    /// Set by LoadSaveGame, StartNewGame and JoinGameAsClient, and read throughout
    /// LoadScreenCoroutine. It is reset to false at the end of a load and on the failure path, so a
    /// later load is not treated as a client join by accident.
    /// </summary>
    [NonSerialized]
    bool _joinAsClient;
    /// <summary>
    /// any other maps users can select from, beyond the directly provided ones
    /// </summary>
    public List<LevelDefinition> altLevels = new List<LevelDefinition>();

    public bool useController;

    #region Loading Functions
    /// <summary>
    /// Names passed to SceneManager.LoadSceneAsync. Unity resolves them against the scenes in the
    /// build settings, so renaming a scene requires changing these too.
    /// </summary>
    public const string LOADING_SCENE_NAME = "Loading";
    public const string MAIN_MENU_SCENE_NAME = "Main Menu";
    public const string GAME_SCENE_NAME = "Player Scene";
    public const string UI_SCENE_NAME = "UI";
    public const string VOXELAND_SCENE_NAME = "Voxeland Scene";

    /// <summary>
    /// Extra scenes loaded additively in the Game branch, alongside the level's own scenes.
    /// </summary>
    public SceneList uiScenes;

    /// <summary>
    /// Whether on-screen hints related to multiplayer will be shown in singleplayer games.
    /// </summary>
    public bool showMultiplayerMenus => _showMultiplayerMenus;

    bool _showMultiplayerMenus = true;

    /// <summary>
    /// Resolved once in Start. It is set to 1 when a load begins and back to 0 when the loading
    /// screen is dismissed.
    /// </summary>
    private FMOD.Studio.PARAMETER_ID gameLoadingStatusAudioParamId;


    /// <summary>
    /// Holds the host's save chunks by chunk index. A null slot marks a chunk that has not arrived
    /// yet.
    /// </summary>
    private readonly List<string> partialMessages = new List<string>();

    void Awake()
    {


        // The first FlowManager to wake becomes the persistent instance. Any later copy, for
        // example from a scene that also contains one, is removed.
        if (instance == null || instance == this)
        {
            DontDestroyOnLoad(gameObject);
            instance = this;
            // Caps the delta time Unity reports per frame, so one long hitch advances game time by
            // at most 0.1 seconds.
            Time.maximumDeltaTime = 0.1f;
            // Hooked once, only on the surviving instance, so pending multiplayer actions are
            // flushed when the application quits.
            Application.wantsToQuit += OnStartQuit;
        }
        else
        {
            // Destroy only takes effect later in the frame. Deactivating first keeps this
            // duplicate from running Start or Update in the meantime.
            gameObject.SetActive(false);
            Destroy(gameObject);
        }
    }

	void Start ()
    {
        // Settings are loaded before the resolution check and before anything below uses them.
        SettingsMenu.LoadAndInitSettings();
        SettingsMenu.ValidateInitialResolution();
        GameAnalytics.Initialize();

        // The parameter is looked up by name once here so that later loads can set it cheaply by
        // id.
        RuntimeManager.StudioSystem.getParameterDescriptionByName("Game Loading Status", out var gameLoadingStatusParam);
        gameLoadingStatusAudioParamId = gameLoadingStatusParam.id;

        PlayMainMenuMusic();

        // Creates a separate object carrying ArtAssetAudit and keeps it alive across scene loads,
        // independent of this one.
        GameObject o = new GameObject("Art Asset Audit");
        o.AddComponent<ArtAssetAudit>();
        DontDestroyOnLoad(o);
    }

    public void ToggleShowMultiplayer()
    {
        _showMultiplayerMenus = !_showMultiplayerMenus;
    }

    private void Update()
    {
        // Runs every frame on this persistent object, so the platform manager and queued
        // main-thread calls keep being serviced during and between scene changes.
        Platform.mgr.Update();
        WELVEREL_Utils.DoMainThreadCalls();
	}

    bool OnStartQuit()
    {
        isQuitting = true;

        if (SaveState.instance != null)
        {
            SaveState.instance.FlushMPActions();
        }

        // Returning true lets the quit go ahead; a wantsToQuit handler that returned false would
        // cancel it.
        return true;
    }

    /// <summary>
    /// Reassembles the host's save from numbered chunks that can arrive in any order. It returns
    /// true only on the call that completes the set, which also parses the set into _saveToLoad for
    /// LoadScreenCoroutine's wait loop. Example with numTotal 3 and arrival order 2, 0, 1: after 2
    /// the buffer is [null, null, c2] and it returns false; after 0 it is [c0, null, c2] and
    /// returns false; after 1 it joins c0c1c2, clears the buffer and returns true.
    /// </summary>
    public bool LoadInitialSaveDataFromServer(string partialData, int index, int numTotal)
    {
        // An index outside 0..numTotal-1, or a non-positive total, is logged and dropped without
        // touching the buffer.
        if (numTotal <= 0 || index < 0 || index >= numTotal)
        {
            Debug.LogError($"Received save data part {index} of {numTotal}, which is out of range");
            return false;
        }

        // Pads with null placeholders so a chunk that arrives early can be stored at its own
        // index.
        while (index >= partialMessages.Count)
        {
            partialMessages.Add(null);
        }

        partialMessages[index] = partialData;

        // Fewer slots than numTotal means at least one later chunk is still outstanding.
        if (partialMessages.Count < numTotal)
        {
            return false;
        }

        // Any null slot below numTotal is a gap, so the call keeps waiting.
        for (int i = 0; i < numTotal; i++)
        {
            if (partialMessages[i] == null)
            {
                return false;
            }
        }

        StringBuilder combinedData = new StringBuilder();

        for (int i = 0; i < numTotal; i++)
        {
            combinedData.Append(partialMessages[i]);
        }
        
        string str = combinedData.ToString();
        // The buffer is emptied after a complete assembly, so the next transfer starts from
        // index 0.
        partialMessages.Clear();

        // LoadScreenCoroutine polls _saveToLoad and continues once this assignment makes it
        // non-null.
        _saveToLoad = SaveState.ReadFromString(str);
        return true;
    }

    /// <summary>
    /// Static wrapper that runs the coroutine on the singleton. A request made during a transition
    /// is only logged, not queued.
    /// </summary>
    static void LoadScreen(ScreenType targetScreenType, Action callback = null)
    {
        if (isTransitioning)
        {
            Debug.LogError($"Trying to load {targetScreenType} when a screen transition is already in progress!");
            return;
        }

        Debug.Log($"Loading for {targetScreenType}");
        instance.StartCoroutine(instance.LoadScreenCoroutine(targetScreenType, callback));
    }

    public static void QuitToMainMenu(bool shouldAutosave = false)
    {
        // Autosaves before the transition, because LoadScreenCoroutine calls ClearGameState and
        // that wipes the game state.
        if (shouldAutosave)
        {
            SaveState.AutoSave();
        }

        LoadMainMenu();
    }

    public static void LoadMainMenu()
    {
        // Stops every event on the master bus with a fade-out. The title music is started again by
        // the callback once the menu has loaded.
        RuntimeManager.GetBus("bus:/").stopAllEvents(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        // PlayMainMenuMusic runs only when the load finishes without error.
        LoadScreen(ScreenType.MainMenu, PlayMainMenuMusic);
    }

    public static void PlayMainMenuMusic()
    {
        instance.titleMusic.Play();
    }

    /// <summary>
    /// Tears down the previous game before new scenes load. The null checks let it run on the first
    /// load, when no game exists yet.
    /// </summary>
    static void ClearGameState()
    {
        if (FactorySimManager.instance != null)
        {
            FactorySimManager.instance.Reset();
        }

        // The conveyor previews are reached through Player.instance, so they are cleared before
        // DestroyPlayer below.
        if (Player.instance != null)
        {
            // Clear all network conveyor belt previews
            var conveyorBuilder = Player.instance.builder.GetBuilderForType(BuilderInfo.BuilderType.ConveyorBuilder) as ConveyorBuilder;
            if (conveyorBuilder != null)
            {
                conveyorBuilder.ClearAllNetworkBeltPreviews();
            }
        }

        if (GameLogic.instance != null)
        {
            // Clears the spawned instances held by each hologram preview definition.
            foreach (HologramPreviewData hologramPreviewData in GameDefines.instance.hologramPreviewData)
            {
                hologramPreviewData.ClearInstances();
            }
        }

        Interaction.registry.Clear();

        if (Player.instance != null)
        {
            // The player is destroyed after its builder previews have been cleared above.
            Player.instance.DestroyPlayer();
        }

        // Iterates a ToList snapshot so the loop does not walk the live collection while voxelands
        // are being destroyed.
        foreach (var vox in Voxeland5.Voxeland.instances.ToList())
        {
            Destroy(vox.gameObject);
        }

        // Clean up background systems
        if (ConveyorResourceManager.instance != null)
        {
            ConveyorResourceManager.instance.Reset();
        }

        MonorailTrackMeshManager.ClearAndDestroy();
        HvcMeshManager.ClearAndDestroy();

        ObjectPool.CleanupAllPools();
        if (GameLogic.instance != null)
        {
            GameLogic.instance.ResetGameState();
        }

        // Drops the static reference so it does not point at the previous game's manager.
        GPUI_Manager.instance = null;

        // Static fields outlive scene loads, so the safe-speed zone count and flag are reset by
        // hand.
        SafeSpeedTriggerZone.numSafeSpeedZonesPlayerIsIn = 0;
        SafeSpeedTriggerZone.isEnabled = false;

        // Relies on InputHandler.instance existing when any transition starts.
        InputHandler.instance.sprintInputBlocked = false;

        // In controller mode a locked cursor is released for the next screen.
        if (instance.useController && Cursor.lockState != CursorLockMode.None)
        {
            Cursor.lockState = CursorLockMode.None;
        }

        // Every transition switches the cheat sound mode off.
        SetCatSoundsMode(false);
    }

    /// <summary>
    /// Sets the global FMOD parameter "Cat Cheat" to 1 when on and to 0 when off.
    /// </summary>
    public static void SetCatSoundsMode(bool isOn)
    {
        if (isOn)
        {
            Debug.Log("Meow Meow");
        }

        FMOD.Studio.System system = RuntimeManager.StudioSystem;
        system.setParameterByName("Cat Cheat", isOn ? 1 : 0);
    }

    /// <summary>
    /// Runs one full screen transition. It freezes time and clears state, picks the level from the
    /// save, loads the scene stack and addressables, and for Game initializes the world and waits
    /// on voxels. It then either restarts to the main menu on failure, or runs the callback, waits
    /// for confirmation and starts hosting.
    /// </summary>
    IEnumerator LoadScreenCoroutine(ScreenType targetScreen, Action callback = null)
    {
        bool hasErrored = false;

        isTransitioning = true;

        // Replay mode is decided from the pending save before anything else reads it.
        FlowManager.isReplayMode = _saveToLoad != null && _saveToLoad.HasValidReplayData();

        RuntimeManager.StudioSystem.setParameterByID(gameLoadingStatusAudioParamId, 1);
        // Freezes scaled time for the whole load; it is restored to 1 only at the very end.
        Time.timeScale = 0;

        ClearGameState();

        FlowManager.isSinglePlayerGame = !(_joinAsClient);

        var addressableManager = AddressablesManager.instance;

        // The same set is kept for the wait loop further down, so both use identical groups. For
        // Any the set is empty.
        HashSet<AddressableIndex> indices = new HashSet<AddressableIndex>();
        if (targetScreen == ScreenType.MainMenu)
        {
            indices.Add(AddressableIndex.BootMainMenu);
        }
        else if (targetScreen == ScreenType.Game)
        {
            indices.Add(AddressableIndex.CoreGameplay);
            indices.Add(curLevel.biomeAddressableGroup);
            indices.Add(curLevel.voxelAddressableGroup);
        }
        addressableManager.ExclusiveLoad(indices);

        // Every transition except one into Game disconnects. A Game-to-Game load disconnects only
        // when not joining as a client, so a connection prepared for joining from the menu
        // survives.
        if (targetScreen != ScreenType.Game || (currentScreen == ScreenType.Game && !_joinAsClient))
        {
            NetworkConnector.Disconnect();
        }

        // Determine the current level from the save file
        if (_saveToLoad != null && !string.IsNullOrEmpty(_saveToLoad.levelName) && !curLevel.name.Equals(_saveToLoad.levelName))
        {
            bool foundVariant = false;
            for (int i = 0; i < altLevels.Count; i++)
            {
                if (altLevels[i] != null && _saveToLoad.levelName.Equals(altLevels[i].name))
                {
                    Debug.Log($"Changing level from `{curLevel}` to '{altLevels[i]}' for {_saveToLoad}");
                    SetCurrentLevel(altLevels[i]);
                    foundVariant = true;
                    break;
                }
            }

            if (!foundVariant)
            {
                Debug.LogError($"Couldn't load associated level '{_saveToLoad.levelName}' for {_saveToLoad}");
            }
        }

        // Single mode unloads every loaded scene, leaving only the loading scene; objects kept
        // with DontDestroyOnLoad survive.
        yield return SceneManager.LoadSceneAsync(LOADING_SCENE_NAME, LoadSceneMode.Single);

        // Waits frame by frame until LoadingUI has registered, because ShowLoadingScreenLevelInfo
        // and the later steps dereference it.
        while (LoadingUI.instance == null)
        {
            yield return null;
        }

        ShowLoadingScreenLevelInfo();

        switch (targetScreen)
        {
            case ScreenType.Game:
                yield return SceneManager.LoadSceneAsync(GAME_SCENE_NAME, LoadSceneMode.Additive);

                // MUST happen before Init so that voxeland data is available for Gypsum settings
                yield return SceneManager.LoadSceneAsync(VOXELAND_SCENE_NAME, LoadSceneMode.Additive);

                // MUST happen before Init so that grass info is available
                yield return SceneManager.LoadSceneAsync(UI_SCENE_NAME, LoadSceneMode.Additive);

                {
                    // Load the options menu as well during the loading screen
                    List<AsyncOperation> operations = new List<AsyncOperation>();
                    // All option and level scenes are started at once and only then awaited in
                    // order. They load concurrently, and the loop ends when the last one is done.
                    for (int i = 0; i < uiScenes.sceneNames.Count; i++)
                    {
                        var option = SceneManager.LoadSceneAsync(uiScenes.sceneNames[i], LoadSceneMode.Additive);
                        operations.Add(option);
                    }

                    for (int i = 0; i < curLevel.levelScenes.Count; i++)
                    {
                        var scene = SceneManager.LoadSceneAsync(curLevel.levelScenes[i], LoadSceneMode.Additive);
                        operations.Add(scene);
                    }

                    for (int i = 0; i < operations.Count; i++)
                    {
                        yield return operations[i];
                    }
                }
                break;
            case ScreenType.MainMenu:
                yield return SceneManager.LoadSceneAsync(MAIN_MENU_SCENE_NAME, LoadSceneMode.Additive);
                break;
        }

        // Rechecks every group each frame until all report loaded. The yield sits inside the loop,
        // so at least one frame passes even if everything is already loaded.
        bool finishedLoadingAddressable = false;
        while (!finishedLoadingAddressable)
        {
            finishedLoadingAddressable = true;
            foreach (AddressableIndex addressableIndex in indices)
            {
                finishedLoadingAddressable = finishedLoadingAddressable && addressableManager.IsLoaded(addressableIndex);
            }

            yield return null;
        }


        bool loadFromSave = false;

        if (targetScreen == ScreenType.Game)
        {
            yield return null;

            while (Player.instance == null || VoxelManager.instance == null || GameLogic.instance == null || UIManager.instance == null) yield return null;

            // Overrides from SetNewGameCustomSettings are applied, copied into the save state by
            // ref, and then cleared so a later load does not apply them again.
            if (_newGameSettingsOverride != null)
            {
                // Apply the values set from the main menu before world simulation starts
                Debug.Log($"[GameModeSettings] Applying new game overrides: {_newGameSettingsOverride.Count}");
                GameState.instance.gameModeSettings.LoadModifiedSettings(_newGameSettingsOverride);
                GameState.instance.gameModeSettings.SaveModifiedSettings(ref SaveState.instance.gameModeSettings);
                _newGameSettingsOverride = null;
            }

            // Refresh defines from possible level overrides
            GameLogic.instance.gameDefines.InitRuntimeData();

            Guid seed = Guid.NewGuid();
            sessionGUID = seed.ToString();

            VoxelManager.instance.FindAllVoxelands();

            // The preset id comes from SetNewGameCustomSettings, or from the save via
            // ShowLoadingScreenLevelInfo.
            SaveState.instance.SetPresetId(_presetId, _isPresetModified);
            SaveState.instance.timeLevelStarted = Time.time;

            GameState.instance.isHost = !_joinAsClient;

            // so new visuals spawn in the game scene and not the UI/meta one
            SceneManager.SetActiveScene(Player.instance.gameObject.scene);

            // Handles initial replay condition when not running through the editor
            if (_joinAsClient && !isReplayMode)
            {
                // Leftover chunks from an earlier attempt are discarded before the new transfer
                // starts.
                partialMessages.Clear();
                NetworkConnector.ConnectAsClient();

                // Wait for the save data from the host to arrive
                while (_saveToLoad == null && NetworkClient.active)
                {
                    yield return null;
                }

                if (_saveToLoad == null || !NetworkClient.active)
                {
                    hasErrored = true;
                }
            }

            // PreInit is told whether this machine joins as a client.
            FactorySimManager.instance.PreInit(_joinAsClient);

            Player.instance.Init();

            loadFromSave = _saveToLoad != null;
            // A client only loads a host save whose format equals the literal 6, which the log
            // prints as the client's value. On mismatch the load is skipped and the join fails.
            if (_joinAsClient && loadFromSave && _saveToLoad.metadata.saveFmt != 6)
            {
                hasErrored = true;
                loadFromSave = false;
                Debug.LogError($"Mismatched version when joining as client! Client: {6} vs host: {_saveToLoad.metadata.saveFmt}");
            }

            if (!hasErrored)
            {
                if (loadFromSave)
                {
                    // Represents the close to fully populated set of previously saved game state, defer these calls until nothing else can touch them.
                    _saveToLoad.OnLoad();

                    // Waits one frame after OnLoad before dropping the reference.
                    yield return null;

                    // Cleared so a later load never reuses this save. The DJ flag requests the
                    // biome playlist on start.
                    _saveToLoad = null;
                    DJManager.instance.loadBiomePlaylistOnStart = true;
                }

                yield return null;

                // Restarts the voxel system and then polls finishedInit each frame until
                // initialization completes.
                VoxelManager.instance.ResetAndInit(false);
                Player.instance.camController.ForceUpdate();

                // Wait so some more initialization of the simulation can run
                while (!VoxelManager.finishedInit)
                {
                    yield return null;
                }

                yield return null;

                // At this point voxels should be initialized enough that altering the currently playing biome is allowed.
                var vox = VoxelManager.instance.mainBiome.voxeland;
                vox.Update();

                // Runs the inventory, unlock and prebuilt-machine setup as a nested coroutine and
                // waits for it to finish.
                yield return StartCoroutine(InitializeInventoryAndPrebuiltMachines(loadFromSave));

                yield return null;

                // Get the player camera back onto the land after loading so there's no pop in burst of voxels after the screen is gone
                // This is because by default, at this point, voxels were being updated around the center of the map and not the player
                Vector3Int playerVoxelOffset = WELVEREL_Utils.GetVoxel(Player.instance.cam.transform.position) - VoxelManager.instance.voxOffset;

                // Waits for a cube of ±30 voxels on each axis around the camera. A camera at
                // offset (100, 20, 50) waits on (70, -10, 20) through (130, 50, 80).
                Vector3Int minRange = playerVoxelOffset - 30 * Vector3Int.one;
                Vector3Int maxRange = playerVoxelOffset + 30 * Vector3Int.one;
                while (!vox.CheckIfLoadedWithinBounds(minRange, maxRange))
                {
                    yield return null;
                }

                // we force a switch directly here
                vox.forceImmediateSwitch = true;
                vox.Update();
                // Uses real time because timeScale is still 0, and a scaled wait would never
                // elapse.
                yield return new WaitForSecondsRealtime(0.25f);
            }
        }

        currentScreen = targetScreen;

        if (hasErrored)
        {
            // Cleared before the reload because LoadScreen refuses to start while a transition is
            // flagged.
            isTransitioning = false;

            // Forced reset
            _joinAsClient = false;

            Debug.LogError($"Failed to join game! Returning to main menu");
            LoadScreen(ScreenType.MainMenu);
            // Skips the restore steps below. The main menu load started above runs them itself
            // when it finishes.
            yield break;
        }
        else
        {
            // The callback runs only on a successful load.
            callback?.Invoke();

            // A connected client asks the host for the current simulation tick. Hosts and replays
            // finish the loading UI directly.
            if (_joinAsClient && !isReplayMode && NetworkClient.active)
            {
                NetworkMessageRelay.instance.RequestCurrentSimTick();
            }
            else
            {
                LoadingUI.instance.OnFinishLoading();
            }

            if (targetScreen == ScreenType.Game)
            {
                // If host or replay, wait for user confirmation
                while (!LoadingUI.instance.confirmedLoad) yield return null;

                // The title music object is destroyed once the player has confirmed the game load.
                titleMusic.Destroy();

                // Need to skip cinematic on level load
                bool shouldDoCinematic = !_joinAsClient && !loadFromSave && (curLevel.uniqueId == 1); // Checks default value
                if (shouldDoCinematic)
                {
                    LoadingUI.instance.PlayCinematic();

                    while (LoadingUI.instance.isCinematicPlaying)
                    {
                        yield return null;
                    }
                }

                // Fog is switched on after any cinematic, just before the loading screen is
                // dismissed.
                RenderSettings.fog = true;
                RenderSettings.fogMode = FogMode.ExponentialSquared;
            }
        }

        // Cleared before the dismiss, so the audio restore and hosting below happen outside the
        // transition flag.
        isTransitioning = false;

        // Turn off low freq filter, transition back to other sounds
        RuntimeManager.StudioSystem.setParameterByID(gameLoadingStatusAudioParamId, 0);

        LoadingUI.instance.DismissLoadingScreen();

        // After dismiss screen, the host notifies the server that it can start ticking.
        if (targetScreen == ScreenType.Game)
        {
            // Hosting starts only after the screen is dismissed. A replay also hosts, and its
            // queue is filled from the replay data.
            if (!_joinAsClient || isReplayMode)
            {
                NetworkConnector.ConnectAsHost();
                if (isReplayMode)
                {
                    NetworkMessageRelay.instance.SetQueueBasedOnReplay();
                }
            }
        }

        // Scaled time resumes as the last step of a successful load.
        Time.timeScale = 1;

        // Default
        _joinAsClient = false;
    }

    /// <summary>
    /// Repeats the voxel restart and load-wait steps of LoadScreenCoroutine during play. Unlike a
    /// load, it leaves timeScale and the transition flag untouched.
    /// </summary>
    public IEnumerator EmergencyRefreshVoxels()
    {
        VoxelManager.instance.ResetAndInit(false);
        Player.instance.camController.ForceUpdate();

        while (!VoxelManager.finishedInit)
        {
            yield return null;
        }

        yield return null;

        var vox = VoxelManager.instance.mainBiome.voxeland;
        vox.Update();

        yield return null;

        Vector3Int playerVoxelOffset = WELVEREL_Utils.GetVoxel(Player.instance.cam.transform.position) - VoxelManager.instance.voxOffset;

        Vector3Int minRange = playerVoxelOffset - 30 * Vector3Int.one;
        Vector3Int maxRange = playerVoxelOffset + 30 * Vector3Int.one;
        while (!vox.CheckIfLoadedWithinBounds(minRange, maxRange))
        {
            yield return null;
        }

        vox.forceImmediateSwitch = true;
        vox.Update();
        // The wait uses real time, so it elapses whatever timeScale is.
        yield return new WaitForSecondsRealtime(0.25f);
    }

    void ShowLoadingScreenLevelInfo()
    {
        // A pending save's preset replaces any id set by SetNewGameCustomSettings.
        if (_saveToLoad != null)
        {
            _presetId = _saveToLoad.metadata.preset;
        }

        // An unknown preset id logs a warning and leaves the loading screen without level info.
        if (!gameModeSettings.TryGetPresetById(_presetId, out GameModePreset preset))
        {
            Debug.LogWarning($"[GameModeSettings] Invalid preset detected: {_presetId}");
            return;
        }

        // Fetch the map image and the game mode image
        GameModeSetting.GetPresetMapDisplayInfo(preset, curLevel, out Sprite gamemodeImage, out _, out string levelTitle);
        LoadingUI.instance.ShowLevelInfo(gamemodeImage, levelTitle);
    }

    /// <summary>
    /// On a new game it grants the level's starting resources, discoveries, unlocks and research
    /// tiers. On a loaded save it refunds cores for those unlocks instead. Both paths then build
    /// the prebuilt machines once, run PostLoadInit and point GPU instancing at the player cameras,
    /// with a frame between steps.
    /// </summary>
    public IEnumerator InitializeInventoryAndPrebuiltMachines(bool hasSaveFile)
    {
        GridManager.instance.FinalizePropVoxAssoc();
        VoxelManager.instance.FinalizePropVoxAssoc();

        var dataStoreResources = GameDefines.instance.resources;

        if (!hasSaveFile)
        {
            PlayerInventory playerInventory = Player.instance.data.inventory;

            // Kind of screwy temp code to give some inventory
            bool success = curLevel.startingResources.InitializeInventory(ref playerInventory);

            // Nothing is discovered/unlocked for beginning of level, unless we want to change it
            foreach (Unlock discoveredUnlock in curLevel.startingDiscoveredUnlock)
            {
                TechTreeState.instance.MarkUnlockResearched(discoveredUnlock);
            }

            foreach (Unlock unlockedUnlock in curLevel.startingUnlockedUnlocks)
            {
                TechTreeState.instance.MarkTechScanned(unlockedUnlock.uniqueId);
                TechTreeState.instance.UnlockTech(unlockedUnlock.uniqueId, false);
            }

            TechTreeState.instance.MarkResearchTiersAvailable(curLevel.startingResearchTiers);

            if (success)
            {
                Player.instance.toolbar.Select(0);
            }

            // If the no research gamemode setting is being applied, then set it all unlocked upon creating a new game
            if (GameState.instance.gameModeSettings.GetBoolValue(EGameModeSettingType.General_AllResourcesNoRecipe))
            {
                TechTreeState.instance.DiscoverAllTech();
                TechTreeState.instance.ScanAllTech();
                TechTreeState.instance.UnlockAllTech();
            }
        }
        else
            {
                // Refund cores from each machine that was unlocked
                foreach (Unlock unlockedUnlock in curLevel.startingUnlockedUnlocks)
                {
                    TechTreeState.instance.RefundCoresForUnlock(unlockedUnlock.uniqueId);
                }
            }

        if (_joinAsClient && !hasSaveFile)
        {
            Debug.LogError("Trying to join as client without a save file to load prebuilt machines!");
        }

        yield return null;

        foreach (PreBuiltMachine machine in GameState.instance.prebuiltMachines)
        {
            // Each machine is told whether a save is being loaded.
            machine.BuildMe(hasSaveFile);
        }

        // Cleared so the machines are built only once per load.
        GameState.instance.prebuiltMachines.Clear();

        yield return null;

        FactorySimManager.instance.PostLoadInit();

        yield return null;

        // The main and map GPU instancers are given the player and map cameras after the machines
        // exist.
        GPUInstancer.GPUInstancerAPI.SetCamera(Player.instance.cam);
        GameLogic.instance.gpuiMapPrefabManager.SetCamera(Player.instance.mapCam.cam);
    }

    
    #endregion

    #region Level Map Management

    /// <summary>
    /// Stores the menu's choices for the next load. LoadScreenCoroutine consumes the overrides
    /// once, and the preset id is written to the save state.
    /// </summary>
    public void SetNewGameCustomSettings(List<SaveState.GameModeSettingSaveInfo> gameModeOverrides, int presetId, bool isPresetModified)
    {
        _presetId = presetId;
        _isPresetModified = isPresetModified;
        _newGameSettingsOverride = gameModeOverrides;
    }

    #endregion

    #region Level Loading Start 

    public static void LoadSaveGame(SaveState loadingState, Action callback = null, bool asClient = false)
    {
        // The slot and cached save data are updated before the load, so screens that read the
        // cache see this save.
        SaveState.currentSlot = loadingState.metadata.slot;
        SaveState.HardUpdateCachedSaveData();
        
        // The save is stored on the instance and read by LoadScreenCoroutine.
        instance._saveToLoad = loadingState;
        instance._joinAsClient = asClient;
        LoadScreen(ScreenType.Game, callback);
    }

    public static void StartNewGame(Action callback = null)
    {
        // Set the save slot before starting the new game so that map data gets saved to the correct location.
        SaveState.currentSlot = SaveState.NextSaveSlotNumber();
        // Hard update the cached save data so that screens or any other system checking
        // the cached save data reflects the current game being started and played
        SaveState.HardUpdateCachedSaveData();

        instance._saveToLoad = null;
        instance._joinAsClient = false;

        // Reports the start of a progression to GameAnalytics before the load begins.
        GameAnalytics.NewProgressionEvent(GAProgressionStatus.Start, "new game");
        LoadScreen(ScreenType.Game, callback);
    }

    /// <summary>
    /// Starts loading the next scene and joins as a client. Make sure that the network connector knows
    /// which remote address to connect to before calling this.
    /// </summary>
    public static void JoinGameAsClient(Action callback = null)
    {
        // With no save set, LoadScreenCoroutine connects as a client and waits for the host's
        // chunks.
        instance._saveToLoad = null;
        instance._joinAsClient = true;
        LoadScreen(ScreenType.Game, callback);
    }

    /// <summary>
    /// For specifically looking at one level. Used by play test trigger
    /// </summary>
    public bool SetCurrentLevelByName(string name)
    {
        // Searches altLevels first and then the selectable maps; the first name match becomes
        // curLevel. When nothing matches it returns false and curLevel is unchanged.
        Debug.Log($"Attempting to set level to load by name " + name);
        for (int i = 0; i < altLevels.Count; i++)
        {
            if (altLevels[i] != null && altLevels[i].name.Equals(name))
            {
                Debug.Log($"Level found with name " + name);
                SetCurrentLevel(altLevels[i]);
                return true;
            }
        }

        foreach (var level in gameModeSettings.MapsToSelectFrom)
        {
            if (level != null && level.name.Equals(name))
            {
                Debug.Log($"Level found with name " + name);
                SetCurrentLevel(level);
                return true;
            }
        }

        return false;
    }

    public void SetCurrentLevel(LevelDefinition level)
    {
        // level must be non-null, since its name is read for the log.
        Debug.Log("Setting level to: " + level.name, level);
        curLevel = level;
    }
    #endregion

    /// <summary>
    /// Used to look up presets by _presetId, for the loading screen and for CurrentPreset.
    /// </summary>
    public GameModeSetting gameModeSettings;
    /// <summary>
    /// Set by SetNewGameCustomSettings and nulled after LoadScreenCoroutine applies it.
    /// </summary>
    List<SaveState.GameModeSettingSaveInfo> _newGameSettingsOverride;
    int _presetId;
    bool _isPresetModified;
    /// <summary>
    /// Resolves the stored preset id on every access.
    /// </summary>
    public GameModePreset CurrentPreset => gameModeSettings.GetPresetById(_presetId);
}
