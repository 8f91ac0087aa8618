/*
 * Builds the menu for a resource gate. The player deposits the gate's required resources into its
 * input inventory (index 0) and then opens the gate. Each frame, SoftRefresh redraws the colored
 * requirement list, the gray-out slots, status text and button state. It runs HardRefresh once
 * when beenActivated changes. TryUpgrade checks requirements locally, sends
 * CompleteResourceGateAction, and sets upgradedThisFrame so the next controller pass cannot send
 * again. Open binds the inventories, and OnOpen refreshes and then wires or disables the mouse
 * button.
 */
using System.Collections.Generic;
using Action = System.Action;
using UnityEngine;
using TMPro;
using Multiplayer.Actions.NetworkActions;

public class ResourceGateUI : MachineMenuWithInventoryUI<ResourceGateInstance>
{
    /// <summary>
    /// Mirrors the inventoryMenus indices. Input is 0, the index bound in Init and Open.
    /// </summary>
    public enum ResourceGateInventoryIndices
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
    /// Both are rebuilt from the serialized colors on each access and inserted into rich-text color
    /// tags.
    /// </summary>
    string validHex => ColorUtility.ToHtmlStringRGB(validColor);
    string invalidHex => ColorUtility.ToHtmlStringRGB(invalidColor);

    /// <summary>
    /// Compared against beenActivated in SoftRefresh to trigger one HardRefresh per change.
    /// </summary>
    bool prevActivated = false;
    /// <summary>
    /// While this is true, the upgrade branch is skipped once and the flag is cleared, which limits
    /// a held submit to a single action.
    /// </summary>
    bool upgradedThisFrame = false;
    /// <summary>
    /// Written in SoftRefresh and read by ProcessJoystick for the controller highlight.
    /// </summary>
    bool canUpgradeStation = false;

    ResourceGateUI.ResourceGateInventoryIndices currentInventoryIndex => (ResourceGateUI.ResourceGateInventoryIndices)inventoryMenus.curInventoryIndex;
    InventoryResourceSlotUI selectedSlot => currentInventoryUI ? currentInventoryUI.GetSlot(selectedIndex) : null;
    /// <summary>
    /// Returns an empty stack when there is no inventory UI, slot or resource, or when the slot is
    /// grayed out.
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
    /// Accepts a resource only before activation and only if its type appears in resourcesRequired.
    /// The player inventory filter, the dropbox highlight and controller deposits all use it.
    /// </summary>
    public bool ResourceGateFilter(int resId)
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

    public override MachineTypeEnum GetMachineEnumType() => MachineTypeEnum.ResourceGate;

    protected override void Init()
    {
        // These handlers and the filter are set before base.Init.
        _backdropHoverEnterAction = MouseHoverInventory;
        _backdropHoverExitAction = MouseExitHoverInventory;

        _playerInvFilter = ResourceGateFilter;
        
        base.Init();

        playerInventoryUI = inventoryMenus.GetUIForInventoryIndex(INVENTORY_MENUS_PLAYER).ui;
        playerInventoryUI.SetAsPlayerInventory();

        // input inventory
        inputInventoryUI = inventoryMenus.GetUIForInventoryIndex(0).ui;

        // The dropbox shares the backdrop hover handlers. Its click handlers are built with the
        // first flag set to true and to false.
        resourceDropbox.SetCallbacks(MouseHoverInventory, MouseExitHoverInventory, InventoryGridUI.MakeClickBackdropFunction(GetGenericMachineRef, true, false), InventoryGridUI.MakeClickBackdropFunction(GetGenericMachineRef, false, false), null, null);

        // Down navigation goes from the input grid to the player grid. Open sets up the return
        // path.
        inputInventoryUI.gridComponent.downNavUI = playerInventoryUI.gridComponent;
        inputInventoryUI.gridComponent.Init(inventoryMenus);
    }

