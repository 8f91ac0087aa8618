/*
 * Builds the menu for a repairable elevator. The player deposits required resources into the
 * machine's single input inventory (index 0) and then triggers the repair. SoftRefresh runs the
 * per-frame display: inventories, the colored requirement list, the energy readout, gray-out
 * slots, status text and button state. It calls HardRefresh once whenever the machine's activation
 * flag changes. TryUpgrade sends a network action when CheckForRequiredResources passes.
 * Controller input goes through ProcessButtonPresses and mouse input through the dropbox and
 * upgrade button callbacks. Open binds the inventories before the menu is shown, and OnOpen then
 * refreshes and wires or disables the button.
 */
using System.Collections.Generic;
using Action = System.Action;
using UnityEngine;
using TMPro;
using Multiplayer.Actions.NetworkActions;

public class RepairableElevatorUI : MachineMenuWithInventoryUI<RepairableElevatorInstance>
{
    /// <summary>
    /// The values match inventoryMenus indices. Input is 0, the inventory index used in Init and
    /// Open.
    /// </summary>
    public enum RepairableElevatorInventoryIndices
    {
        NONE = INVENTORY_MENUS_NO_SELECTION,
        Player = INVENTORY_MENUS_PLAYER,
        Input = 0,
    }

    private InventoryUI playerInventoryUI;
    private InventoryUI inputInventoryUI;

    [Space(10)]
    [SerializeField] TextMeshProUGUI terminalStatusText;
    [SerializeField] TextMeshProUGUI upgradeResourceList;
    [SerializeField] TextMeshProUGUI powerText;
    [Space(10)]
    [SerializeField] ControllerInventoryButtonPrompts controllerBPs;
    [SerializeField] MKBInventoryButtonPrompts mkbBPs;
    [SerializeField] ButtonPromptUI controllerUpgradeStationBP;
    [Space(10)]
    [SerializeField] ProductionTerminalUpgradeButton mouseUpgradeButton;
    [Space(10)]
    [SerializeField] TextMeshProUGUI menuTitle;
    [Space(10)][Header("Terminal Inventory")]
    [SerializeField] MouseInteraction resourceDropbox;
    [SerializeField] CanvasGroup dropboxHighlight;
    [Space(10)]
    [SerializeField] List<GrayedOutInventoryItem> inputGrayedOut = new List<GrayedOutInventoryItem>();

    [Space(10)]
    [SerializeField] Color validColor = Color.green;
    [SerializeField] Color invalidColor = Color.red;

    /// <summary>
    /// Recomputed on every access from the serialized colors, and used inside rich-text color tags.
    /// </summary>
    string validHex => ColorUtility.ToHtmlStringRGB(validColor);
    string invalidHex => ColorUtility.ToHtmlStringRGB(invalidColor);

    /// <summary>
    /// The last beenActivated value seen by SoftRefresh. A mismatch triggers one HardRefresh.
    /// </summary>
    bool prevActivated = false;
    /// <summary>
    /// Set by TryUpgrade. While it is true, ProcessButtonPresses skips the upgrade branch once and
    /// clears it, so a submit held over consecutive calls cannot send two actions back to back.
    /// </summary>
    bool upgradedThisFrame = false;
    /// <summary>
    /// Cached by SoftRefresh so that ProcessJoystick can gate the controller highlight without
    /// re-checking the machine.
    /// </summary>
    bool canUpgradeStation = false;

    RepairableElevatorUI.RepairableElevatorInventoryIndices currentInventoryIndex => (RepairableElevatorUI.RepairableElevatorInventoryIndices)inventoryMenus.curInventoryIndex;
    InventoryResourceSlotUI selectedSlot => currentInventoryUI ? currentInventoryUI.GetSlot(selectedIndex) : null;
    /// <summary>
    /// Returns an empty stack when there is no current inventory UI or slot, or when the slot has
    /// no resource or is grayed out. Gray-out placeholders therefore never count as a selection.
    /// </summary>
    ResourceStack selectedStack
    {
        get
        {
            if (currentInventoryUI)
            {
                var slot = selectedSlot;

                if (slot && slot.hasResourceSet && !slot.grayedOut)
                {
                    return ResourceStack.CreateSimpleStack(slot.curResourceId, slot.resourceQuantity);
                }
            }

            return ResourceStack.CreateEmptyStack();
        }
    }

    /// <summary>
    /// Accepts a resource only while the machine is not activated and its type matches some entry
    /// in resourcesRequired. After activation every resource is rejected. This filter drives the
    /// player inventory view, the dropbox highlight and controller deposits.
    /// </summary>
    public bool RepairableElevatorFilter(int resId)
    {
        var resInfo = SaveState.GetResInfoFromId(resId);

        ref var machine = ref _myMachineRef.Get();

        if (machine.beenActivated) return false;

        foreach (var resourceData in machine.resourcesRequired)
        {
            if (resInfo == resourceData.resType)
            {
                return true;
            }
        }

        return false;
    }

