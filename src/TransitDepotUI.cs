/*
 * Runs the transit depot menu. It binds the depot's input and output inventories and the player
 * inventory, and shows packing, unpacking and incoming batches, timings, capacity, speed, state
 * and power figures. It also handles controller transfers, take-all, sorting and renaming.
 * Open(newMachine, accessMachine) records which depot the menu was reached through, and the depot
 * inventories are interactable only while the shown depot is that one. Paging left or right
 * reopens the menu on the paired depot as a menu swap; the swap keeps the recorded access depot,
 * so the paired depot's grids turn gray and stop taking clicks. OnClose clears both the access
 * reference and the swap flag.
 */
using UnityEngine;
using Rewired;
using TMPro;
using Techtonica;
using Techtonica.UI;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TransitDepotUI : MachineMenuWithInventoryUI<TransitDepotInstance>
{
    /// <summary>
    /// Cast to int and used as indices into inventoryMenus. Here Input is 0 and Output is 1, the
    /// reverse of the thresher menu, and the player inventory is -1.
    /// </summary>
    public enum TransitDepotInventoryIndices
    {
        NONE = -2,
        Player = -1,
        Input = 0,
        Output = 1,
    }

    [Header("Inventories")]
    [SerializeField] CanvasGroup outputInventoryCanvasGroup;
    [SerializeField] CanvasGroup inputInventoryCanvasGroup;

    private InventoryUI inputInventoryUI;
    private InventoryUI playerInventoryUI;
    private InventoryUI outputInventoryUI;

    [Header("Info Slots")]
    [SerializeField] TransitSystemResourceSlotUI[] unpackingSlots;
    [SerializeField] TransitSystemResourceSlotUI[] packingSlots;
    [SerializeField] TransitSystemResourceSlotUI[] arrivingSlots;

    [Header("UI Elements")]
    [SerializeField] TextMeshProUGUI packingTimeText;
    [SerializeField] TextMeshProUGUI capacityText;
    [SerializeField] TextMeshProUGUI etaText;
    [SerializeField] TextMeshProUGUI inputInventoryCountText;
    [SerializeField] TextMeshProUGUI outputInventoryCountText;
    [SerializeField] TextMeshProUGUI speedText;
    [SerializeField] TextMeshProUGUI stateText;
    [SerializeField] TextMeshProUGUI spikeEnergyAvailableText;
    [SerializeField] TextMeshProUGUI spikeEnergyRequiredText;
    [SerializeField] CanvasGroup needPowerPrompt;

    [SerializeField] Button sortButton;

    [Space(10)]
    [SerializeField] ActiveStatus status;

    [SerializeField] NameInputField nameInputField;

    [Space(10)]
    [SerializeField] TextMeshProUGUI selectedInfoText;

    [Header("Button Prompts")]
    [SerializeField] ControllerInventoryButtonPrompts controllerButtonPrompts;
    [SerializeField] MKBInventoryButtonPrompts mkbButtonPrompts;
    [Space(10)]
    [SerializeField] ButtonPromptUI sortInventoryBPController;
    [SerializeField] ButtonPromptUI sortChestBPController;
    [SerializeField] ButtonPromptUI sortInventoryBPMouse;
    [SerializeField] ButtonPromptUI sortChestBPMouse;
    [Space(10)]
    [SerializeField] ButtonPromptUI grabDropStackBP;
    [SerializeField] ButtonPromptUI grabDrop1BP;
    [Space(10)]
    [SerializeField] GameObject[] nextStationBPs;

    // The depot through which this menu was accessed
    private GenericMachineInstanceRef accessedDepotRef = GenericMachineInstanceRef.INVALID_REFERENCE;

    // Should the UI allow interaction with the inventories?
    private bool canInteractWithInventories
    {
        // True only while the displayed depot equals the depot the menu was opened through.
        // Example: depot A opened through A gives true. After paging to its paired depot B, the
        // access reference is still A, so the result is false.
        get
        {
            return _myMachineRef.IsValid() &&
                accessedDepotRef.Equals(_myMachineRef);
        }
    }

    private ResourceStack selectedStack
    {
        get
        {
            if (currentInventoryUI != null)
            {
                InventoryResourceSlotUI curSlot = currentInventoryUI.GetSlot(selectedIndex);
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

    /// <summary>
    /// Indexes inventoryMenus.invs directly by enum value, so invs[1] is the output grid and
    /// invs[0] the input grid. The as-cast yields null if that entry is not an InventoryGridUI.
    /// </summary>
    private InventoryGridUI outputInventoryGridUI
    {
        get
        {
            return inventoryMenus.invs[(int)TransitDepotInventoryIndices.Output] as InventoryGridUI;
        }
    }

    private InventoryGridUI inputInventoryGridUI
    {
        get
        {
            return inventoryMenus.invs[(int)TransitDepotInventoryIndices.Input] as InventoryGridUI;
        }
    }

    protected override void Start()
    {
        base.Start();

        // Committing a name edit writes the text to the shown depot through SetDepotName.
        nameInputField.Input.onEndEdit.AddListener(SetDepotName);
    }

    public override MachineTypeEnum GetMachineEnumType()
    {
        return MachineTypeEnum.TransitDepot;
    }

    protected override void Init()
    {
        base.Init();

        playerInventoryUI = inventoryMenus.GetUIForInventoryIndex((int)TransitDepotInventoryIndices.Player).ui;
        outputInventoryUI = inventoryMenus.GetUIForInventoryIndex((int)TransitDepotInventoryIndices.Output).ui;
        inputInventoryUI = inventoryMenus.GetUIForInventoryIndex((int)TransitDepotInventoryIndices.Input).ui;

        sortButton.onClick.AddListener(OnSortButtonClick);

        // Both depot grids navigate left into the player grid. The player grid's matching right
        // link is set in Open.
        outputInventoryUI.gridComponent.leftNavUI = playerInventoryUI.gridComponent;
        inputInventoryUI.gridComponent.leftNavUI = playerInventoryUI.gridComponent;

        inventoryMenus.Init();
    }

    public void Refresh(bool hardRefresh = false)
    {
        // Nothing updates while the machine reference is invalid.
        if (!_myMachineRef.IsValid()) { return; }

        inventoryMenus.RefreshSelectionState();
        inventoryMenus.RefreshAll(hardRefresh);

        RefreshButtonPrompts();

        ref TransitDepotInstance inst = ref _myMachineRef.Get();

        // Re-toggle next station UI for paired depot
        foreach (var go in nextStationBPs)
        {
            WELVEREL_Utils.ToggleActive(go, inst.hasPair);
        }

        // Timing for packing AND unpacking
        float time = 0;
        // While a transition runs, its transitionTime is shown; otherwise the full duration of the
        // last action, packing or unpacking, is shown. The value is rounded and whole minutes are
        // removed, so only the seconds remainder appears. Example: 75.4 rounds to 75, mins is 1,
        // and the text reads "15s".
        if(inst.transitionTimeLeft > 0)
        {
            time = inst.transitionTime;
        }
        else
        {
            time = inst.lastActionWasPack ? inst.totalPackingDuration : inst.totalUnpackingDuration;
        }
        int secs = Mathf.RoundToInt(time);
        int mins = secs / 60;
        secs -= (mins * 60);
        packingTimeText.SetLocFormatString("{0}s", secs);

        // Capacity
        capacityText.SetTextIfChanged(inst.maxCapacity.ToString());

        // Depot-depot travel time
        secs = Mathf.RoundToInt(inst.GetIncomingBatchETA());
        // The incoming batch ETA is split the same way but shown as mm:ss. Example: 125.6 rounds
        // to 126, which gives 2 minutes and 6 seconds, shown as "02:06".
        mins = secs / 60;
        secs -= (mins * 60);
        etaText.SetTextIfChanged($"{mins:D2}:{secs:D2}");

        //Loaded display
        // Show locked output slots & batches
        outputInventoryGridUI.lockedSlots.Clear();
        // The locked set is rebuilt on every refresh. Every output slot is unlocked first. Each
        // entry in lockedSlotAmountsForPacking is then locked on screen if its slot number lies
        // inside the slot list. The grid's lockedSlots list receives every slot number, in range
        // or not.
        foreach (var slotUI in outputInventoryUI.inventorySlots)
        {
            ((TransitSystemResourceSlotUI)slotUI).SetLocked(false);
        }
        foreach (var lockedSlot in inst.lockedSlotAmountsForPacking)
        {
            if (lockedSlot.slotNum >= 0 && lockedSlot.slotNum < outputInventoryUI.inventorySlots.Count)
            {
                ((TransitSystemResourceSlotUI)outputInventoryUI.inventorySlots[lockedSlot.slotNum]).SetLocked(true);
            }
            outputInventoryGridUI.lockedSlots.Add(lockedSlot.slotNum);
        }

        // The packing batch passes 0 remaining, so its last load entry is the one in progress. The
        // unpacking batch passes the queued type count as remaining. The incoming batch uses the
        // defaults, so it starts at entry 0 with no partial fill. A negative batch index clears
        // the slots.
        SetOrClearBatchLoadSlots(in inst, ref inst.packingBatch, ref packingSlots, 0, inst.curNumPacked);
        SetOrClearBatchLoadSlots(in inst, inst.curBatchUnpackIndex, ref unpackingSlots, inst.queuedUnpackingTypeDurations.Count, inst.curNumUnpacked);
        SetOrClearBatchLoadSlots(in inst, inst.closestIncomingBatchIndex, ref arrivingSlots); // Show closest incoming batch

        // Status display
        status.SetActive(inst.isOn);

        // Input/Output Counts
        ref Inventory inputInv = ref inputInventoryUI.inventory;
        // Occupied slots are the total minus the empty ones. Example: 24 slots with 18 empty show
        // "6/24".
        int occupiedSlots = inputInv.numSlots - inputInv.GetNumberOfEmptySlots();
        inputInventoryCountText.SetLocFormatString("{0}/{1}", occupiedSlots, inputInv.numSlots);

        ref Inventory outputInv = ref outputInventoryUI.inventory;
        occupiedSlots = outputInv.numSlots - outputInv.GetNumberOfEmptySlots();
        outputInventoryCountText.SetLocFormatString("{0}/{1}", occupiedSlots, outputInv.numSlots);

        // Speed
        speedText.SetTextIfChanged($"{(inst.lastActionWasPack ? inst.GetPackingSpeed() : inst.GetUnpackingSpeed()):0.00}");

        // State
        if(inst.transitionTimeLeft > 0)
        {
            stateText.SetLocFormatString("[Cycling...]");
        }
        else if(inst.packingTimeLeftForCurType > 0)
        {
            stateText.SetLocFormatString("[Packing...]");
        }
        else if(inst.unpackingTimeLeftForCurType > 0)
        {
            stateText.SetLocFormatString("[Unpacking...]");
        }
        else
        {
            stateText.SetLocFormatString("[Idle...]");
        }

        // Spike request prompts
        spikeEnergyRequiredText.SetLocFormatString("{0:0.#} MJ", inst._myDef.runtimeSettings.packingEnergyCost * GameState.instance.railRunSpikeUsageMultiplier * .001);
        float powerReserves = 0;
        PowerNetwork net = PowerNetwork.GetNetwork(inst.powerInfo.powerNetwork);
        if (net != null)
        {
            powerReserves = net._totalAccumEnergy;
        }
        spikeEnergyAvailableText.SetLocFormatString("{0:0.#} MJ", powerReserves * .001f);

        // Disabled state
        WELVEREL_Utils.ToggleAlpha(needPowerPrompt, inst.powerInfo.spikeRequest > 0 && !inst.spikeRequestMadeLastFrame);

        SetSelectedSlotText();

        // The name field is overwritten only on a hard refresh, so soft refreshes leave its
        // current text alone.
        if(hardRefresh)
        {
            SetPlayerName(inst);
        }

        // Signal order of control schemes used (this must be done last).
        UpdateInventoryButtonPromptLayouts(controllerButtonPrompts, mkbButtonPrompts);
    }

    private void SetPlayerName(TransitDepotInstance inst)
    {
        nameInputField.Name = inst.playerSetName;
    }

    private void RefreshButtonPrompts()
    {
        controllerButtonPrompts.UpdatePrompts();
        // Transfer prompts appear only when a usable stack is selected. The sort prompts switch
        // between the player and depot versions depending on whether the focused grid is the
        // player inventory.
        controllerButtonPrompts.ToggleAllTransferPrompts(!selectedStack.isEmpty);

        mkbButtonPrompts.UpdatePrompts();
        mkbButtonPrompts.UpdatePickUpDropPrompts(!MouseCursorBuffer.instance.uiStack.isEmpty);
        if (currentInventoryUI != null)
        {
            // Used to display player and chest sort properly
            bool isPlayerInventory = currentInventoryUI.ui == playerInventoryUI;
            sortChestBPController.gameObject.SetActive(!isPlayerInventory);
            sortInventoryBPController.gameObject.SetActive(isPlayerInventory);
            sortChestBPMouse.gameObject.SetActive(!isPlayerInventory);
            sortInventoryBPMouse.gameObject.SetActive(isPlayerInventory);

            // Used to display the stack count correctly
            controllerButtonPrompts.UpdateTransferAllText(currentInventoryUI.GetButtonText("Stack"));
            controllerButtonPrompts.UpdateTransferOneText(currentInventoryUI.GetButtonText(1));
            int transferAmount = selectedStack.GetTransferAmount(SlotTransferMode.Half);
            controllerButtonPrompts.UpdateTransferHalfText(currentInventoryUI.GetButtonText(transferAmount));
        }
    }

    public override void SoftRefresh()
    {
        Refresh(false);
    }

    public override void HardRefresh()
    {
        Refresh(true);
    }

    /*
     * Logic when transitioning between two transit depot UIs within our range.
     */
    private bool _isMenuSwap = false;

    public void Open(in MachineInstanceRef<TransitDepotInstance> newMachine, in GenericMachineInstanceRef accessMachine)
    {
        // Records the depot used to reach this menu and clears the swap flag, so opening this way
        // always ends in a hard refresh.
        accessedDepotRef = accessMachine;
        _isMenuSwap = false;
        Open(in newMachine);
    }
    public override void Open(in MachineInstanceRef<TransitDepotInstance> newMachine)
    {
        // The player grid's right link and Init run after base.Open. The depot and player
        // inventories are then bound to the current machine before the menu is opened.
        base.Open(in newMachine);

        playerInventoryUI.gridComponent.rightNavUI = inputInventoryUI.gridComponent;
        playerInventoryUI.gridComponent.Init(inventoryMenus);

        // Commit reference.
        GenericMachineInstanceRef myRef = _myMachineRef.AsGeneric();
        ref TransitDepotInstance myInst = ref _myMachineRef.Get();
        inventoryMenus.SetInventoryRef(ref myInst, myRef, (int)TransitDepotInventoryIndices.Input);
        inventoryMenus.SetInventoryRef(ref myInst, myRef, (int)TransitDepotInventoryIndices.Output);
        inventoryMenus.SetPlayerInventoryRef(myRef); // Player's inventory.

        UIManager.instance.OpenMenu(this, true);

        // If we couldn't get a particular access, default to our own menu
        if (!accessedDepotRef.IsValid())
        {
            accessedDepotRef = _myMachineRef.AsGeneric();
        }

        bool interactable = canInteractWithInventories;

        // Inventory interactions.
        outputInventoryGridUI.ui.grayOutAll = !interactable;
        WELVEREL_Utils.ToggleRaycasts(outputInventoryCanvasGroup, interactable);

        inputInventoryGridUI.ui.grayOutAll = !interactable;
        WELVEREL_Utils.ToggleRaycasts(inputInventoryCanvasGroup, interactable);

        if (!interactable)
        {
            menuBackdrop.SetCallbacks(null, null, MouseCursorBuffer.instance.TryCancel, MouseCursorBuffer.instance.TryCancel, null, null);
        }

        // Initial refresh.
        if (!_isMenuSwap)
        {
            HardRefresh();
            return;
        }

        _isMenuSwap = false;
        SoftRefresh();
        SetPlayerName(myInst);
    }

    public override void OnClose(bool closeCarouselUI = true)
    {
        base.OnClose(closeCarouselUI);
        // With the access reference cleared, the next Open that has no access depot falls back to
        // the shown one.
        accessedDepotRef = GenericMachineInstanceRef.INVALID_REFERENCE;
        nameInputField.ResetFocus();

        _isMenuSwap = false;
    }

    private void SetOrClearBatchLoadSlots(in TransitDepotInstance inst, int batchIndex, ref TransitSystemResourceSlotUI[] slots, int numRemaining = -1, int numProcessed = 0)
    {
        // A negative index clears the slots instead of indexing into myBatches.
        if (batchIndex < 0)
        {
            ClearSlots(ref slots);
            return;
        }

        SetOrClearBatchLoadSlots(in inst, ref inst.myBatches[batchIndex], ref slots, numRemaining, numProcessed);
    }

    private void ClearSlots(ref TransitSystemResourceSlotUI[] slots)
    {
        for (int i = 0; i < slots.Length; ++i)
        {
            slots[i].Clear();
            slots[i].SetFill(0);
        }
    }

    private void SetOrClearBatchLoadSlots(in TransitDepotInstance inst, ref TransitBatchInstance batch, ref TransitSystemResourceSlotUI[] slots, int numRemaining = -1, int numProcessed = 0)
    {
        if (!batch.isActive)
        {
            ClearSlots(ref slots);
            return;
        }

        ref var batchData = ref batch.currentLoad;
        var numTypes = batchData.Length;

        // startIndex marks the load entry in progress: numTypes - numRemaining - 1 when
        // numRemaining is 0 or more, otherwise 0. Entries before it show full, it shows
        // numProcessed / count, and later entries show empty. Slots are rotated so that this entry
        // lands in slot 0. Example: 3 types, 1 remaining and 5 of 20 processed give startIndex 1.
        // Entry 0 goes to slot 2 with fill 1, entry 1 to slot 0 with fill 0.25, and entry 2 to
        // slot 1 with fill 0.
        var startIndex = numRemaining >= 0 ? (numTypes - numRemaining - 1) : 0;
        for (int i = 0; i < slots.Length; ++i)
        {
            // Show batch info
            if (i < numTypes)
            {
                var slot = slots[(i + numTypes - startIndex) % numTypes];
                slot.Set(SaveState.GetResInfoFromId(batchData[i].typeId), batchData[i].count);

                // The count check prevents a division by zero. A zero-count entry at startIndex
                // falls to the else branch and shows an empty fill.
                if(i == startIndex && batchData[i].count > 0)
                {
                    float fillPercent = (float)numProcessed / batchData[i].count;
                    slot.SetFill(fillPercent);
                }
                else
                {
                    slot.SetFill(i<startIndex ? 1f : 0f);
                }
            }
            // Clear Empty Slots
            else
            {
                slots[i].Clear();
                slots[i].SetFill(0);
            }
        }
    }

    private void SetSelectedSlotText()
    {
        // Shows the translated name and count of the selected slot, or "(Empty)". The text is
        // dimmed to 0.3 alpha for a grayed-out slot or when no slot is selected.
        if (selectedSlot != null)
        {
            if (selectedSlot.hasResourceSet)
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

    private void OnSortButtonClick()
    {
        // The sort button always sorts the player inventory, whichever grid is focused.
        playerInventoryUI.gridComponent.SortCommand();
    }

    #region Input Processing

    public override void ProcessInput()
    {
        // ProcessJoystick checks focus and open state itself. ProcessButtons checks open state,
        // machine validity and input readiness.
        ProcessJoystick();
        ProcessButtons();
    }

    private void ProcessJoystick()
    {
        if (!hasFocus || !isOpen) { return; }
        inventoryMenus.UpdateJoystickInput();
    }

    private void ProcessButtons()
    {
        if (!isOpen || !_myMachineRef.IsValid() || !CanRecieveInput)
        {
            return;
        }

        if (InputHandler.instance.CloseMachineMenu)
        {
            Close();
            return;
        }

        // Take All Attempt
        if (InputHandler.instance.InventoryTakeAll && canInteractWithInventories)
        {
            ref TransitDepotInstance thresher = ref _myMachineRef.Get();
            ref Inventory playerInventory = ref playerInventoryUI.inventory;

            bool canTransferAny = false;
            bool cantAddAnyDepotResources = false;

            ref Inventory outputInventory = ref thresher.GetOutputInventory();
            var resourceIds = outputInventory.GetAllResourceTypeIds();
            foreach (int resId in resourceIds)
            {
                if (resId >= 0)
                {
                    int amt = outputInventory.GetResourceCount(resId);
                    if (playerInventory.CanAddResources(resId, amt))
                    {
                        canTransferAny = true;
                    }
                    else
                    {
                        cantAddAnyDepotResources = true;
                    }
                }
            }

            // Only bother checking input if output is clear
            if (!cantAddAnyDepotResources)
            {
                resourceIds.Clear();
                resourceIds = thresher.GetInputInventory().GetAllResourceTypeIds();
                foreach (int resId in resourceIds)
                {
                    if (resId >= 0)
                    {
                        int amt = thresher.GetInputInventory().GetResourceCount(resId);
                        if (playerInventory.CanAddResources(resId, amt))
                        {
                            canTransferAny = true;
                        }
                        else
                        {
                            cantAddAnyDepotResources = true;
                        }
                    }
                }
            }

            // Perform transfer
            if (cantAddAnyDepotResources)
            {
                Player.instance.audio.error.PlayRandomClip();
            }
            else if (canTransferAny)
            {
                Player.instance.audio.transferItems.PlayRandomClip();
                TakeAllAction takeThroughAction = new TakeAllAction() { info = new TakeAllInfo() { machineIDs = new uint[] { _myMachineRef.instanceId } } };
                NetworkMessageRelay.instance.SendNetworkAction(takeThroughAction);
            }
        }

        // Controller Interactions
        if (InputHandler.instance.input.GetButtonDown(133) && canInteractWithInventories)
        {
            currentInventoryUI.SortCommand();
        }

        if(FlowManager.instance.useController && currentInventoryUI.ui.HasInventory())
        {     
            // Deposit
            ResourceStack curStack = selectedStack;
            if (!curStack.isEmpty && canInteractWithInventories)
            {
                int curInventoryIndex = currentInventoryUI.inventoryIndex;

                // Do not let us drag resources off of the locked output slots
                if(curInventoryIndex == (int)TransitDepotInventoryIndices.Output)
                {
                    foreach (var lockedSlot in _myMachineRef.Get().lockedSlotAmountsForPacking)
                    {
                        if (lockedSlot.slotNum == selectedIndex)
                        {
                            return;
                        }
                    }
                }
                
                // A negative index means the selection is in the player inventory. The target then
                // becomes the Output inventory (1), and the flag passed to
                // TransferResourcesWithPlayer is true.
                bool isPlayerInventory = curInventoryIndex < 0;
                if(isPlayerInventory)
                {
                    // Set to static "receive input stack" if we're transferring from player inventory
                    curInventoryIndex = (int)TransitDepotInventoryIndices.Output;
                }

                var inventoryTransferAction = InputHandler.instance.GetInventoryTransferAction;
                if (inventoryTransferAction != SlotTransferMode.None)
                {
                    Inventory.TransferResourcesWithPlayer(_myMachineRef, isPlayerInventory, curInventoryIndex, selectedIndex, inventoryTransferAction, selectedStack);
                }
            }
        }

        // Depot swapping
        if(InputHandler.instance.UIPageRight || InputHandler.instance.UIPageLeft)
        {
            // Paging in either direction opens the paired depot. SwapDepotFocus does nothing when
            // that reference is invalid.
            ref TransitDepotInstance inst = ref _myMachineRef.Get();
            SwapDepotFocus(in inst.pairedDepot);
        }
    }

    private void SwapDepotFocus(in MachineInstanceRef<TransitDepotInstance> newDepotFocus)
    {
        if (!newDepotFocus.IsValid())
        {
            return;
        }

        // The flag is set before calling the single-argument Open, which keeps accessedDepotRef.
        // The paired depot therefore opens non-interactable unless it is the access depot, and it
        // is refreshed softly.
        _isMenuSwap = true;
        Open(in newDepotFocus);
    }

    #endregion Input Processing

    #region Name

    private void SetDepotName(string setName)
    {
        // The name is written only while the reference is valid. An edit committed after the
        // reference becomes invalid is dropped.
        if(_myMachineRef.IsValid())
        {
            _myMachineRef.Get().playerSetName = setName;
        }
    }

    #endregion Name
}
