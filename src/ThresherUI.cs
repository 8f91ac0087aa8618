/*
 * Runs the thresher machine menu. It binds the machine's input and output inventories and the
 * player's inventory into the shared inventoryMenus grids. Each frame it reads controller and
 * button input to move items, and it redraws the progress bar and the selected-slot text. Init
 * wires grid navigation once, Open links the player grid upward and opens the menu, and OnOpen
 * binds the inventories before a hard refresh. ThresherFilter decides which player items belong in
 * the input inventory. Items move through Inventory.TransferResourcesWithPlayer or a networked
 * TakeAllAction.
 */
using UnityEngine;
using Rewired;
using TMPro;
using Techtonica;
using Techtonica.UI;
using UnityEngine.UI;

public class ThresherUI : MachineMenuWithInventoryUI<ThresherInstance>
{
        /// <summary>
        /// Values are cast to int and used as inventory indices for inventoryMenus. The player
        /// inventory is -1 and NONE is -2, so only Output (0) and Input (1) name machine
        /// inventories.
        /// </summary>
        public enum ThresherInventoryIndices
    {
        NONE = -2,
        Player = -1,
        Output = 0,
        Input = 1,
    }

    // Runtime references
    InventoryUI playerInventoryUI;
    /// <summary>
    /// Cached in Init. Its downNavUI points at the player grid, and the player grid's upNavUI
    /// points back at it, which links controller navigation both ways.
    /// </summary>
    InventoryGridUI inputInventoryUI;

    [Space(10)]
    [SerializeField] UITransformFiller progressBarFill;

    [Space(10)]
    [SerializeField] TextMeshProUGUI selectedInfoText;
    [Space(10)]
    [SerializeField] TextMeshProUGUI producingText;

    // The resources we are currently pointing at in our inventories
    private ResourceStack selectedStack
    {
        // Returns an empty stack when no inventory is focused or the slot is missing, holds
        // nothing or is grayed out. Grayed slots therefore never count as a selection for
        // transfers or prompt amounts.
        get
        {
            if (currentInventoryUI != null)
            {
                InventoryResourceSlotUI curSlot = selectedSlot;
                if (curSlot != null && curSlot.hasResourceSet && !curSlot.grayedOut)
                {
                    return ResourceStack.CreateSimpleStack(curSlot.curResourceId, curSlot.resourceQuantity);
                }
            }
            return ResourceStack.CreateEmptyStack();
        }
    }
    private InventoryResourceSlotUI selectedSlot
    {
        get
        {
            return currentInventoryUI == null
                ? null
                : currentInventoryUI.GetSlot(selectedIndex);
        }
    }

    [Header("Button Prompts")]
    [SerializeField] ControllerInventoryButtonPrompts controllerButtonPrompts;
    [SerializeField] MKBInventoryButtonPrompts mkbInventoryButtonPrompts;

    public override MachineTypeEnum GetMachineEnumType()
    {
        return MachineTypeEnum.Thresher;
    }

    public override void ProcessInput()
    {
        // Input is ignored while the menu is closed, the machine reference is invalid or the menu
        // cannot receive input. Joystick navigation is processed before button presses.
        if (!isOpen || !_myMachineRef.IsValid() || !CanRecieveInput) return;

        ProcessJoystick();
        ProcessButtonPresses();
    }

    public override void SoftRefresh()
    {
        // The progress bar and grids update only while the menu is open, but prompt layouts and
        // the selected-item text update on every call.
        if (isOpen)
        {
            UpdateProgressBars();
            Refresh(false);
        }

        UpdateInventoryButtonPromptLayouts(controllerButtonPrompts, mkbInventoryButtonPrompts);

        Set();
    }

    public override void OnClose(bool closeCarouselUI = true)
    {
        base.OnClose(closeCarouselUI);
    }

    public override void OnOpen()
    {
        ref ThresherInstance thresher = ref _myMachineRef.Get();
        GenericMachineInstanceRef myRef = GetGenericMachineRef();

        // The machine inventories and the player inventory are bound before base.OnOpen runs. The
        // hard refresh afterwards redraws the grids with the newly bound contents.
        inventoryMenus.SetInventoryRef(ref thresher, myRef, (int)ThresherInventoryIndices.Input);
        inventoryMenus.SetInventoryRef(ref thresher, myRef, (int)ThresherInventoryIndices.Output);
        inventoryMenus.SetPlayerInventoryRef(myRef);

        controllerButtonPrompts.UpdatePrompts();
        mkbInventoryButtonPrompts.UpdatePrompts();
        base.OnOpen();

        Refresh(true);
    }