    //#########################QUERIES###########################
    public override void ProcessInput()
    {
        // The joystick runs before button presses, so selection state is current when presses are
        // read.
        ProcessJoystick();
        ProcessButtonPresses();
    }

    public override void SoftRefresh()
    {
        if (_myMachineRef.IsValid())
        {
            inventoryMenus.RefreshAll();
            inventoryMenus.RefreshSelectionState();

            ref var machine = ref _myMachineRef.Get();

            // A change in activation triggers HardRefresh, which disables the button once the gate
            // is open.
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
                // Example: requirement curCount 5 and targetCount 5 appends "<color=#00FF00>name:
                // 5/5 " with the default green. Every requirement entry is listed.
                for (int i = 0; i < resRequired.Length; i++)
                {
                    machine.GetCurCount(i, out int resInfoId, out int curCount, out int targetCount);

                    var checkColor = curCount >= targetCount ? validHex : invalidHex;
                    
                    potentialResources += string.Format("<color=#{3}>{0}: {1}/{2} ", SaveState.GetResInfoFromId(resInfoId).displayName, curCount, targetCount, checkColor);
                }
            }

            // update upgrade button and controller BP
            canUpgradeStation = machine.CheckForRequiredResources();
            // With requirements unmet, the prompt drops to 0.1 alpha.
            controllerUpgradeStationBP.SetAlpha(canUpgradeStation ? 1 : 0.1f);

            prevActivated = machine.beenActivated;
            // Update button colors based on canUpgrade

            mouseUpgradeButton.UpdateButtonForResourceGate(canUpgradeStation);

            WELVEREL_Utils.SetTextIfChanged(upgradeResourceList, potentialResources);

            for (int i = 0; i < resRequired.Length; i++)
            {
                machine.GetCurCount(i, out int resInfoId, out int curCount, out int _);

                // grays out missing resources
                if (curCount == 0 && i < inputGrayedOut.Count)
                {
                    // When nothing of requirement i has been deposited, inputGrayedOut[i] shows
                    // that resource grayed. Indices past the list are skipped.
                    inputGrayedOut[i].Set(true, SaveState.GetResInfoFromId(resInfoId));
                }
            }

            // update status text
            if (machine.beenActivated)
            {
                // Activation has priority. Otherwise the status comes from a second
                // CheckForRequiredResources call.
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

        // Runs even when the machine ref is invalid.
        UpdateInventoryButtonPromptLayouts(controllerBPs, mkbBPs);
    }

    //\\\\\\\\\\\\\\\\\\\\\\\\\COMMANDS///////////////////////////
    public override void OnOpen()
    {
        // HardRefresh runs before the button is wired, so its color is current.
        base.OnOpen();
        HardRefresh();

        if (_myMachineRef.Get().beenActivated)
        {
            mouseUpgradeButton.DisableButton();
        }
        else
        {
            // An open gate keeps the button disabled. Otherwise a click calls TryUpgrade.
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
            inventoryMenus.UpdateJoystickInput(false);

            if (FlowManager.instance.useController)
            {
                // The highlight shows only when the gate can open and an index of zero or above is
                // selected.
                mouseUpgradeButton.ToggleHighlight(canUpgradeStation && inventoryMenus.curInventoryIndex >= 0);
            }
        }
    }

    void ProcessButtonPresses()
    {
        // Nothing is processed while the menu is closed, the ref is invalid or input is blocked.
        if (!isOpen || !_myMachineRef.IsValid() || !CanRecieveInput) return;

        if (InputHandler.instance.CloseMachineMenu)
        {
            Close();
            return;
        }

        // The current index here is Player, so the transfer comes from the player and proceeds
        // only if ResourceGateFilter accepts the resource. Otherwise the error is logged with a
        // sound.
        if (FlowManager.instance.useController && currentInventoryIndex == ResourceGateInventoryIndices.Player)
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
                        fromInventoryIndex = currentInventoryUI.GetAdjustedIndex(selectedIndex);
                        if (ResourceGateFilter(SaveState.GetIdForResInfo(resInfo)))
                        {
                            toInventoryIndex = 0;
                            performTransfer = true;
                        }
                    }

                    if (performTransfer)
                    {
                        // A nonzero result counts as success, and the deposited resource's
                        // uniqueId is recorded.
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
                        Debug.LogError($"Invalid transfer to resource gate {_myMachineRef}");
                        Player.instance.audio.error.PlayRandomClip(true);
                    }
                }