    public override MachineTypeEnum GetMachineEnumType() => MachineTypeEnum.RepairableElevator;

    protected override void Init()
    {
        // These callbacks and the player filter are assigned before base.Init runs.
        _backdropHoverEnterAction = MouseHoverInventory;
        _backdropHoverExitAction = MouseExitHoverInventory;

        _playerInvFilter = RepairableElevatorFilter;
        
        base.Init();

        // The player UI and the input UI (index 0) are looked up after base.Init.
        playerInventoryUI = inventoryMenus.GetUIForInventoryIndex(INVENTORY_MENUS_PLAYER).ui;
        playerInventoryUI.SetAsPlayerInventory();

        // input inventory
        inputInventoryUI = inventoryMenus.GetUIForInventoryIndex(0).ui;
        
        // The dropbox shares the backdrop hover handlers. Its two click handlers come from
        // MakeClickBackdropFunction with the first flag set to true and false.
        resourceDropbox.SetCallbacks(MouseHoverInventory, MouseExitHoverInventory, InventoryGridUI.MakeClickBackdropFunction(GetGenericMachineRef, true, false), InventoryGridUI.MakeClickBackdropFunction(GetGenericMachineRef, false, false), null, null);

        // Pressing down from the input grid moves to the player grid. Open sets the reverse link.
        inputInventoryUI.gridComponent.downNavUI = playerInventoryUI.gridComponent;
        inputInventoryUI.gridComponent.Init(inventoryMenus);
    }

    //#########################QUERIES###########################
    public override void ProcessInput()
    {
        ProcessJoystick();
        ProcessButtonPresses();
    }

    public override void SoftRefresh()
    {
        // With an invalid machine ref, only the button-prompt layout update at the end runs.
        if (_myMachineRef.IsValid())
        {
            inventoryMenus.RefreshAll();
            inventoryMenus.RefreshSelectionState();

            ref var machine = ref _myMachineRef.Get();

            // Runs HardRefresh once when activation flips, so the button is disabled right after a
            // repair completes.
            if (prevActivated != machine.beenActivated)
            {
                HardRefresh();
            }

            // get the state of things
            var resRequired = machine.resourcesRequired;
            string potentialResources = "";

            // update text for resource requirements
            if (!machine.beenActivated)
            {
                // Example: a requirement with curCount 3 and targetCount 5 appends
                // "<color=#FF0000>name: 3/5 " with the default red. Each entry opens its own color
                // tag. Entries with a negative resInfoId are skipped.
                for (int i = 0; i < resRequired.Length; i++)
                {
                    machine.GetCurCount(i, out int resInfoId, out int curCount, out int targetCount);

                    if (resInfoId < 0) continue;

                    var checkColor = curCount >= targetCount ? validHex : invalidHex;

                    potentialResources += string.Format("<color=#{3}>{0}: {1}/{2} ", SaveState.GetResInfoFromId(resInfoId).displayName, curCount, targetCount, checkColor);
                }
            }

            // Example: targetEnergyRequirement 12400 gives a target of 12. curEnergyAvailable 7900
            // floors to 7, shown as "7/" over "12 MJ". Once the requirement is met, the current
            // value shows as the target, so it never reads higher.
            if (machine.targetEnergyRequirement > 0)
            {
                bool reqEnergyMet = machine.curEnergyAvailable >= machine.targetEnergyRequirement;
                string energyHex = reqEnergyMet ? validHex : invalidHex;
                int targetMJ = WELVEREL_Utils.RoundToInt(machine.targetEnergyRequirement / 1000f);
                int curMJ = reqEnergyMet ? targetMJ : WELVEREL_Utils.FloorToInt(machine.curEnergyAvailable / 1000f);
                WELVEREL_Utils.SetTextIfChanged(powerText, $"<color=#{energyHex}>{curMJ}/\n{targetMJ} MJ</color>");
            }
            else
            {
                WELVEREL_Utils.SetTextIfChanged(powerText, "");
            }

            // update upgrade button and controller BP
            canUpgradeStation = machine.CheckForRequiredResources();
            // The controller prompt is dimmed to 0.1 alpha rather than hidden when repair is not
            // possible.
            controllerUpgradeStationBP.SetAlpha(canUpgradeStation ? 1 : 0.1f);

            prevActivated = machine.beenActivated;
            // Update button colors based on canUpgrade

            mouseUpgradeButton.UpdateButtonForResourceGate(canUpgradeStation);

            WELVEREL_Utils.SetTextIfChanged(upgradeResourceList, potentialResources);

            for (int i = 0; i < resRequired.Length; i++)
            {
                machine.GetCurCount(i, out int resInfoId, out int curCount, out int _);

                // grays out missing resources
                if (curCount == 0 && resInfoId >= 0 && i < inputGrayedOut.Count)
                {
                    // Requirement i pairs with inputGrayedOut[i]. A requirement with none
                    // deposited marks its slot as grayed with the required resource. Requirements
                    // past the end of the list are skipped. This loop only sets items to grayed.
                    inputGrayedOut[i].Set(true, SaveState.GetResInfoFromId(resInfoId));
                }
            }

            // update status text
            if (machine.beenActivated)
            {
                // The status checks CheckForRequiredResources again instead of reusing
                // canUpgradeStation.
                WELVEREL_Utils.SetTextIfChanged(terminalStatusText, "[ maximum upgrade level ]");
            }
            else if (machine.CheckForRequiredResources())
            {
                WELVEREL_Utils.SetTextIfChanged(terminalStatusText, "[ repair available ]");
            }
            else 
            {
                WELVEREL_Utils.SetTextIfChanged(terminalStatusText, "[ missing resources ]");
            }

            // drop prompt
            mkbBPs.UpdatePickUpDropPrompts(!MouseCursorBuffer.instance.uiStack.isEmpty);
        }

        UpdateInventoryButtonPromptLayouts(controllerBPs, mkbBPs);
    }

