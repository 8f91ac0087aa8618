/*
 * Drives the planter's machine menu: it shows the planter's output inventory above a player
 * inventory that only lists seeds whose planter recipe is known, mirrors each plant slot into a
 * row of slot widgets, and captions the focused slot. Init wires the two grids' navigation and the
 * filter once, while Open and OnOpen bind them to a specific planter. Refresh redraws everything
 * from that planter's state. Each frame ProcessInput handles joystick navigation and button
 * presses. Take-all, harvesting and controller transfers go out as network actions or inventory
 * transfers and are followed by a Refresh.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class PlanterUI : MachineMenuWithInventoryUI<PlanterInstance>
{
    /// <summary>
    /// Values match the inventory indices used with inventoryMenus: Init looks up -1 for the player
    /// grid and 0 for the output grid, and OnOpen binds the planter's inventory as Output.
    /// </summary>
    public enum PlanterInventoryIndices
    {
        NONE = -2,
        Player = -1,
        Output = 0
    }

    [SerializeField]
    private List<PlanterSlotUI> plantSlots = new List<PlanterSlotUI>();

    [Space(10f)]
    private InventoryUI playerInventoryUI;

    private InventoryGridUI outputInventoryUI;

    private Vector2Int selectedCoords = new Vector2Int(0, 0);

    [Space(10f)]
    [SerializeField]
    private TextMeshProUGUI selectedInfoText;

    [Header("Button Prompts")]
    [SerializeField]
    private ControllerInventoryButtonPrompts controllerButtonPrompts;

    [SerializeField]
    private MKBInventoryButtonPrompts mkbButtonPrompts;

    /// <summary>
    /// A negative index means focus is on the player grid (Player -1) or on nothing (NONE -2); the
    /// output grid is 0.
    /// </summary>
    private bool isOnPlayerInventory => inventoryMenus.curInventoryIndex < 0;

    /// <summary>
    /// Copies the focused slot's resource id and quantity into a plain stack; missing, empty and
    /// grayed-out slots all give an empty stack, which makes the controller transfer path return
    /// early.
    /// </summary>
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
    /// Null when no inventory grid currently has focus.
    /// </summary>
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

    public override MachineTypeEnum GetMachineEnumType()
    {
        return MachineTypeEnum.Planter;
    }

    protected override void Init()
    {
        // Assigned before calling base.Init so the filter is already in place during that call.
        _playerInvFilter = PlanterFilter;
        base.Init();
        playerInventoryUI = inventoryMenus.GetUIForInventoryIndex(-1).ui;
        outputInventoryUI = inventoryMenus.GetUIForInventoryIndex(0);
        // Pressing down from the output grid moves to the player grid; the reverse link is set
        // again on each Open.
        outputInventoryUI.downNavUI = playerInventoryUI.gridComponent;
        outputInventoryUI.Init(inventoryMenus);
    }

    public override void Open(in MachineInstanceRef<PlanterInstance> planter)
    {
        base.Open(in planter);
        selectedCoords.x = 0;
        // Pressing up from the player grid returns to the output grid.
        playerInventoryUI.gridComponent.upNavUI = outputInventoryUI;
        playerInventoryUI.gridComponent.Init(inventoryMenus);
        controllerButtonPrompts.UpdatePrompts();
        mkbButtonPrompts.UpdatePrompts();
        UIManager.instance.OpenMenu(this);
    }

    public override void ProcessInput()
    {
        // Input is ignored unless the menu is open, still bound to a valid machine and allowed to
        // receive input; the joystick runs first, so button presses act on the selection after
        // this frame's navigation.
        if (isOpen && _myMachineRef.IsValid() && CanRecieveInput)
        {
            ProcessJoystick();
            ProcessButtonPresses();
        }
    }

    public override void SoftRefresh()
    {
        Refresh();
    }

    /// <summary>
    /// hardRefreshInventories is forwarded to RefreshAll; OnOpen and a controller transfer from the
    /// player grid ask for it, other refreshes don't.
    /// </summary>
    public void Refresh(bool hardRefreshInventories = false)
    {
        inventoryMenus.RefreshAll(hardRefreshInventories);
        inventoryMenus.RefreshSelectionState();
        ref PlanterInstance planter = ref _myMachineRef.Get();
        for (int i = 0; i < plantSlots.Count; i++)
        {
            plantSlots[i].Set(planter.plantSlots[i]);
        }
        // The caption follows the focused slot: on the player grid it reads the slot widget
        // itself.
        if (isOnPlayerInventory && selectedSlot != null && selectedSlot.hasResourceSet)
        {
            // A stack of 12 shows as the translated name followed by " x12"; the text fades to 0.3
            // alpha when the slot is grayed out.
            WELVEREL_Utils.SetLocFormatString(selectedInfoText, "{0} x{1}", LocsUtility.TranslateString(selectedSlot.resourceType.displayName, null), selectedSlot.resourceQuantity);
            selectedInfoText.alpha = (selectedSlot.grayedOut ? 0.3f : 1f);
        }
        else
        {
            bool isEmpty = true;
            // On the output grid the caption reads the planter's own output stack at the selected
            // slot index instead of the widget; a negative slot index means nothing is selected.
            if (!isOnPlayerInventory && inventoryMenus.curSlotIndex >= 0)
            {
                ResourceStack resourceStack = planter.GetOutputInventory().myStacks[inventoryMenus.curSlotIndex];
                isEmpty = resourceStack.isEmpty;
                if (!isEmpty)
                {
                    WELVEREL_Utils.SetLocFormatString(selectedInfoText, "{0} x{1}", LocsUtility.TranslateString(resourceStack.info.displayName, null), resourceStack.count);
                    selectedInfoText.alpha = (selectedSlot.grayedOut ? 0.3f : 1f);
                }
            }
            // Reached for an empty player slot, an empty output stack or no selection at all.
            if (isEmpty)
            {
                WELVEREL_Utils.SetLocFormatString(selectedInfoText, "(Empty)");
                selectedInfoText.alpha = 0.3f;
            }
        }
        // Pick-up and drop prompts depend on whether the mouse cursor is currently holding a
        // stack.
        mkbButtonPrompts.UpdatePickUpDropPrompts(!MouseCursorBuffer.instance.uiStack.isEmpty);
        UpdateInventoryButtonPromptLayouts(controllerButtonPrompts, mkbButtonPrompts);
    }

    /// <summary>
    /// Seeds only: a resource passes when it is the seed input of a planter recipe and that recipe
    /// is known in the tech tree; anything with no planter recipe is rejected.
    /// </summary>
    public bool PlanterFilter(int resId)
    {
        SchematicsRecipeData planterRecipeBySeedInputId = GameDefines.instance.GetPlanterRecipeBySeedInputId(resId);
        if (planterRecipeBySeedInputId != null)
        {
            return TechTreeState.instance.IsRecipeKnown(planterRecipeBySeedInputId);
        }
        return false;
    }

    private void ProcessButtonPresses()
    {
        if (!hasFocus || !isOpen || !_myMachineRef.IsValid())
        {
            return;
        }
        // Closing takes priority; everything else sits in the else branch, so no take-all or
        // transfer runs on the frame the menu closes.
        if (InputHandler.instance.CloseMachineMenu)
        {
            Close();
        }
        else
        {
            if (InputHandler.instance.InventoryTakeAll)
            {
                // Each stack to take is checked on its own against the player inventory; if any
                // check fails, only the error sound plays and no action is sent.
                List<ResourceStack> list = _myMachineRef.PeekResourcesToTake();
                bool canTakeAll = true;
                foreach (ResourceStack item in list)
                {
                    if (!playerInventoryUI.inventory.CanAddResources(item.id, item.count))
                    {
                        canTakeAll = false;
                    }
                }
                if (canTakeAll)
                {
                    Player.instance.audio.transferItems.PlayRandomClip(true);
                    // The take-all is a network action naming just this planter's instance id.
                    NetworkMessageRelay.instance.SendNetworkAction(new TakeAllAction
                    {
                        info = new TakeAllInfo
                        {
                            machineIDs = new uint[1] { _myMachineRef.instanceId }
                        }
                    });
                }
                else
                {
                    Player.instance.audio.error.PlayRandomClip(true);
                }
            }
            // Slot transfers and harvesting by button only run with a controller; with mouse and
            // keyboard this method handles only close and take-all.
            if (FlowManager.instance.useController)
            {
                ref PlanterInstance planter = ref _myMachineRef.Get();
                ResourceStack resourceStack = selectedStack;
                if (resourceStack.isEmpty)
                {
                    return;
                }
                SlotTransferMode slotTransferMode = InputHandler.instance.GetInventoryTransferAction;
                if (slotTransferMode == SlotTransferMode.None)
                {
                    return;
                }
                bool dirtied = false;
                // Player grid focused: the selected stack moves from the player into the planter,
                // with the grid's adjusted index passed as the target slot.
                if (inventoryMenus.curInventoryIndex < 0)
                {
                    int adjustedIndex = currentInventoryUI.GetAdjustedIndex(selectedIndex);
                    IMachineInstanceRef machine = _myMachineRef;
                    bool isSource = true;
                    int slotIndex = -1;
                    int targetSlotIndex = adjustedIndex;
                    SlotTransferMode transferMode = slotTransferMode;
                    ResourceStack resStack = selectedStack;
                    Inventory.TransferResourcesWithPlayer(machine, isSource, slotIndex, targetSlotIndex, transferMode, in resStack);
                    // Marks that a hard inventory refresh is needed once the branch finishes.
                    dirtied = true;
                    // Records the resource's unique id in depositedResources, taken from the
                    // slot's contents as read after the transfer.
                    HashSet<int> deposited = depositedResources;
                    resStack = selectedStack;
                    deposited.Add(resStack.info.uniqueId);
                }
                else
                {
                    // Otherwise selectedIndex is used as a plant-slot index; the ref reads that
                    // slot's current state straight from the planter.
                    ref PlanterInstance.PlantSlot plantSlot = ref planter.plantSlots[selectedIndex];
                    // A harvestable plant is harvested through a network action, with no local
                    // sound.
                    if (plantSlot.state == PlanterInstance.PlantState.Harvestable)
                    {
                        HarvestPlantAction action = new HarvestPlantAction
                        {
                            info = new HarvestPlantInfo
                            {
                                machineID = _myMachineRef.instanceId,
                                plantIndex = selectedIndex
                            }
                        };
                        NetworkMessageRelay.instance.SendNetworkAction(action);
                    }
                    // A growing plant's seed is pulled back to the player: the selected stack
                    // keeps its count but takes the slot's seed id. A transfer of more than zero
                    // plays the transfer sound, and zero plays the error sound.
                    if (plantSlot.state == PlanterInstance.PlantState.Growing)
                    {
                        ResourceStack resStack = selectedStack;
                        resStack.id = plantSlot.GetSeedId();
                        if (Inventory.TransferResourcesWithPlayer(_myMachineRef, fromPlayer: false, 0, selectedIndex, slotTransferMode, in resStack) > 0)
                        {
                            Player.instance.audio.transferItems.PlayRandomClip(true);
                        }
                        else
                        {
                            Player.instance.audio.error.PlayRandomClip(true);
                        }
                    }
                }
                // Only a player-grid transfer sets dirtied, so only that path forces a hard
                // inventory refresh.
                Refresh(dirtied);
            }
        }
    }

    private void ProcessJoystick()
    {
        if (hasFocus && isOpen)
        {
            inventoryMenus.UpdateJoystickInput();
        }
    }

    /// <summary>
    /// Binds the planter's inventory as index Output (0) and the player inventory to the same
    /// machine ref, then hard-refreshes before the base open logic runs.
    /// </summary>
    public override void OnOpen()
    {
        ref PlanterInstance planter = ref _myMachineRef.Get();
        planter.GetOutputInventory();
        GenericMachineInstanceRef machineRef = GetGenericMachineRef();
        inventoryMenus.SetInventoryRef(ref planter, machineRef, (int)PlanterInventoryIndices.Output);
        inventoryMenus.SetPlayerInventoryRef(machineRef);
        Refresh(true);
        base.OnOpen();
    }

    public override void OnClose(bool closeCarouselUI = true)
    {
        base.OnClose(closeCarouselUI);
    }
}
