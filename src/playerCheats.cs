/*
 * Holds the game's cheat switches as public fields, along with cheat bundles of resources and
 * unlocks that are set in the inspector. Awake destroys the serialized terminal's GameObject.
 * Update saves the terminal history to PlayerPrefs whenever Backspace is pressed, and toggles the
 * HUD on Right Shift + Right Ctrl + H. Static-object components register through SubscribeToCheat
 * into one of three lists, one per category. The history is stored as a single delimited string
 * with the newest entry first, and it is read back in reverse so the oldest entry is pushed first.
 */
using CommandTerminal;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PlayerCheats : MonoBehaviour
{
    [SerializeField] private Terminal cheatsTerminal;

    [SerializeField] private List<CheatBundle> customCheats;
    /// <summary>
    /// Returns the serialized list itself, so callers can change its contents even though there is
    /// no setter.
    /// </summary>
    public List<CheatBundle> CheatBundles { get { return customCheats; } }

    /// <summary>
    /// Each bundle pairs a name with resource quantities and unlocks, all filled in through the
    /// inspector.
    /// </summary>
    [System.Serializable]
    public class CheatBundle
    {
        [Tooltip("Can be used in the cheats console")]
        public string name = "";

        [System.Serializable]
        public class ResourceBundle
        {
            public ResourceInfo resourceInfo;
            public int numResources;
        }

        public List<ResourceBundle> resources;
        public List<Unlock> unlocks;
    }


    // ================================================ Cheats related properties

    //General Cheats
    [NonSerialized] public bool showMultiplayerDebugInfo;
    /// <summary>
    /// NonSerialized keeps these fields out of scene data, so each one starts at its initializer:
    /// 1f for these two, and false or the zero enum member for the rest.
    /// </summary>
    [NonSerialized] public float flySlowdown = 1f;
    [NonSerialized] public float simSpeed = 1f;

    //Machine Cheats
    [NonSerialized] public bool infiniteCrafting;
    [NonSerialized] public bool hideMachineLights;
    [NonSerialized] public bool hideMachineParticles;
    [NonSerialized] public bool ultraPickaxe;
    public enum MachineVisualsUpdateMode
    {
        Normal = 0,
        NoGPUI = 1,
        NoVisualsUpdates = 2,
        ForceStaticUpdates = 3,
        /// <summary>
        /// MAX_NUM_MODES takes the value 4, one past the last real mode, so it equals the number of
        /// modes.
        /// </summary>
        MAX_NUM_MODES
    }
    [NonSerialized] public MachineVisualsUpdateMode machineVisualsUpdateMode;

    //Graphics Cheats
    [NonSerialized] public bool disableStreamedGpuiProps;
    [NonSerialized] public bool disableStreamedRenderers;
    [NonSerialized] public bool disableStreamedLights;
    [NonSerialized] public bool disableStreamedColliders;
    [NonSerialized] public bool disableProductionTerminalDeco;
    [NonSerialized] public bool disableFacilityStaticObjects;
    [NonSerialized] public bool disableWaterfalls;
    [NonSerialized] public bool disableWater;
    [NonSerialized] public bool slowRailrunner;
    public enum VoxelandVisibilityMode
    {
        Normal = 0,
        UseOcclusionAndFrustrumCulling = 1,
        HideAllChunks = 2,
        MAX_NUM_MODES
    }
    [NonSerialized] public VoxelandVisibilityMode disableVoxelandVisibility;
    [NonSerialized] public bool disableVoxelandVisibilityChange;
    public enum ScrollRectMode
    {
        Normal = 0,
        DisableAll = 1,
        MAX_NUM_MODES
    }
    [NonSerialized] public ScrollRectMode disableScrollRects;
    private bool hasGrabbedScrollRects;
    /// <summary>
    /// Null until FindAllScrollRects runs. SetAllScrollRects reads its Length, so the find must
    /// come first.
    /// </summary>
    private ScrollRect[] scrollRects;

    //Flythrough Cheats
    public enum FreeCameraMode
    {
        Normal = 0,
        Free = 1,
        ScriptedAnimation = 2
    }
    [NonSerialized] public FreeCameraMode freeCameraMode;
    /// <summary>
    /// Ten fixed slots. Empty slots stay null, and SetFreeCameraMode skips them.
    /// </summary>
    public PreScriptedCamSequence[] preScriptedSequences = new PreScriptedCamSequence[10];

    //Archipelago Cheats
    [NonSerialized] public bool maxPower;
    [NonSerialized] public bool showDebugCoords;
    [NonSerialized] public bool fasterMole;
    [NonSerialized] public bool useLookInputSmoothing;

    //Singleplayer Features
    [NonSerialized] public bool disableEncumbrance;
    [NonSerialized] public bool fastAutoSave;
    public enum OverrideMode
    {
        None = 0,
        ForceOn = 1,
        ForceOff = 2
    }
    // ====================================================



    private List<DeactivateStaticObjects> facilityObjectsToDeactivate = new List<DeactivateStaticObjects>();
    private List<DeactivateStaticObjects> prodTermObjectsToDeactivate = new List<DeactivateStaticObjects>();
    private List<DeactivateStaticObjects> waterObjectsToDeactivate = new List<DeactivateStaticObjects>();

    /// <summary>
    /// Routes the object into the list for its category. Values not listed fall through unhandled.
    /// Subscribing the same object twice adds it twice.
    /// </summary>
    public void SubscribeToCheat(DeactivateStaticObjects.CheatSubscription cheatSubscription, DeactivateStaticObjects obj)
    {
        switch (cheatSubscription)
        {
            case DeactivateStaticObjects.CheatSubscription.Facilities:
                facilityObjectsToDeactivate.Add(obj);
                break;
            case DeactivateStaticObjects.CheatSubscription.ProductionTerminal:
                prodTermObjectsToDeactivate.Add(obj);
                break;
            case DeactivateStaticObjects.CheatSubscription.Water:
                waterObjectsToDeactivate.Add(obj);
                break;
        }
    }

    private void Awake()
    {
        // Destroy takes effect at the end of the frame, so the terminal object is gone after the
        // first frame.
        Destroy(cheatsTerminal.gameObject);
    }

    private void Start()
    {
    }

    private void OnDestroy()
    {
    }

    private void Update()
    {
        bool rShiftKeyDown = Input.GetKey(KeyCode.RightShift);
        bool rCtrlKeyDown = Input.GetKey(KeyCode.RightControl);

        // Every Backspace press rewrites the saved history, not only when the console is open.
        if (Input.GetKeyDown(KeyCode.Backspace)) SaveTerminalHistoryToPlayerPrefs();

        // Both right-hand modifiers must be held while H goes down on this frame.
        if (rShiftKeyDown && rCtrlKeyDown && Input.GetKeyDown(KeyCode.H)) PlayerConsoleCheats.ToggleHUD(null);
    }

    /// <summary>
    /// For rendering Mirror multiplayer HUD
    /// </summary>
    void _OnGUI()
    {
        if (!FlowManager.isTransitioning && MultiplayerGameState.instance != null)
        {
           MultiplayerGameState.instance.OnGUI();
        }
        
    }

    /// <summary>
    /// Normal and ScriptedAnimation both switch to Free. Free switches back to Normal, and if
    /// tryTeleport is set the player body is first moved 2.5 units below the free camera's
    /// position.
    /// </summary>
    private void ToggleFreeCameraMode(bool tryTeleport)
    {
        switch (freeCameraMode)
        {
            case FreeCameraMode.Normal:
            case FreeCameraMode.ScriptedAnimation:
                SetFreeCameraMode(FreeCameraMode.Free);
                break;
            case FreeCameraMode.Free:
                if (tryTeleport)
                    Player.instance.fpcontroller.m_Rigidbody.transform.position = Player.instance.cam.transform.position + new Vector3(0, -2.5f, 0);
                SetFreeCameraMode(FreeCameraMode.Normal);
                break;
        }
    }

    public void SetFreeCameraMode(FreeCameraMode newMode)
    {
        // This reads the old mode before the assignment below. Any switch away from
        // ScriptedAnimation, including setting it again, stops every assigned animator.
        if (freeCameraMode == FreeCameraMode.ScriptedAnimation) // Stop animations when we switch off the mode
        {
            for (int i = 0; i < preScriptedSequences.Length; i++)
            {
                if (preScriptedSequences[i] != null)
                {
                    if (preScriptedSequences[i].cameraAnimator != null)
                        preScriptedSequences[i].cameraAnimator.Stop();
                }
            }
        }

        freeCameraMode = newMode;
        // The UI camera and the outline pre-pass camera run only in Normal mode. Free and
        // ScriptedAnimation both turn them off.
        Player.instance.uiCamera.gameObject.SetActive(newMode == FreeCameraMode.Normal);
        Player.instance.outlinePrePassCam.enabled = (newMode == FreeCameraMode.Normal);
    }

    private void FindAllScrollRects()
    {
        // Takes a snapshot of the ScrollRects loaded when this is called. ScrollRects created
        // later are not included until it is called again.
        scrollRects = FindObjectsOfType<ScrollRect>();
        for (int i = 0; i < scrollRects.Length; i++)
        {
            if (scrollRects[i] == null)
                Debug.Log("Found Null");
        }
    }
    private void SetAllScrollRects(ScrollRectMode scrollRectMode)
    {
        for (int i = 0; i < scrollRects.Length; i++)
        {
            if (scrollRects[i] != null)
                scrollRects[i].enabled = !(scrollRectMode == ScrollRectMode.DisableAll);
        }
    }

    // ================================================ UI | Console methods

    public bool IsCheatConsoleOpen
    {
        get;
        private set;
    }

    private const string HISTORY_DELIMITER = "|~|";
    private const string HISTORY_PREFS_KEY = "cheatsHistory";
    private const string TERMINAL_FIRST_USE_PREFS_KEY = "terminalUsedBefore";

    private void CheatsTerminal_OnOpenessChanged(bool isOpen)
    {
        // The key marks the first opening ever, so "help" runs once per PlayerPrefs store, not
        // once per session.
        if (!PlayerPrefs.HasKey(TERMINAL_FIRST_USE_PREFS_KEY)) // terminal's first opening
        {
            Terminal.Shell.RunCommand("help");
            PlayerPrefs.SetInt(TERMINAL_FIRST_USE_PREFS_KEY, 1);
        }

        // InputHandler is told about every open and close, after the first-use check.
        IsCheatConsoleOpen = isOpen;
        InputHandler.instance.CheatConsoleOnVisibilityChanged(IsCheatConsoleOpen);
    }

    private void SaveTerminalHistoryToPlayerPrefs()
    {
        var historyEntries = Terminal.History.Entries;
        string toSave = "";

        // Walks backwards so the newest entry is saved first. With 25 entries, i runs from 24 down
        // to 5, giving 20 entries. With 3 entries, i runs from 2 down to 0. Each entry is followed
        // by the delimiter, so the string ends with one.
        for (int i = historyEntries.Count - 1; i >= Mathf.Max(historyEntries.Count - 20, 0); i--) // save last 20 entries
        {
            toSave += historyEntries[i] + HISTORY_DELIMITER;
        }

        PlayerPrefs.SetString(HISTORY_PREFS_KEY, toSave);
    }

    private void LoadTerminalHistoryFromPlayerPrefs()
    {
        // Because of the trailing delimiter, the last split element is empty. If the key is
        // missing, GetString returns "", which splits into a single empty element.
        string[] savedHistory = PlayerPrefs.GetString(HISTORY_PREFS_KEY).Split(HISTORY_DELIMITER);

        // The saved order is newest first, so walking backwards pushes the oldest entry first and
        // the newest last, which restores the original order. The empty trailing element is pushed
        // before all the others.
        for (int i = savedHistory.Length - 1; i >= 0; i--)
        {
            Terminal.History.Push(savedHistory[i]);
        }
    }

}
