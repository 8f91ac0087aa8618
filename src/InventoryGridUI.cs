/*
 * Connects an InventoryUI to the grid navigation of BaseResourceGridUI and turns slot clicks,
 * backdrop clicks, hovers and sort requests into inventory transfers. SetInventory or SetAsEmpty
 * assigns the machine and inventory, refreshes the slots (through myFilterFunc when one is set)
 * and scrolls to the top. Init registers this grid with the InventoryUI and sets every slot's
 * callback. Slot indices from the UI are mapped to inventory indices before use, so rotated rows
 * reach the right stack. Clicks pick a SlotTransferMode from the mouse button and whether the
 * cursor holds a stack, while modifier keys switch to direct transfers with the player's
 * inventory.
 */
using System.Collections.Generic;
using Rewired;
using UnityEngine;

public class InventoryGridUI : BaseResourceGridUI
{
    public InventoryUI ui;
    public InventoryResourceSlotUI slotPrefab;

    /// <summary>
    /// Serialized inventory index for this grid; a negative value is treated as the player's
    /// inventory throughout this class.
    /// </summary>
    [SerializeField] protected int _inventoryIndex;
    public override int inventoryIndex => _inventoryIndex;

    /// <summary>
    /// Used only when this grid is the player's inventory: a Ctrl or Shift transfer goes to this
    /// inventory index if it is 0 or more.
    /// </summary>
    [SerializeField] private int transferTargetInventory = -1;
    /// <summary>
    /// HandleClickSlot ignores a click whose mapped index is in this set.
    /// </summary>
    public HashSet<int> lockedSlots = new HashSet<int>(); // indices in terms of ui slots

    public override Vector2Int tableDimensions
    {
        get => ui.tableDimensions;
    }
    /// <summary>
    /// Active slots, slot objects and inventory capacity are three separate counts that the base
    /// class's row rotation combines.
    /// </summary>
    public override int GetNumActiveSlots() => ui.activeSlots.Count;
    public override int GetNumInvSlots() => ui.inventorySlots.Count;
    public override int GetTargetNumSlots() => ui.inventory.numSlots;
    public override RectTransform GetXfmForSlot(int index) => ui.inventorySlots[index].rect;
    
    /// <summary>
    /// The grid counts as active only when the inventory has slots; the refresh runs before the
    /// scroll is reset to the top.
    /// </summary>
    public void SetInventory(ref Inventory inv, GenericMachineInstanceRef machineRef, int invIndexForMachine)
    {
        _isActive = inv.numSlots > 0;
        
        curMachine = machineRef;
        ui.SetInventory(in inv, machineRef, invIndexForMachine);
        
        RefreshWithDefaultSettings(false);
        
        slotsSetup.ResetScrollToTop();
    }

    public float GetScrollPosition()
    {
        return slotsSetup.GetScrollPosition();
    }

    public void ScrollTo(float scrollPosition)
    {
        slotsSetup.ScrollTo(scrollPosition);
    }

    /// <summary>
    /// Same sequence as SetInventory but always inactive, so MouseOverCallback ignores hovers.
    /// </summary>
    public void SetAsEmpty(GenericMachineInstanceRef machineRef, int invIndexForMachine)
    {
        _isActive = false;
        
        curMachine = machineRef;
        ui.SetAsEmpty(machineRef, invIndexForMachine);
        
        RefreshWithDefaultSettings(false);

        slotsSetup.ResetScrollToTop();
    }

    public override void Set(int selectedIndex, bool highlight = false)
    {
        ui.Set(selectedIndex, highlight);
        
        // Only with a controller on a scrolling grid is the selection kept visible.
        if (FlowManager.instance.useController && slotsSetup.isScroll)
        {
            // make sure we can see the current slot!
            // convert from Slot Index to Index (and adjust for table rotation)
            if (slotsSetup.rotateSlots)
            {
                // Selecting the top visible row (except row 0) moves the window up one row, and
                // selecting the row just past the last visible one moves it down one. With 8
                // columns, 7 visible rows and shiftCount 2, index 72 is row 9 = 2+7, so shiftCount
                // becomes 3; RotateRows picks up the change on its next call.
                int curRow = WELVEREL_Utils.FloorToInt(selectedIndex / (float)tableDimensions.x);
                if (curRow > 0 && curRow == slotsSetup.shiftCount)
                {
                    slotsSetup.shiftCount--;
                }
                else if (curRow == slotsSetup.shiftCount + slotsSetup.numVisibleRows)
                {
                    slotsSetup.shiftCount++;
                }
            }
            
            // scroll to slot position
            InventoryResourceSlotUI slot = GetSlot(selectedIndex);
            if (slot != null)
            {
                // Indices below MIN_COLUMNS (8) snap the view to the top; other slots ease toward
                // the slot through UpdateScrollViewPosition.
                if (selectedIndex < SlotsSetup.MIN_COLUMNS)
                {
                    slotsSetup.ResetScrollToTop();
                }
                else
                {
                    slotsSetup.UpdateScrollViewPosition(slot.rect);
                }
            }
        }
    }