    private void ProcessButtonPresses()
    {
        if (!hasFocus || !isOpen || !_myMachineRef.IsValid()) { return; }

        if (InputHandler.instance.CloseMachineMenu)
        {
            Close();
            return;
        }

        // Take All Attempt
        ref ThresherInstance thresher = ref _myMachineRef.Get();
        // Take-all checks each resource type with an id of 0 or more on its own. If the player
        // inventory cannot take the full count of any one type, nothing is sent and an error sound
        // plays. Otherwise a single TakeAllAction naming this machine's instance id goes through
        // the network relay. The grids refresh in either case.
        if (InputHandler.instance.InventoryTakeAll)
        {
            ref Inventory outputInventory = ref thresher.GetOutputInventory();
            var resourceIds = outputInventory.GetAllResourceTypeIds();
            bool canTransferAll = true;
            foreach (int resId in resourceIds)
            {
                if (resId >= 0)
                {
                    int amt = outputInventory.GetResourceCount(resId);
                    if (!playerInventoryUI.inventory.CanAddResources(resId, amt))
                    {
                        canTransferAll = false;
                    }
                }
            }

            // Perform transfer
            if (canTransferAll)
            {
                Player.instance.audio.transferItems.PlayRandomClip();
                TakeAllAction takeThroughAction = new TakeAllAction() { info = new TakeAllInfo() { machineIDs = new uint[] { _myMachineRef.instanceId } } };
                NetworkMessageRelay.instance.SendNetworkAction(takeThroughAction);
            }
            else
            {
                Player.instance.audio.error.PlayRandomClip();
            }
            Refresh();
        }

        // Controller Interactions
        // Deposit
        if (FlowManager.instance.useController)
        {
            ResourceStack curStack = selectedStack;
            if (!curStack.isEmpty)
            {
                var inventoryTransferAction = InputHandler.instance.GetInventoryTransferAction;
                if (inventoryTransferAction != SlotTransferMode.None)
                {
                    // By default the transfer uses the focused inventory index and the raw
                    // selected index. A selection inside a machine inventory always ends in a hard
                    // refresh.
                    int transferInventoryIndex = selectedIndex;
                    int menuSetInventoryIndex = inventoryMenus.curInventoryIndex;
                    bool transferringToPlayer = menuSetInventoryIndex == (int)ThresherInventoryIndices.Player;
                    bool willRefreshAll = !transferringToPlayer;

                    // When the selection is in the player grid (index -1), the slot index is
                    // converted with GetAdjustedIndex. If ThresherFilter accepts the resource, the
                    // target becomes Input (1) and a hard refresh follows; otherwise the index
                    // stays -1 and only a soft refresh runs. Example: a threshable stack selected
                    // in the player grid goes to Input and is followed by Refresh(true).
                    if (transferringToPlayer)
                    {
                        // We're transferring from our machine inventories to player
                        curStack = selectedStack;
                        ResourceInfo resStack = curStack.info;
                        transferInventoryIndex = currentInventoryUI.GetAdjustedIndex(selectedIndex);

                        if (ThresherFilter(SaveState.GetIdForResInfo(resStack)))
                        {
                            menuSetInventoryIndex = (int)ThresherInventoryIndices.Input;
                            willRefreshAll = true;
                        }
                    }

                    // Execute Input
                    if (Inventory.TransferResourcesWithPlayer(_myMachineRef, transferringToPlayer, menuSetInventoryIndex, transferInventoryIndex, inventoryTransferAction, selectedStack) > 0)
                    {
                        Player.instance.audio.transferItems.PlayRandomClip();
                        if (transferringToPlayer)
                        {
                            // The id recorded comes from the stack read before the transfer,
                            // since the slot may be empty now.
                            depositedResources.Add(curStack.info.uniqueId);
                        }
                    }
                    else
                    {
                        Player.instance.audio.error.PlayRandomClip();
                    }

                    Refresh(willRefreshAll);
                }
            }
        }

    }