                // Returns for any non-empty selected stack, so one press never deposits and opens
                // in the same pass.
                return;
            }
        }

        // upgrade station
        if (FlowManager.instance.useController && currentInventoryIndex != ResourceGateInventoryIndices.Player && !upgradedThisFrame && InputHandler.instance.UISubmit)
        {
            // A call that does not take this branch resets upgradedThisFrame.
            TryUpgrade();
        }
        else
        {
            upgradedThisFrame = false;
        }
    }

    //#########################EVENTS############################
    public override void Open(in MachineInstanceRef<ResourceGateInstance> resourceGate)
    {
        // Get is called on the incoming ref before base.Open, and its result is not kept.
        resourceGate.Get();
        base.Open(resourceGate);

        playerInventoryUI.gridComponent.upNavUI = inputInventoryUI.gridComponent;
        playerInventoryUI.gridComponent.Init(inventoryMenus);
        
        // After base.Open, the input inventory at index 0 and the player inventory are bound
        // before the menu opens.
        var resourceGateRef = _myMachineRef.AsGeneric();
        ref var resourceGateInstance = ref _myMachineRef.Get();
        resourceGateInstance.GetInputInventory();

        inventoryMenus.SetPlayerInventoryRef(GetGenericMachineRef());
        inventoryMenus.SetInventoryRef(ref resourceGateInstance, resourceGateRef, 0);

        UIManager.instance.OpenMenu(this, true, true);
    }

    /// <summary>
    /// Called to force a complete rebuild of any machine data that might not require updating each frame
    /// </summary>
    public override void HardRefresh()
    {
        // Prompts and the player filter refresh even without a valid ref.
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
                mouseUpgradeButton.UpdateButtonForResourceGate(machine.CheckForRequiredResources());
            }
        }

        controllerBPs.UpdatePrompts();
        mkbBPs.UpdatePrompts();

        // Reapplies ResourceGateFilter so the player inventory matches the gate's activation
        // state.
        playerInventoryUI.RefreshWithFilter(true, ResourceGateFilter, true);
    }

    void TryUpgrade()
    {
        ref var machine = ref _myMachineRef.Get();

        // Requirements are checked locally first. On failure only the error sound plays.
        if (machine.CheckForRequiredResources())
        {
            // Identifies the gate by instance id, with unlockLevel fixed at 1.
            var completeResourceGateAction = new CompleteResourceGateAction
            {
                info = new CompleteResourceGateInfo()
                {
                    machineId = _myMachineRef.instanceId,
                    unlockLevel = 1,
                }
            };

            NetworkMessageRelay.instance.SendNetworkAction(completeResourceGateAction);
            // Blocks the upgrade branch for the next ProcessButtonPresses pass.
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
        if (!MouseCursorBuffer.instance.uiStack.isEmpty)
        {
            // Highlights the dropbox only for held stacks that the filter accepts. Hovering with
            // an empty cursor changes nothing.
            WELVEREL_Utils.ToggleAlpha(dropboxHighlight, ResourceGateFilter(SaveState.GetIdForResInfo(MouseCursorBuffer.instance.uiStack.info)));
            mouseUpgradeButton.ToggleInteraction(false);
        }
    }

    void MouseExitHoverInventory()
    {
        // Leaving the dropbox clears the highlight and makes the upgrade button interactive again.
        WELVEREL_Utils.ToggleAlpha(dropboxHighlight, false);
        mouseUpgradeButton.ToggleInteraction(true);
    }
}
