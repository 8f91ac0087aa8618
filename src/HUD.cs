/*
 * Drives the player's heads-up display. It records which button-prompt sets are requested, and
 * each LateUpdate outside flow transitions recomputes prompt visibility, notification bar
 * visibility, optional multiplayer tick counters and an optional debug readout, then advances
 * pickup notifications. State comes in through public methods such as SetButtonSetVisible,
 * SetOverrideButtonSetVisible, the Flash warning methods and OnCollectResources, and prompt
 * requests only take effect on the next LateUpdate. ToggleHUD switches the whole UI by toggling
 * the UI camera and the in-world UI layer on the main camera.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HUD : MonoBehaviour
{
    // List of all keys
    public const string x_Craft = "X Button_Craft";
    public const string x_Sleep = "X Button_Sleep";
    public const string x_Take = "X Button_Take";
    public const string x_Open = "X Button_Open";
    public const string x_Inspect = "X Button_Inspect";
    public const string rightStickDown_SetHotkey = "RS_Press_Set Hotkey";
    public const string rt_Use = "Right Trigger_Use";
    public const string rt_TurnOn= "Right Trigger_Turn On";
    public const string rt_TurnOff = "Right Trigger_Turn Off";
    public const string constructionMode = "Construction Mode";
    public const string constructionModeErase = "Construction Mode_Erase";
    public const string constructionModeMassErase = "Construction Mode_MassErase";
    public const string moleMode = "Switch MOLE Modes";
    public const string pickaxe = "Pickaxe";
    public const string pickaxeResource = "Pickaxe_Resource";
    public const string omniseeker = "Omniseeker";
    public const string omniseeker_freqSelect = "Omniseeker_FreqSelect";
    public const string omniseeker_step = "Omniseeker_Step";
    public const string viewEraseable = "View Eraseable";
    public const string viewResourceTakeable = "View Resource Takeable";
    public const string viewGridObject = "View Grid Object";
    public const string resourceTakeMode = "Resource Take Mode";
    public const string rotate = "Rotate";
    public const string variations = "Variations";
    public const string changeVariant = "Change Variant";
    public const string eyedropperCopy = "Copy";
    public const string eyedropperPasteRecipe = "Paste Recipe";
    public const string eyedropperClearSchematic = "Copy - Clear Schematic";
    public const string eyedropperClearFilter = "Copy - Clear Filter";
    public const string eyedropperQuit = "Copy - Quit";
    public const string eyedropperBackToCopy = "Copy - Back to Copy";
    public const string replacerTool = "Replace";
    public const string replacerToolActive = "Replace - Active";
    public const string unhide = "Unhide";
    public const string hide = "Hide";

    public const string multiplaceCancel = "Multiplace Cancel";
    public const string conveyorBend = "Bend";
    public const string conveyorUndoBend = "Undo Bend";

    /// <summary>
    /// Holds the names of prompt sets currently requested visible. Being a HashSet, a name added
    /// twice is stored once and a single removal hides it. Lookups are exact and case-sensitive,
    /// unlike GetButtonMappingByName, which ignores case.
    /// </summary>
    private HashSet<string> activeButtonMappings = new HashSet<string>();

    [Header("Button Mappings")]
    [SerializeField]
    private CanvasGroup _buttonMappingCanvasGroup;
    [SerializeField]
    private CanvasGroup _underCursorButtonMappingCanvasGroup;
    [SerializeField]
    private ButtonMappingsUI _buttonMappingsUI;

    [SerializeField]
    private Image takeResourceIcon;
    [SerializeField]
    private Image mineResourceIcon;
    [SerializeField]
    [Tooltip("Overrides the Inspect button prompt with custome text")]
    private ButtonPromptUI overrideButtonPrompt;

    public CanvasGroup buttonMappingCanvasGroup
    {
        get { return _buttonMappingCanvasGroup; }
    }

    public CanvasGroup underCursorButtonMappingCanvasGroup
    {
        get { return _underCursorButtonMappingCanvasGroup; }
    }

    [Header("Misc")]
    [SerializeField]
    private CanvasGroup encumberenceWarning;
    [Space(10)]
    [SerializeField]
    private ConstructableCursorUI _constructableCursor;
    [SerializeField]
    private CursorDotUI _cursorDotUI;
    public CraftMenuReminder craftingReminder;
    [NonSerialized]
    public NotificationUI notificationBar;
    [Space(10)]
    [SerializeField]
    private AcquiredResourceNotifications acquiredResourceNotifications = new AcquiredResourceNotifications();

    public ConstructableCursorUI constructableCursor
    {
        get { return _constructableCursor; }
    }

    public CursorDotUI cursorDotUI
    {
        get { return _cursorDotUI; }
    }

    /// <summary>
    /// True while the UI camera's GameObject is active in the hierarchy, which is the state
    /// ToggleHUD flips.
    /// </summary>
    public bool isVisible
    {
        get { return Player.instance.uiCamera.gameObject.activeInHierarchy; }
    }

    /// <summary>
    /// The debug readout starts hidden; LateUpdate shows it only while the debug-coords cheat is
    /// on.
    /// </summary>
    private void Start()
    {
        WELVEREL_Utils.ToggleAlpha(debugCoordsCG, false);
    }

    public void Init(){

        notificationBar.InitMenuIcons();
    }

    public void RefreshButtonMappingVisibility()
    {
        // Because && binds tighter than ||, this reads: (no sets requested, or only Inspect, while
        // the toolbar is showing) or any menu open. With just x_Inspect active, no menu and the
        // toolbar visible, the main prompt group is hidden; with the toolbar hidden it is shown.
        bool isHidden = (activeButtonMappings.Count <= 0 || (activeButtonMappings.Count == 1 && activeButtonMappings.Contains(x_Inspect))) && !Player.instance.toolbar.IsToolbarHidden || UIManager.instance.anyMenuOpen;
        buttonMappingCanvasGroup.alpha = (isHidden) ? 0f : 1f;
        // The under-cursor group is shown only when Inspect is requested or the override prompt
        // object is active, and no menu is open.
        _underCursorButtonMappingCanvasGroup.alpha = !activeButtonMappings.Contains(x_Inspect) && !overrideButtonPrompt.gameObject.activeInHierarchy || UIManager.instance.anyMenuOpen ? 0f : 1f;
        // Each set toggles its own prompts by whether its name is in the requested set, separately
        // from the group alpha above.
        foreach (ButtonMappingSet bms in _buttonMappingsUI.buttonMappingSets)
        {
            bms.SetPromptsVisible(activeButtonMappings.Contains(bms.name));
        }
    }

    /// <summary>
    /// Does nothing when the HUD is already in the requested state, so repeated calls leave the
    /// cameras alone.
    /// </summary>
    public void ToggleHUD(bool isEnabled)
    {
        if (isVisible != isEnabled)
        {
            Player.instance.uiCamera.gameObject.SetActive(isEnabled);
            Player.instance.outlinePrePassCam.enabled = isEnabled;

            // The layer bit is ORed into the main camera's culling mask to draw in-world UI and
            // cleared with AND NOT to hide it; every other layer bit is left unchanged.
            int inWorldUIMask = LayerMask.GetMask("In World UI");
            if (isEnabled)
            {
                Player.instance.cam.cullingMask |= inWorldUIMask;
            }
            else
            {
                Player.instance.cam.cullingMask &= ~inWorldUIMask;
            }
        }
    }

    /// <summary>
    /// Smoothed frame time in seconds for the debug fps display; each frame it moves 10% of the way
    /// toward the latest deltaTime.
    /// </summary>
    private float avgFrameTime = 0.16f;

    void LateUpdate()
    {
        // During transitions nothing below runs, so prompts, notification bar, counters, debug
        // text and pickup streaks all keep their last state.
        if (FlowManager.isTransitioning)
        {
            return;
        }

        RefreshButtonMappingVisibility();

        // Tick counters need both the multiplayer menus flag and the debug cheat, and their text
        // is only rewritten while they are shown.
        bool showMultiplayerInfo = FlowManager.instance.showMultiplayerMenus && Player.instance.cheats.showMultiplayerDebugInfo;
        WELVEREL_Utils.ToggleAlpha(tickCounterCG, showMultiplayerInfo);

        // The notification bar hides behind menus, except when the carousel is open.
        bool notificationBarShouldBeVisible = !UIManager.instance.anyMenuOpen || UIManager.instance.carouselUI.isOpen;
        notificationBar.SetVisibility(notificationBarShouldBeVisible);

        if (showMultiplayerInfo)
        {
            syncTickCounter.text = $"Sync: {FactorySimManager.instance.lastSyncTick}";
            curtickCounter.text = $"Curr: {FactorySimManager.instance.targetTick}";
        }

        if (Player.instance.cheats.showDebugCoords)
        {

            // From 0.16 with a frame of 0.016 the average becomes 0.16 + (0.016 - 0.16) * 0.1 =
            // 0.1456, shown as round(1 / 0.1456) = 7 fps. A steady 0.02 s frame converges on 50
            // fps.
            avgFrameTime = Mathf.Lerp(avgFrameTime, Time.deltaTime, 0.1f);
            int fps = WELVEREL_Utils.RoundToInt(1.0f / avgFrameTime);


            FMOD.Studio.MEMORY_USAGE memUsage;
            FMODUnity.RuntimeManager.StudioSystem.getMemoryUsage(out memUsage);
            const int bytesPerMB = 1024 * 1024;
            // Sums FMOD's exclusive, inclusive and sample data byte figures and converts them to
            // whole megabytes by integer division. Anything under 1 MB truncates to 0, and the
            // memory line below is then left out.
            int totalFmodMem = (memUsage.exclusive + memUsage.inclusive + memUsage.sampledata) / bytesPerMB;

            WELVEREL_Utils.ToggleAlpha(debugCoordsCG, true);
            // The first line shows the player rigidbody position, crouch state and smoothed fps.
            string infoString = $"{Player.instance.fpcontroller.m_Rigidbody.transform.position}\ncrouch={Player.instance.fpcontroller.IsCrouching} {fps}fps";
            
            if (totalFmodMem > 0)
            {
                infoString += $"\nFMOD Memory: {totalFmodMem}MB";
            }

            Vector3Int voxCoord;
            // When the inspector hits a voxel, its type and integrity come from
            // PendingVoxelChanges' status for that coordinate. The line is skipped if the type
            // maps to no material.
            if (Player.instance.inspector.GetHitVoxelCoord(out voxCoord))
            {
                ModifiedCoordData modifiedCoordData = PendingVoxelChanges.instance.GetCoordStatus(in voxCoord);
                VoxelMaterial voxMat = VoxelManager.GetVoxMatFromBiomeIndex(in modifiedCoordData.curVoxType);
                if (voxMat != null)
                {
                    infoString += $"\n{voxMat.name}x{modifiedCoordData.integrity}@{voxCoord}";
                }
            }

            // Distance is the square root of the grid's squared distance to the camera, printed
            // with three decimals through the N3 format.
            if (Player.instance.interaction.TargetMachineRef.Verify())
            {
                GenericMachineInstanceRef targetMachine = Player.instance.interaction.TargetMachineRef;
                infoString +=
                    "\n" + targetMachine.MyBuilderInfo.name + ":"
                    + $" id={targetMachine.instanceId}."
                    + $" var={targetMachine.GetGridInfo().variationIndex}."
                    + $" player_distance={Mathf.Sqrt(targetMachine.GetGridInfo().GetSqrDistToPos(Player.instance.cam.transform.position)):N3}"
                    ;
            }

            // Frobbables report their stream data and scan data (NONE when absent), production
            // terminals report their config, and anything else reports its runtime type name.
            // Every case then appends the owning machine's name, or NONE.
            if (Player.instance.interaction.GetTargetInteractable() != null)
            {
                IInteractable interactable = Player.instance.interaction.GetTargetInteractable();
                if (interactable is Frobbable frobbable)
                {
                    infoString += $"\n{frobbable.streamData.name}. scanData={((frobbable.streamData.scannableData != null) ? frobbable.streamData.scannableData.name : "NONE")}.";
                }
                else if (interactable is ProductionTerminalCallbacks prodTerminal)
                {
                    infoString += $"\nPT: {prodTerminal.name}. config={prodTerminal.prodTerminalConfig.name}.";
                }
                else
                {
                    infoString += $"\n{interactable.GetType().Name}.";
                }

                infoString += " machine=" + (interactable.myMachineRef.Verify() ? interactable.myMachineRef.MyBuilderInfo.name : "NONE");
            }

            // The last line shows the build branch and changeset from GameDefines.
            infoString += $"\n{GameDefines.instance.sourceControlData.BuildBranch}@{GameDefines.instance.sourceControlData.BuildChangeset}";

            WELVEREL_Utils.SetTextIfChanged(coordsText, infoString);
        }
        else
        {
            // With the cheat off the readout is hidden, but its text is left as it was.
            WELVEREL_Utils.ToggleAlpha(debugCoordsCG, false);
        }

        // Runs on every non-transition frame, whether or not the debug readout is on.
        acquiredResourceNotifications.RefreshStreaks();
    }

    /// <summary>
    /// Only records the request; RefreshButtonMappingVisibility applies it on the next LateUpdate.
    /// Removing a name that isn't present does nothing.
    /// </summary>
    public void SetButtonSetVisible(string buttonMappingName, bool visible)
    {
        if (visible)
        {
            activeButtonMappings.Add(buttonMappingName);
        }
        else
        {
            activeButtonMappings.Remove(buttonMappingName);
        }
    }

    /// <summary>
    /// Searches linearly by set name, ignoring case with invariant culture. Returns the first
    /// matching set's default prompt, or null when no set has that name.
    /// </summary>
    public ButtonPromptUI GetButtonMappingByName(string buttonMappingName)
    {

        for (int i = 0, ci = _buttonMappingsUI.buttonMappingSets.Count; i < ci; i++)
        {
            if (_buttonMappingsUI.buttonMappingSets[i].name.Equals(buttonMappingName, StringComparison.InvariantCultureIgnoreCase))
            {
                return _buttonMappingsUI.buttonMappingSets[i].GetDefaultPrompt();
            }
        }
        return null;
    }

    /// <summary>
    /// An empty or omitted text keeps the override name set last. The prompt is refreshed only when
    /// showing, before it is activated. Its active state also keeps the under-cursor prompt group
    /// visible in RefreshButtonMappingVisibility.
    /// </summary>
    public void SetOverrideButtonSetVisible(bool visible, string overrideText = "")
    {
        if (!string.IsNullOrEmpty(overrideText))
        {
            overrideButtonPrompt.overrideName = overrideText;
        }
        if (visible)
        {
            overrideButtonPrompt.UpdatePrompt();
        }
        WELVEREL_Utils.ToggleActive(overrideButtonPrompt.gameObject, visible);
    }

    public void SetTakeResourceIcon(Sprite newIcon)
    {
        takeResourceIcon.sprite = newIcon;
    }

    public void SetMineResourceIcon(Sprite newIcon)
    {
        mineResourceIcon.sprite = newIcon;
    }

    public void FlashInventoryFull(){
        UIManager.instance.systemLog.FlashWarning(WarningSystemMessage.WarningType.InventoryFull);
    }

    public void FlashNeedStrongerTool(){
        UIManager.instance.systemLog.FlashWarning(WarningSystemMessage.WarningType.StrongerToolRequired);
    }

    public void FlashProtectedArea(){
        UIManager.instance.systemLog.FlashWarning(WarningSystemMessage.WarningType.ProtectedArea);
    }

    public void FlashNeedScanner()
    {
        UIManager.instance.systemLog.FlashWarning(WarningSystemMessage.WarningType.NeedScanner);
    }

    public void SetEncumberedWarning(bool isEncumbered){
        WELVEREL_Utils.ToggleAlpha(encumberenceWarning, isEncumbered);
    }

    /// <summary>
    /// Pickups made while any menu is open are dropped rather than queued; count defaults to 1.
    /// </summary>
    public void OnCollectResources(ResourceInfo info, int count = 1){
        if (!UIManager.instance.anyMenuOpen)
        {
            acquiredResourceNotifications.OnCollectResource(info, count);
        }
    }


    /// <summary>
    /// Coroutine that clears an Animator trigger 0.3 seconds later in scaled time, so a slowed or
    /// zero timescale delays the reset.
    /// </summary>
    private IEnumerator ResetTrigger(Animator anim, string triggerName)
	{
		yield return new WaitForSeconds(0.3f);
		anim.ResetTrigger(triggerName);
	}

	public MultiplayerGamesHUD MultiplayerGames
	{
		get
		{
			return this.multiplayerGamesHUD;
		}
	}

	[SerializeField]
	private MultiplayerGamesHUD multiplayerGamesHUD;

	/// <summary>
	/// Enables only the vehicle Canvas component; its GameObject's active state is not touched.
	/// </summary>
	public void OnEnterVehicle()
	{
		this.personalVehicleCanvas.enabled = true;
	}

	public void OnExitVehicle()
	{
		this.personalVehicleCanvas.enabled = false;
	}

	[Space(10f)]
	[SerializeField]
	private Canvas personalVehicleCanvas;

    /// <summary>
    /// Multiplayer tick readout, toggled and filled in LateUpdate from FactorySimManager's last
    /// sync tick and target tick.
    /// </summary>
    [Space(10)]
    [SerializeField]
    private CanvasGroup tickCounterCG;
    [SerializeField]
    private TextMeshProUGUI curtickCounter;
    [SerializeField]
    private TextMeshProUGUI syncTickCounter;

    /// <summary>
    /// Debug readout group and text, hidden in Start and driven by the showDebugCoords cheat in
    /// LateUpdate.
    /// </summary>
    [Space(10)]
    [SerializeField]
    private CanvasGroup debugCoordsCG;
    [SerializeField]
    private TextMeshProUGUI coordsText;
}