    private void ProcessJoystick()
    {
        if (!isOpen) { return; }
        inventoryMenus.UpdateJoystickInput();
    }

    protected override void Init()
    {
        // The filter is assigned before base.Init is called. The grid navigation links are set
        // before inventoryMenus.Init runs.
        _playerInvFilter = ThresherFilter;
        base.Init();

        //inventory extra stuff
        playerInventoryUI = inventoryMenus.GetUIForInventoryIndex((int)ThresherInventoryIndices.Player).ui;
        inputInventoryUI = inventoryMenus.GetUIForInventoryIndex((int)ThresherInventoryIndices.Input);

        inventoryMenus.GetUIForInventoryIndex((int)ThresherInventoryIndices.Output).downNavUI = playerInventoryUI.gridComponent;
        inputInventoryUI.downNavUI = playerInventoryUI.gridComponent;
        inventoryMenus.Init();
    }

    public override void Open(in MachineInstanceRef<ThresherInstance> thresher)
    {
        base.Open(in thresher);

        // The player grid's up link is set again on every open, just before that grid is
        // initialised with inventoryMenus.
        playerInventoryUI.gridComponent.upNavUI = inputInventoryUI;
        playerInventoryUI.gridComponent.Init(inventoryMenus);

        UIManager.instance.OpenMenu(this, true);
    }

    // Small helper functions to keep code a little cleaner
    public void Refresh(bool hardRefresh = false)
    {
        // The transfer prompts update only when an inventory is focused. The half-transfer amount
        // comes from whatever selectedStack currently returns.
        inventoryMenus.RefreshAll(hardRefresh);
        inventoryMenus.RefreshSelectionState();

        if (currentInventoryUI != null)
        {
            // Button Prompts
            controllerButtonPrompts.UpdateTransferAllText(currentInventoryUI.GetButtonText("Stack"));
            controllerButtonPrompts.UpdateTransferOneText(currentInventoryUI.GetButtonText("1"));
            int transferAmount = selectedStack.GetTransferAmount(SlotTransferMode.Half);
            controllerButtonPrompts.UpdateTransferHalfText(currentInventoryUI.GetButtonText(transferAmount));
            mkbInventoryButtonPrompts.UpdatePickUpDropPrompts(!MouseCursorBuffer.instance.uiStack.isEmpty);
        }
    }

    // Returns true if this thresher should claim this item from our inventory
    public bool ThresherFilter(int resId)
    {
        // Unknown ids return false. A resource that GameDefines reports as threshable (checked
        // with int.MaxValue as the amount) is claimed. Any other resource is claimed only when
        // this thresher uses fuel and the resource is a fuel.
        ResourceInfo resInfo = SaveState.GetResInfoFromId(resId);
        if (resInfo == null) { return false; }

        if (GameDefines.instance.IsResourceThreshable(resInfo.uniqueId, int.MaxValue))
        {
            return true;
        }

        ThresherInstance thresher = _myMachineRef.Get();
        return thresher.usesFuel && GameDefines.IsResIdFuel(resInfo.uniqueId);
    }

    /*
     * PROGRESS BAR
     */

    // Updates our progress bar
    private void UpdateProgressBars()
    {
        if(_myMachineRef.IsValid())
        {
            // The fill is copied straight from the machine's progress value. Nothing changes while
            // the reference is invalid.
            ref ThresherInstance thresher = ref _myMachineRef.Get();
            progressBarFill.fillAmount = thresher.progress;
        }
    }

    /*
     * OUTPUT DISPLAY
     */

    private void Set()
    {
        // Shows the translated name and count of the selected slot, or "(Empty)". The text is
        // dimmed to 0.3 alpha when the slot is grayed out or no slot is selected.
        if(selectedSlot != null)
        {
            if(selectedSlot.hasResourceSet)
            {
                selectedInfoText.SetLocFormatString("{0} x{1}",
                    LocsUtility.TranslateString(selectedSlot.resourceType.displayName),
                    selectedSlot.resourceQuantity);
            }
            else
            {
                selectedInfoText.SetLocFormatString("(Empty)");
            }
            selectedInfoText.alpha = selectedSlot.grayedOut ? .3f : 1f;
        }
        else
        {
            selectedInfoText.SetLocFormatString("(Empty)");
            selectedInfoText.alpha = .3f;
        }
    }

}