    //\\\\\\\\\\\\\\\\\\\\\\\\\COMMANDS///////////////////////////
    public override void OnOpen()
    {
        // HardRefresh runs first so that the button color and state are current before its
        // callbacks are wired.
        base.OnOpen();
        HardRefresh();

        if (_myMachineRef.Get().beenActivated)
        {
            mouseUpgradeButton.DisableButton();
        }
        else
        {
            // An activated machine leaves the button disabled. Otherwise a click calls TryUpgrade.
            mouseUpgradeButton.SetClickCallback(() => TryUpgrade());
        }
    }

    public override void OnClose(bool closeCarouselUI = true)
    {
        base.OnClose(closeCarouselUI);
    }

    void ProcessJoystick()
    {
        if (isOpen)
        {
            // The controller highlight on the upgrade button is shown only when repair is possible
            // and an index of zero or above, such as Input, is selected.
            inventoryMenus.UpdateJoystickInput(false);

            if (FlowManager.instance.useController)
            {
                mouseUpgradeButton.ToggleHighlight(canUpgradeStation && inventoryMenus.curInventoryIndex >= 0);
            }
        }
    }

    void ProcessButtonPresses()
    {
        // Input is ignored while the menu is closed, the machine ref is invalid, or input is
        // blocked.
        if (!isOpen || !_myMachineRef.IsValid() || !CanRecieveInput) return;

        if (InputHandler.instance.CloseMachineMenu)
        {
            Close();
            return;
        }

        // In this branch the current index is Player, so transferFromPlayerInv is true. The
        // transfer runs only when the filter accepts the selected resource. Rejected items reach
        // the error log and sound.
        if (FlowManager.instance.useController && currentInventoryIndex == RepairableElevatorInventoryIndices.Player)
        {
            // deposit an input resource
            var selStack = selectedStack;
            if (!selStack.isEmpty)
            {
                var transferType = InputHandler.instance.GetInventoryTransferAction;

                if (transferType != SlotTransferMode.None)
                {
                    int fromInventoryIndex = selectedIndex;
                    int toInventoryIndex = (int)currentInventoryIndex;
                    bool transferFromPlayerInv = toInventoryIndex == INVENTORY_MENUS_PLAYER;
                    bool performTransfer = !transferFromPlayerInv;

                    if (transferFromPlayerInv)
                    {
                        selStack = selectedStack;
                        var resInfo = selStack.info;
                        // The source slot comes from GetAdjustedIndex applied to the selected UI
                        // index, not from the raw selection.
                        fromInventoryIndex = currentInventoryUI.GetAdjustedIndex(selectedIndex);
                        if (RepairableElevatorFilter(SaveState.GetIdForResInfo(resInfo)))
                        {
                            toInventoryIndex = 0;
                            performTransfer = true;
                        }
                    }

                    if (performTransfer)
                    {
                        // A result above zero counts as a transfer. Deposits from the player also
                        // record the resource's uniqueId in depositedResources.
                        if (Inventory.TransferResourcesWithPlayer(_myMachineRef, transferFromPlayerInv, toInventoryIndex, fromInventoryIndex, transferType, selectedStack) > 0)
                        {
                            Player.instance.audio.transferItems.PlayRandomClip(true);
                            
                            if (transferFromPlayerInv)
                            {
                                depositedResources.Add(selStack.info.uniqueId);
                            }
                        }
                        else
                        {
                            Player.instance.audio.error.PlayRandomClip(true);
                        }
                    }
                    else
                    {
                        Debug.LogError($"Invalid transfer to repairable elevator {_myMachineRef}");
                        Player.instance.audio.error.PlayRandomClip(true);
                    }
                }

                // Returns whenever a non-empty player stack is selected, so the same press cannot
                // also reach the upgrade branch below.
                return;
            }
        }

        // upgrade station
        if (FlowManager.instance.useController && currentInventoryIndex != RepairableElevatorInventoryIndices.Player && !upgradedThisFrame && InputHandler.instance.UISubmit)
        {
            // Any call that does not take this branch clears upgradedThisFrame.
            TryUpgrade();
        }
        else
        {
            upgradedThisFrame = false;
        }
    }