    /// <summary>
    /// Ignored while the grid is inactive or before Init has set a UI index. On enter, the cursor
    /// is shown, focus moves to this grid's inventory if another grid has it, and the selection
    /// follows the hovered slot.
    /// </summary>
    public void MouseOverCallback(int slotIndex, bool isEntering)
    {
        if (!_isActive)
        {
            return;
        }
        if (_uiIndex < 0)
        {
            return;
        }

        // Converted first so the coordinates and the curSlotIndex comparison refer to the rotated
        // inventory position.
        slotIndex = SlotIndexToInventorySlotIndex(slotIndex);

        if (isEntering)
        {
            _containerRef._hideCursorMode = false;
            if (_containerRef.curUiIndex != _uiIndex)
            {
                // IMPORTANT IF MOUSE/KEYBOARD IS DETECTED!!!
                _containerRef.SetToInventoryIndex(inventoryIndex);
            }

            _containerRef.selectedCoords = GetCoords(slotIndex);
        }
        else if (_containerRef.curUiIndex == _uiIndex && _containerRef.curSlotIndex == slotIndex)
        {
            // don't hide cursor until we touch slot UI, THEN leave slot UI...
            _containerRef._hideCursorMode = true;
        }
    }
    
    public InventoryResourceSlotUI GetSlot(int index)
    {
        return ui.GetSlot(index);
    }

    public int GetAdjustedIndex(int index)
    {
        return ui.GetAdjustedIndex(index);
    }

    /// <summary>
    /// A negative index, the player's grid, gets the Transfer label, others Take; this overload
    /// also translates the amount string.
    /// </summary>
    public string GetButtonText(string amount)
    {
        if (_inventoryIndex < 0)
            return string.Format(LocsUtility.TranslateString("Transfer {0}", null), LocsUtility.TranslateString(amount, null));
        return string.Format(LocsUtility.TranslateString("Take {0}", null), LocsUtility.TranslateString(amount, null));
    }

    public string GetButtonText(int intAmt)
    {
        if (_inventoryIndex < 0)
            return string.Format(LocsUtility.TranslateString("Transfer {0}", null), intAmt);
        return string.Format(LocsUtility.TranslateString("Take {0}", null), intAmt);
    }

    /// <summary>
    /// Sends a sort request through NetworkMessageRelay and plays the confirm sound; with no valid
    /// machine or a negative index it sends machine 0 and inventory -1.
    /// </summary>
    public void SortCommand()
    {
        SortInventoryAction action = new SortInventoryAction() 
        {
            info = new SortInventoryInfo()
        };
        if (curMachine.IsValid() && _inventoryIndex >= 0)
        {
            action.info.machineID = curMachine.instanceId;
            action.info.inventoryIndex = inventoryIndex;
        }
        else
        {
            action.info.machineID = 0;
            action.info.inventoryIndex = -1;
        }

        NetworkMessageRelay.instance.SendNetworkAction(action);
        Player.instance.audio.pauseMenuConfirm.PlayRandomClip(true);
    }

    /// <summary>
    /// After the base lookups, gives the InventoryUI a reference back to this grid and sets a
    /// callback for every slot object, including ones outside the visible rows.
    /// </summary>
    public override void Init(JoystickNavContainer container)
    {
        base.Init(container);

        ui.gridComponent = this;
        
        // setup click callbacks for ALL slots (from inventory-wise)
        for (int i = 0; i < ui.inventorySlots.Count; i++)
        {
            ui.SetSlotCallback(i);
        }
    }

    /// <summary>
    /// hardRefresh and inventoryIndex are passed straight through to the InventoryUI.
    /// </summary>
    public override void RefreshWithDefaultSettings(bool hardRefresh = false)
    {
        if (myFilterFunc != null)
        {
            ui.RefreshWithFilter(hardRefresh, myFilterFunc, true, inventoryIndex);
        }
        else
        {
            ui.Refresh(hardRefresh, inventoryIndex);
        }
    }

