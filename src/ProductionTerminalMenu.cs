/*
 * Runs the production terminal's menu: the player inventory sits below the terminal's input
 * inventory, a text list shows each required resource's current and target counts, and an upgrade
 * button or controller prompt sends the upgrade. Open binds the terminal's primary, and Init wires
 * grid navigation, the player-inventory filter and the drop box's mouse callbacks. OnOpen
 * hard-refreshes and hooks the button to TryUpgrade. SoftRefresh redraws counts, energy and
 * prompts, and falls back to HardRefresh when the terminal's interactionState changes. Controller
 * input moves accepted items from the player into the input inventory or triggers TryUpgrade,
 * which sends a network action and plays the celebration.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class ProductionTerminalMenu : MachineMenuWithInventoryUI<ProductionTerminalInstance>
{
    /// <summary>
    /// Named views of inventoryMenus.curInventoryIndex; Input is the terminal inventory bound in
    /// Open.
    /// </summary>
    public enum ProductionTerminalInventoryIndices
    {
        NONE = INVENTORY_MENUS_NO_SELECTION,
        Player = INVENTORY_MENUS_PLAYER,
        Input = 0
    }

    private const string TERMINAL_TITLE_LOC_HASH = "E7BCCA83AC80068DC02FF85D1256D4C3F5F6F87922EB6ED96C478CB39E7294BB";

    private const string RESOURCE_LOC_HASH = "E1E940A77042125E28DD900095741F2EBCFEA0E59B67B3A66A698A12D1792159";

    private const string ENERGY_RESOURCE_LOC_HASH = "452C7B6D5F63EC51D5705ACB55121FEAA21A97FE341895272DEFFA02BD94BDEF";

    private InventoryUI playerInventoryUI;

    private InventoryUI inputInventoryUI;

    [Space(10f)]
    [SerializeField]
    private List<GrayedOutInventoryItem> inputGrayedOut = new List<GrayedOutInventoryItem>();

    [Space(10f)]
    [SerializeField]
    private TextMeshProUGUI upgradeResourceList;

    [Space(10f)]
    [SerializeField]
    private ControllerInventoryButtonPrompts controllerBPs;

    [SerializeField]
    private MKBInventoryButtonPrompts mkbBPs;

    [SerializeField]
    private ButtonPromptUI controllerUpgradeStationBP;

    [Space(10f)]
    [SerializeField]
    private ProductionTerminalUpgradeButton mouseUpgradeButton;

    [SerializeField]
    private GameObject closeButton;

    [Space(10f)]
    [SerializeField]
    private TextMeshProUGUI menuTitle;

    [SerializeField]
    private TextMeshProUGUI energyAvailable;

    [SerializeField]
    private TextMeshProUGUI energyRequired;

    [SerializeField]
    private TextMeshProUGUI rewardMessageTMPro;

    [Space(10f)]
    [SerializeField]
    private ProductionTerminalDefinition popupTriggerTerminal;

    [Space(10f)]
    [SerializeField]
    private ProductionTerminalCelebration celebration;

    [Space(10f)]
    [SerializeField]
    [Header("Terminal Inventory")]
    private MouseInteraction resourceDropbox;

    [SerializeField]
    private CanvasGroup dropboxHighlight;

    [Space(10f)]
    [SerializeField]
    private Color validColor = Color.green;

    [SerializeField]
    private Color invalidColor = Color.red;

    /// <summary>
    /// Holds interactionState as of the last SoftRefresh; starting at -1 makes the first
    /// SoftRefresh also run HardRefresh, unless the state is itself -1.
    /// </summary>
    private int prevUpgrade = -1;

    /// <summary>
    /// Set by a successful TryUpgrade, so the next pass of ProcessButtonPresses clears it instead
    /// of accepting another controller submit.
    /// </summary>
    private bool upgradedThisFrame;

    /// <summary>
    /// Cached CheckForRequiredResources result from SoftRefresh, also read every frame by
    /// ProcessJoystick.
    /// </summary>
    private bool canUpgradeStation;

    /// <summary>
    /// Hex without a leading '#', for example Color.green gives "00FF00"; it is recomputed on each
    /// access, so inspector color changes take effect.
    /// </summary>
    private string validHex => ColorUtility.ToHtmlStringRGB(validColor);

    private string invalidHex => ColorUtility.ToHtmlStringRGB(invalidColor);

    private ProductionTerminalInventoryIndices currentInventoryIndex => (ProductionTerminalInventoryIndices)inventoryMenus.curInventoryIndex;

    private InventoryResourceSlotUI selectedSlot
    {
        get
        {
            if (currentInventoryUI != null)
            {
                return currentInventoryUI.GetSlot(selectedIndex);
            }
            return null;
        }
    }

    private ResourceStack selectedStack
    {
        get
        {
            if (currentInventoryUI != null)
            {
                InventoryResourceSlotUI inventoryResourceSlotUI = selectedSlot;
                if (inventoryResourceSlotUI != null && inventoryResourceSlotUI.hasResourceSet && !inventoryResourceSlotUI.grayedOut)
                {
                    return ResourceStack.CreateSimpleStack(inventoryResourceSlotUI.curResourceId, inventoryResourceSlotUI.resourceQuantity);
                }
            }
            return ResourceStack.CreateEmptyStack();
        }
    }

    /// <summary>
    /// Accepts nothing when the terminal has manual feeding disabled; otherwise a resource passes
    /// only when its info equals (==) the resType of one of the terminal's current requirements.
    /// </summary>
    public bool ProductionTerminalFilter(int resId)
    {
        ref ProductionTerminalInstance terminal = ref _myMachineRef.Get();
        if (terminal.myConfig.disableManualFeeding)
        {
            return false;
        }
        ResourceInfo resInfoFromId = SaveState.GetResInfoFromId(resId);
        ProductionTerminalDefinition.ResourceRequirementData[] resourcesRequired = terminal.resourcesRequired;
        foreach (ProductionTerminalDefinition.ResourceRequirementData resourceRequirementData in resourcesRequired)
        {
            if (resInfoFromId == resourceRequirementData.resType)
            {
                return true;
            }
        }
        return false;
    }

    public override MachineTypeEnum GetMachineEnumType()
    {
        return MachineTypeEnum.ProductionTerminal;
    }

    protected override void Start()
    {
        base.Start();
    }

    /// <summary>
    /// The hover actions and the filter are assigned before base.Init so they are in place during
    /// that call.
    /// </summary>
    protected override void Init()
    {
        _backdropHoverEnterAction = MouseHoverInventory;
        _backdropHoverExitAction = MouseExitHoverInventory;
        _playerInvFilter = ProductionTerminalFilter;
        base.Init();
        playerInventoryUI = inventoryMenus.GetUIForInventoryIndex(INVENTORY_MENUS_PLAYER).ui;
        inputInventoryUI = inventoryMenus.GetUIForInventoryIndex(0).ui;
        // The drop box reuses the backdrop hover handlers; both click handlers receive
        // GetGenericMachineRef as a method rather than its current value, and they differ only in
        // left versus right click.
        resourceDropbox.SetCallbacks(MouseHoverInventory, MouseExitHoverInventory, InventoryGridUI.MakeClickBackdropFunction(GetGenericMachineRef, true), InventoryGridUI.MakeClickBackdropFunction(GetGenericMachineRef, isLeftClick: false));
        // Pressing down from the input grid moves to the player grid; Open sets the link back up.
        inputInventoryUI.gridComponent.downNavUI = playerInventoryUI.gridComponent;
        inputInventoryUI.gridComponent.Init(inventoryMenus);
    }

    /// <summary>
    /// No open or focus checks here: ProcessJoystick needs only isOpen, and ProcessButtonPresses
    /// checks for itself.
    /// </summary>
    public override void ProcessInput()
    {
        ProcessJoystick();
        ProcessButtonPresses();
    }

    public override void SoftRefresh()
    {
        // With an invalid machine ref, only the prompt layout update at the end runs.
        if (_myMachineRef.IsValid())
        {
            inventoryMenus.RefreshAll();
            inventoryMenus.RefreshSelectionState();
            // A change of interactionState (repair or upgrade applied) rebuilds the title,
            // inventories and button through HardRefresh.
            if (prevUpgrade != _myMachineRef.Get().interactionState)
            {
                HardRefresh();
            }
            ref ProductionTerminalInstance terminal = ref _myMachineRef.Get();
            ProductionTerminalDefinition.ResourceRequirementData[] resourcesRequired = terminal.resourcesRequired;
            string resourceText = "";
            // Builds one formatted entry per requirement, separated by spaces; entries whose
            // resource id is negative are skipped.
            for (int i = 0; i < resourcesRequired.Length; i++)
            {
                terminal.GetCurCount(i, out var resId, out var curCount, out var targetCount);
                if (resId < 0)
                {
                    continue;
                }
                // For example, 40 of 50 uses invalidHex and 50 of 50 uses validHex; the translated
                // pattern receives the name, current count, target count and color hex in that
                // order.
                string colorHex = ((curCount >= targetCount) ? validHex : invalidHex);
                resourceText += string.Format(LocsUtility.TranslateStringFromHash(RESOURCE_LOC_HASH), LocsUtility.TranslateString(SaveState.GetResInfoFromId(resId).displayName, null), curCount, targetCount, colorHex);
                resourceText += " ";
            }
            canUpgradeStation = terminal.CheckForRequiredResources();
            // The energy line is blanked when the terminal needs no energy.
            if (terminal.targetEnergyRequirement <= 0f)
            {
                WELVEREL_Utils.SetTextIfChanged(energyAvailable, "");
            }
            else
            {
                // Energy turns red only when the upgrade is blocked and available energy is below
                // the requirement; both values are divided by 1000 before rounding, so 3000 of
                // 5000 shows as 3 and 5.
                string arg = ((!canUpgradeStation && terminal.curEnergyAvailable < terminal.targetEnergyRequirement) ? invalidHex : validHex);
                WELVEREL_Utils.SetLocFormatString(energyAvailable, LocsUtility.TranslateStringFromHash(ENERGY_RESOURCE_LOC_HASH), WELVEREL_Utils.RoundToInt(terminal.curEnergyAvailable / 1000f), WELVEREL_Utils.RoundToInt(terminal.targetEnergyRequirement / 1000f), arg);
            }
            prevUpgrade = terminal.interactionState;
            mouseUpgradeButton.UpdateButton(canUpgradeStation, prevUpgrade, terminal.myConfig);
            // The controller prompt is bright only when the upgrade is possible and focus is off
            // the player grid, which matches the submit rule in ProcessButtonPresses.
            controllerUpgradeStationBP.SetAlpha((canUpgradeStation && currentInventoryIndex != ProductionTerminalInventoryIndices.Player) ? 1f : 0.1f);
            // An interactionState of 0 labels the prompt as a repair; any other state uses the
            // upgrade text.
            controllerUpgradeStationBP.SetPromptText((prevUpgrade == 0) ? "Repair Terminal" : "Upgrade Terminal T{0} -> T{1}");
            WELVEREL_Utils.SetTextIfChanged(upgradeResourceList, resourceText);
            for (int j = 0; j < resourcesRequired.Length; j++)
            {
                terminal.GetCurCount(j, out var resId2, out var curCount2, out var _);
                // Requirements with nothing delivered gray out their matching item; the count
                // check keeps extra requirements from indexing past the list.
                if (curCount2 == 0 && j < inputGrayedOut.Count)
                {
                    inputGrayedOut[j].Set(state: true, SaveState.GetResInfoFromId(resId2));
                }
            }
            mkbBPs.UpdatePickUpDropPrompts(!MouseCursorBuffer.instance.uiStack.isEmpty);
        }
        // Runs even when the machine ref is invalid.
        UpdateInventoryButtonPromptLayouts(controllerBPs, mkbBPs);
    }

    public override void OnOpen()
    {
        // HardRefresh runs after the base open so the title, inventories and button reflect the
        // bound terminal.
        base.OnOpen();
        HardRefresh();
        // At max level the mouse button is disabled and gets no callback; otherwise a click calls
        // TryUpgrade, which checks the resources again.
        if (_myMachineRef.Get().atMaxUpgradeLevel)
        {
            mouseUpgradeButton.DisableButton();
        }
        else
        {
            mouseUpgradeButton.SetClickCallback(delegate
            {
                TryUpgrade();
            });
        }
    }

    public override void Close()
    {
        base.Close();
        // Stops the celebration animation and particles, including any still playing from an
        // upgrade, when the menu closes.
        celebration.Stop();
    }

    public override void OnClose(bool closeCarouselUI = true)
    {
        base.OnClose(closeCarouselUI);
    }

    private void ProcessJoystick()
    {
        // Needs only isOpen, unlike ProcessButtonPresses, which also checks the machine ref and
        // CanRecieveInput.
        if (isOpen)
        {
            inventoryMenus.UpdateJoystickInput();
            if (FlowManager.instance.useController)
            {
                bool canUpgrade = canUpgradeStation && currentInventoryIndex != ProductionTerminalInventoryIndices.Player;
                controllerUpgradeStationBP.SetAlpha(canUpgrade ? 1f : 0.1f);
                // With a controller the mouse upgrade button is also highlighted whenever the
                // controller could upgrade.
                mouseUpgradeButton.ToggleHighlight(canUpgrade);
            }
        }
    }

    private void ProcessButtonPresses()
    {
        if (!isOpen || !_myMachineRef.IsValid() || !CanRecieveInput)
        {
            return;
        }
        // Closing takes priority over transfers and upgrades on the same frame.
        if (InputHandler.instance.CloseMachineMenu)
        {
            Close();
        }
        else if (FlowManager.instance.useController && currentInventoryIndex == ProductionTerminalInventoryIndices.Player)
        {
            // Reached with a controller while the player grid has focus; a non-empty selection
            // either transfers or fails, then the method returns so the same press can't also
            // upgrade.
            ResourceStack resourceStack = selectedStack;
            if (!resourceStack.isEmpty)
            {
                SlotTransferMode slotTransferMode = InputHandler.instance.GetInventoryTransferAction;
                if (slotTransferMode != SlotTransferMode.None)
                {
                    int slotIndex = selectedIndex;
                    int inventoryIndex = (int)currentInventoryIndex;
                    // fromPlayer is always true in this branch because of the focus check above,
                    // so canTransfer starts false and only the filter can enable it.
                    bool fromPlayer = inventoryIndex == INVENTORY_MENUS_PLAYER;
                    bool canTransfer = !fromPlayer;
                    if (fromPlayer)
                    {
                        resourceStack = selectedStack;
                        ResourceInfo info = resourceStack.info;
                        slotIndex = currentInventoryUI.GetAdjustedIndex(selectedIndex);
                        // Accepted items are redirected to the terminal's input inventory (index
                        // 0), using the player grid's adjusted slot index.
                        if (ProductionTerminalFilter(SaveState.GetIdForResInfo(info)))
                        {
                            inventoryIndex = 0;
                            canTransfer = true;
                        }
                    }
                    if (canTransfer)
                    {
                        IMachineInstanceRef machine = _myMachineRef;
                        bool isSource = fromPlayer;
                        int sourceIndex = inventoryIndex;
                        int targetSlotIndex = slotIndex;
                        SlotTransferMode transferMode = slotTransferMode;
                        resourceStack = selectedStack;
                        // A count above zero means something moved; only then is the deposited
                        // resource id recorded, taken from the slot after the transfer.
                        if (Inventory.TransferResourcesWithPlayer(machine, isSource, sourceIndex, targetSlotIndex, transferMode, in resourceStack) > 0)
                        {
                            Player.instance.audio.transferItems.PlayRandomClip(true);
                            if (fromPlayer)
                            {
                                resourceStack = selectedStack;
                                depositedResources.Add(resourceStack.info.uniqueId);
                            }
                        }
                        else
                        {
                            Player.instance.audio.error.PlayRandomClip(true);
                        }
                    }
                    else
                    {
                        // A selected item that the filter rejects cannot be fed to the terminal,
                        // so it logs and plays the error sound.
                        Debug.LogError("Invalid transfer to prod terminal");
                        Player.instance.audio.error.PlayRandomClip(true);
                    }
                }
                return;
            }
        }
        // Submit upgrades only with a controller and focus off the player grid. When the previous
        // pass upgraded, this pass clears the flag instead, so one press cannot upgrade on two
        // consecutive passes.
        if (FlowManager.instance.useController && currentInventoryIndex != ProductionTerminalInventoryIndices.Player && !upgradedThisFrame && InputHandler.instance.UISubmit)
        {
            TryUpgrade();
        }
        else
        {
            upgradedThisFrame = false;
        }
    }

    public override void Open(in MachineInstanceRef<ProductionTerminalInstance> prodTerminal)
    {
        // base.Open receives the terminal's primary rather than the instance passed in, and the
        // inventory refs below are read back from _myMachineRef after that call.
        ref ProductionTerminalInstance terminal = ref prodTerminal.Get();
        base.Open(in terminal.primary);
        // Pressing up from the player grid returns to the input grid.
        playerInventoryUI.gridComponent.upNavUI = inputInventoryUI.gridComponent;
        playerInventoryUI.gridComponent.Init(inventoryMenus);
        GenericMachineInstanceRef genericMachineInstanceRef = _myMachineRef.AsGeneric();
        ref ProductionTerminalInstance primaryTerminal = ref _myMachineRef.Get();
        primaryTerminal.GetInputInventory();
        inventoryMenus.SetPlayerInventoryRef(GetGenericMachineRef());
        inventoryMenus.SetInventoryRef(ref primaryTerminal, genericMachineInstanceRef, (int)ProductionTerminalInventoryIndices.Input);
        UIManager.instance.OpenMenu(this);
    }

    /// <summary>
    /// Rebuilds the title, inventories and upgrade button from the terminal; the prompt,
    /// close-button and filtered player-inventory updates run even when the machine ref is invalid.
    /// </summary>
    public override void HardRefresh()
    {
        if (_myMachineRef.IsValid())
        {
            ref ProductionTerminalInstance terminal = ref _myMachineRef.Get();
            WELVEREL_Utils.SetLocFormatString(menuTitle, LocsUtility.TranslateStringFromHash(TERMINAL_TITLE_LOC_HASH), terminal.myConfig.displayName);
            int interactionState = terminal.interactionState;
            inventoryMenus.RefreshAll(true);
            if (terminal.atMaxUpgradeLevel)
            {
                mouseUpgradeButton.DisableButton();
            }
            else
            {
                bool isEnabled = terminal.CheckForRequiredResources();
                mouseUpgradeButton.UpdateButton(isEnabled, interactionState, terminal.myConfig);
            }
        }
        controllerBPs.UpdatePrompts();
        mkbBPs.UpdatePrompts();
        // The close button is shown only when no controller is in use.
        closeButton.SetActive(!FlowManager.instance.useController);
        playerInventoryUI.RefreshWithFilter(true, ProductionTerminalFilter);
    }

    /// <summary>
    /// Resources are checked locally before sending; the action carries the current
    /// interactionState as unlockLevel, and the sound and celebration play at once without waiting
    /// for any network reply.
    /// </summary>
    private void TryUpgrade()
    {
        ref ProductionTerminalInstance terminal = ref _myMachineRef.Get();
        if (terminal.CheckForRequiredResources())
        {
            UpgradeProductionTerminalAction action = new UpgradeProductionTerminalAction
            {
                info = new UpgradeProductionTerminalInfo
                {
                    machineId = _myMachineRef.instanceId,
                    unlockLevel = terminal.interactionState
                }
            };
            NetworkMessageRelay.instance.SendNetworkAction(action);
            upgradedThisFrame = true;
            Player.instance.audio.productionTerminalTierUpgrade.PlayRandomClip(true);
            celebration.PlayCelebration();
        }
        else
        {
            Player.instance.audio.error.PlayRandomClip(true);
        }
    }

    /// <summary>
    /// Acts only while the cursor holds a stack: the drop box highlight shows whether the terminal
    /// accepts it, and the upgrade button stops taking clicks during the hover.
    /// </summary>
    private void MouseHoverInventory()
    {
        if (!MouseCursorBuffer.instance.uiStack.isEmpty)
        {
            WELVEREL_Utils.ToggleAlpha(dropboxHighlight, ProductionTerminalFilter(SaveState.GetIdForResInfo(MouseCursorBuffer.instance.uiStack.info)));
            mouseUpgradeButton.ToggleInteraction(interactionOn: false);
        }
    }

    /// <summary>
    /// Always hides the highlight and re-enables the upgrade button, even when the hover changed
    /// nothing.
    /// </summary>
    private void MouseExitHoverInventory()
    {
        WELVEREL_Utils.ToggleAlpha(dropboxHighlight, visible: false);
        mouseUpgradeButton.ToggleInteraction(interactionOn: true);
    }

    /// <summary>
    /// Opens a fixed web address in the platform's overlay.
    /// </summary>
    public void OpenDiscordRoleLink()
    {
        Platform.mgr.OpenWebOverlay("https://forms.example/role-request");
    }
}