    //#########################EVENTS############################
    public override void Open(in MachineInstanceRef<RepairableElevatorInstance> elevatorRef)
    {
        // The player grid's up navigation and the inventory refs are set after base.Open and
        // before the menu is opened.
        base.Open(elevatorRef);

        playerInventoryUI.gridComponent.upNavUI = inputInventoryUI.gridComponent;
        playerInventoryUI.gridComponent.Init(inventoryMenus);
        
        var repairableElevatorRef = _myMachineRef.AsGeneric();
        // The generic ref and the instance are bound to inventory index 0 as the input inventory.
        ref var repairableElevator = ref _myMachineRef.Get();
        repairableElevator.GetInputInventory();

        inventoryMenus.SetPlayerInventoryRef(GetGenericMachineRef());
        inventoryMenus.SetInventoryRef(ref repairableElevator, repairableElevatorRef, 0);

        UIManager.instance.OpenMenu(this, true, true);
    }

    /// <summary>
    /// Called to force a complete rebuild of any machine data that might not require updating each frame
    /// </summary>
    public override void HardRefresh()
    {
        // With an invalid ref, the prompts and the player filter are still refreshed.
        if (_myMachineRef.IsValid())
        {
            ref var machine = ref _myMachineRef.Get();

            WELVEREL_Utils.SetTextIfChanged(menuTitle, machine.myConfig.displayName);

            inventoryMenus.RefreshAll(true);

            if (machine.beenActivated)
            {
                mouseUpgradeButton.DisableButton();
            }
            else
            {
                // Only the color and indicators are updated. Click wiring stays with OnOpen.
                mouseUpgradeButton.UpdateButtonForResourceGate(machine.CheckForRequiredResources());
            }
        }

        controllerBPs.UpdatePrompts();
        mkbBPs.UpdatePrompts();

        // Reapplies the elevator filter to the player inventory, so its result follows activation
        // changes.
        playerInventoryUI.RefreshWithFilter(true, RepairableElevatorFilter, true);
    }

    void TryUpgrade()
    {
        ref var machine = ref _myMachineRef.Get();

        // The requirement check runs locally before anything is sent. A failure only plays the
        // error sound.
        if (machine.CheckForRequiredResources())
        {
            // The action carries the machine's instance id, with unlockLevel taken from the
            // machine's interactionState. This method does not change the machine itself.
            var completeRepairElevatorAction = new CompleteRepairElevatorAction
            {
                info = new CompleteRepairElevatorInfo()
                {
                    machineId = _myMachineRef.instanceId,
                    unlockLevel = machine.interactionState,
                }
            };

            // send action
            NetworkMessageRelay.instance.SendNetworkAction(completeRepairElevatorAction);
            // Set right after sending, so the next ProcessButtonPresses pass skips the upgrade
            // branch.
            upgradedThisFrame = true;

            Player.instance.audio.productionTerminalTierUpgrade.PlayRandomClip(true);
        }
        else
        {
            // fail
            Player.instance.audio.error.PlayRandomClip(true);
        }
    }

    void MouseHoverInventory()
    {
        // Reacts only while the cursor holds a stack. The highlight shows whether the filter
        // accepts that stack.
        if (!MouseCursorBuffer.instance.uiStack.isEmpty)
        {
            WELVEREL_Utils.ToggleAlpha(dropboxHighlight, RepairableElevatorFilter(SaveState.GetIdForResInfo(MouseCursorBuffer.instance.uiStack.info)));
            // The upgrade button stops taking pointer input while a held stack is over the
            // dropbox, and the exit handler restores it.
            mouseUpgradeButton.ToggleInteraction(false);
        }
    }

    void MouseExitHoverInventory()
    {
        WELVEREL_Utils.ToggleAlpha(dropboxHighlight, false);
        mouseUpgradeButton.ToggleInteraction(true);
    }
}