    /// <summary>
    /// The machine reference is fetched when the click happens rather than when the handler is
    /// built, so it follows later machine changes.
    /// </summary>
    public static System.Action MakeClickBackdropFunction(System.Func<GenericMachineInstanceRef> machineRefAccessor, bool isLeftClick, bool isPlayerInventory = false)
    {
        if (isPlayerInventory)
        {
            return () => { HandleClickPlayerInventoryBackdrop(isLeftClick); };
        }
        else
        {
            return () => { HandleClickMachineBackdrop(isLeftClick, machineRefAccessor()); };
        }
    }

    public static void HandleClickMachineBackdrop(bool isLeftClick, GenericMachineInstanceRef curMachine)
    {
        // Only acts while the cursor buffer holds a stack.
        bool isHoldingResource = !MouseCursorBuffer.instance.uiStack.isEmpty;
        if (!isHoldingResource)
        {
            return;
        }

        // The Half branch cannot be reached here, because empty hands already returned.
        SlotTransferMode mode = isLeftClick
            ? SlotTransferMode.All
            : (isHoldingResource
                ? SlotTransferMode.Single
                : SlotTransferMode.Half);
        
        // try to find a compatible input
        bool canTransfer = curMachine.ValidateAddResources(MouseCursorBuffer.instance.uiStack.id, 0, out _,
            AddResourceValidationType.UI_Command)
                           || curMachine.ValidateAddResources(MouseCursorBuffer.instance.uiStack.id, 1, out _,
                               AddResourceValidationType.UI_Command)
                           || curMachine.ValidateAddResources(MouseCursorBuffer.instance.uiStack.id, 2, out _,
                               AddResourceValidationType.UI_Command);

        // The held id is checked against machine inventories 0, 1 and 2, stopping at the first
        // success; on success it passes -1 for both index arguments, otherwise the stack goes back
        // to the player's inventory.
        if (canTransfer)
        {
            MouseCursorBuffer.instance.TryTransferToSlot(curMachine, -1, -1, mode);
        }
        else
        {
            MouseCursorBuffer.instance.TryTransferToMyInventory(mode);
        }
    }

    /// <summary>
    /// Any held stack is sent back to the player's inventory, All on left click and Single on right
    /// click.
    /// </summary>
    public static void HandleClickPlayerInventoryBackdrop(bool isLeftClick)
    {
        bool isHoldingResource = !MouseCursorBuffer.instance.uiStack.isEmpty;
        if (!isHoldingResource)
        {
            return;
        }

        SlotTransferMode mode = isLeftClick
            ? SlotTransferMode.All
            : (isHoldingResource
                ? SlotTransferMode.Single
                : SlotTransferMode.Half);
        MouseCursorBuffer.instance.TryTransferToMyInventory(mode);
    }

    /// <summary>
    /// Checks run in order: inventory present, index mapped and not locked, mode chosen, slot
    /// readable and passing the filter, then either a modifier transfer or a cursor exchange. Left
    /// click is All; right click is Single when holding a stack and Half when not.
    /// </summary>
    public void HandleClickSlot(int index, bool isLeftClick)
    {
        if (!ui.HasInventory())
        {
            Debug.LogError("Trying to click slot without a valid inventory set!");
            return;
        }
        index = SlotIndexToInventorySlotIndex(index);
        if (lockedSlots.Contains(index))
        {
            return;
        }
        bool isHoldingResource = !MouseCursorBuffer.instance.uiStack.isEmpty;

        SlotTransferMode mode = isLeftClick
            ? SlotTransferMode.All
            : (isHoldingResource
                ? SlotTransferMode.Single
                : SlotTransferMode.Half);

        // Out-of-range adjusted indices leave inSlot empty and the slot marked inaccessible.
        int adjustedIndex = ui.GetAdjustedIndex(index);
        ref Inventory inventory = ref ui.inventory;
        bool canAccessSlotInInventory = adjustedIndex >= 0 && adjustedIndex < inventory.numSlots;
        ResourceStack inSlot = ResourceStack.CreateEmptyStack();
        if (canAccessSlotInInventory) // only bother grabbing if we can access the slot...
        {
            inSlot = inventory.myStacks[adjustedIndex];
            // try to override if doing filter...
            if (!isHoldingResource && myFilterFunc != null) 
            {
                // With empty hands and a filter, the slot counts as accessible only when the
                // filter accepts its resource id.
                int idByResInfo = SaveState.GetIdForResInfo(inSlot.info);
                
                canAccessSlotInInventory = myFilterFunc(idByResInfo);
            }
        }
        
        // check for ctrl key
        bool isCtrl = !isHoldingResource && (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl));
        // Ctrl with empty hands, or Shift with empty hands, starts a direct transfer between this
        // inventory and the player's; that path always ends the click.
        if ((!isHoldingResource && !isCtrl && (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))) 
            || isCtrl)
        {
            // take resources to the player's inventory
            bool isPlayerInventory = _inventoryIndex < 0;
            if (!canAccessSlotInInventory)
            {
                Debug.LogError($"Transfer from invalid slot {adjustedIndex}/{inventory.numSlots}", this);
                Player.instance.audio.error.PlayRandomClip(true);
                return;
            }
            else
            {
                if (myFilterFunc != null)
                {
                    int idByResInfo = SaveState.GetIdForResInfo(inSlot.info);
                    
                    canAccessSlotInInventory = myFilterFunc(idByResInfo);
                }
                
                if (canAccessSlotInInventory)
                {
                    int invSlot = _inventoryIndex;
                    // From the player's grid the target is transferTargetInventory when set,
                    // otherwise this grid's own index.
                    if (isPlayerInventory && transferTargetInventory >= 0)
                    {
                        invSlot = transferTargetInventory;
                    }
                    // Ctrl uses AllTypeForInventory, Shift plus left click All and Shift plus
                    // right click Half.
                    SlotTransferMode transferMode = isCtrl 
                        ? SlotTransferMode.AllTypeForInventory 
                        : (isLeftClick
                            ? SlotTransferMode.All
                            : SlotTransferMode.Half
                        );
                    int numTransferred = Inventory.TransferResourcesWithPlayer(curMachine.CastToInterface(), isPlayerInventory, 
                        invSlot, 
                        adjustedIndex,
                        transferMode, inSlot);
                    if (numTransferred > 0)
                    {
                        Player.instance.audio.transferItems.PlayRandomClip(true);
                        // Deposits from the player's grid record the clicked resource's uniqueId.
                        if (isPlayerInventory && depositedResources != null)
                        {
                            depositedResources.Add(inSlot.info.uniqueId);
                        }
                    }
                    else
                    {
                        Player.instance.audio.error.PlayRandomClip(true);
                    }
                }
                else
                {
                    Debug.LogError("Invalid transfer to assembler");
                    Player.instance.audio.error.PlayRandomClip(true);
                    return;
                }
            }
            return;
        }
        
        // let mouse cursor try exchange
        if (isHoldingResource && _inventoryIndex >= 0)
        {
            MouseCursorBuffer buffer = MouseCursorBuffer.instance;
            // Dropping the stack back on the slot it was picked up from is validated as Reflexive
            // instead of UI_Command.
            AddResourceValidationType valType = (buffer.sourceInventoryNum == _inventoryIndex && buffer.sourceSlotNum == adjustedIndex)
                ? AddResourceValidationType.Reflexive
                : AddResourceValidationType.UI_Command;
            bool valid = curMachine.ValidateAddResources(MouseCursorBuffer.instance.uiStack.id,
                _inventoryIndex, out int checkIndex, valType);
            // A validation that names a different slot than the clicked one is treated as invalid
            // and plays the error sound.
            if (checkIndex >= 0 && checkIndex != adjustedIndex)
            {
                valid = false;
            }
            if (!valid)
            {
                Player.instance.audio.error.PlayRandomClip(true);
                return;
            }
        }
        
        // perform transfer if ok... ok
        if (_inventoryIndex < 0)
        {
            bool holdingFilter = isHoldingResource && myFilterFunc != null; // had to discard clicked item for this to work..
            // With empty hands an empty player slot plays the error sound; a held stack with a
            // filter set passes slot -1.
            if (canAccessSlotInInventory && !isHoldingResource)
            {
                canAccessSlotInInventory = !inventory.myStacks[adjustedIndex].isEmpty;
            }
            if (canAccessSlotInInventory || holdingFilter)
            {
                inventory.OnClickPlayerInventory(holdingFilter ? -1: adjustedIndex, mode);
            }
            else
            {
                Player.instance.audio.error.PlayRandomClip(true);
            }
        }
        else
        {
            // On a machine grid, a held stack over an accessible slot records its id in
            // depositedResources, and the click goes through when the slot is accessible or a
            // stack is held.
            if (canAccessSlotInInventory)
            {
                if (isHoldingResource)
                {
                    depositedResources.Add(MouseCursorBuffer.instance.uiStack.id);
                }
            }

            if (canAccessSlotInInventory || isHoldingResource)
            {
                inventory.OnClickMachineInventory(curMachine, _inventoryIndex, adjustedIndex, mode);
            }
        }
    }
    
    
}
