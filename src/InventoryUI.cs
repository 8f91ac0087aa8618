using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Draws one inventory into a set of slot objects: the player's own inventory, one of a machine's
/// inventories, or none. A filter can gray out the stacks it rejects, or hide them and pack the
/// accepted stacks into the first slots; GetAdjustedIndex then maps a shown position back to the
/// inventory slot it shows. Grids that scroll by reusing rows (InventoryGridUI with rotateSlots)
/// keep only the visible rows of slot objects.
/// </summary>
public class InventoryUI : MonoBehaviour
{
    /// <summary>
    /// Takes a resource id and returns whether stacks of it pass.
    /// </summary>
    public delegate bool FilterFunction(int resId);

    [Tooltip("Number of slot columns (the player's inventory uses its own width); fewer shown slots than this make a single shorter row.")]
    [SerializeField] private int numColumns = BaseResourceGridUI.SlotsSetup.MIN_COLUMNS;

    [Tooltip("Slot objects in display order. More are made from the slot prefab when an inventory needs them.")]
    public List<InventoryResourceSlotUI> inventorySlots = new List<InventoryResourceSlotUI>();

    [Tooltip("Made when there are fewer slot objects than shown slots; the grid's slot prefab is used when empty.")]
    [SerializeField] private InventoryResourceSlotUI slotPrefab;
    [Tooltip("Parent of made slots; the grid's slot transform is used when empty.")]
    [SerializeField] private RectTransform slotParent;

    /// <summary>
    /// The slot objects in use, in display order: the first ones of inventorySlots.
    /// </summary>
    [NonSerialized] public List<InventoryResourceSlotUI> activeSlots = new List<InventoryResourceSlotUI>();

    /// <summary>
    /// The grid that drives this UI; set by InventoryGridUI.Init. Slot clicks and hovers go to it.
    /// </summary>
    [NonSerialized] public InventoryGridUI gridComponent;

    /// <summary>
    /// When set, SetSlotCallback hands each slot and its index to this instead of wiring the
    /// grid's hover and click handlers.
    /// </summary>
    [NonSerialized] public Action<InventoryResourceSlotUI, int> overrideCallbacks;

    /// <summary>
    /// Shows every stack grayed out, e.g. for an inventory that can be looked at but not used.
    /// </summary>
    [NonSerialized] public bool grayOutAll;

    // Copy of the inventory last set; its arrays are shared with the original, and it is what
    // inventory returns when the original can no longer be reached.
    private Inventory _inventory;
    private GenericMachineInstanceRef _machineRef = GenericMachineInstanceRef.INVALID_REFERENCE;
    private int _inventoryIndex = -1;
    private bool _hasInventory;
    private bool _isPlayerInventory;

    // Negative means no limit.
    private int _slotLimit = -1;

    // Inventory slot shown at each position while the filter hides stacks.
    private readonly List<int> _shownSlots = new List<int>();
    private bool _packedByFilter;

    // Index into activeSlots of the selected slot, or -1.
    private int _selectedSlot = -1;
    private bool _selectedHighlight;

    // Settings of the last refresh, reused when scrolling moves rows or the slot limit changes.
    private FilterFunction _lastFilter;
    private bool _lastHideFiltered;
    private int _lastInventoryIndex = -1;
    private int _prevShiftCount = -1;

    /// <summary>
    /// The inventory shown: the local player's own when set as the player inventory, the machine's
    /// current one when its reference is still valid, and otherwise the copy taken when it was set
    /// (an empty one after SetAsEmpty).
    /// </summary>
    public ref Inventory inventory
    {
        get
        {
            if (_hasInventory)
            {
                if (_isPlayerInventory)
                {
                    if (Player.instance != null)
                    {
                        return ref Player.instance.inventory.myInv;
                    }
                }
                else if (_machineRef.IsValid() && _machineRef.Verify())
                {
                    ref Inventory[] inventories = ref _machineRef.GetInventoriesList();
                    if (inventories != null && _inventoryIndex < inventories.Length)
                    {
                        return ref inventories[_inventoryIndex];
                    }
                }
            }

            if (_inventory.myStacks == null)
            {
                _inventory = CreateEmptyInventory();
            }
            return ref _inventory;
        }
    }

    /// <summary>
    /// Columns by rows of the shown slots. Fewer shown slots than columns make one row that long;
    /// with nothing shown there are no rows.
    /// </summary>
    public Vector2Int tableDimensions
    {
        get
        {
            int numShown = GetNumShownSlots();
            int columns = numColumns > 0 ? numColumns : 1;
            if (_hasInventory && _isPlayerInventory && Player.instance != null)
            {
                // The player's inventory grows by whole rows of its own width.
                columns = Player.instance.inventory.tableDimensions.x;
            }
            if (numShown > 0 && numShown < columns)
            {
                columns = numShown;
            }
            int rows = (numShown + columns - 1) / columns;
            return new Vector2Int(columns, rows);
        }
    }

    public bool HasInventory()
    {
        return _hasInventory;
    }

    public void SetInventory(in Inventory inv, GenericMachineInstanceRef machineRef, int invIndexForMachine)
    {
        _inventory = inv;
        if (_inventory.myStacks == null)
        {
            _inventory = CreateEmptyInventory();
        }
        _machineRef = machineRef;
        _inventoryIndex = invIndexForMachine;
        // A negative index is the player's side of a menu, whatever machine it is paired with.
        _isPlayerInventory = invIndexForMachine < 0;
        _hasInventory = true;
        _slotLimit = -1;
        _packedByFilter = false;
        _shownSlots.Clear();

        ResetSelection();
        UpdateActiveSlots();
    }

    public void SetAsPlayerInventory(bool refreshNow = false)
    {
        if (Player.instance != null)
        {
            SetInventory(in Player.instance.inventory.myInv, GenericMachineInstanceRef.INVALID_REFERENCE, -1);
        }
        else
        {
            // The player is not there yet; inventory returns the player's once it is.
            SetInventory(CreateEmptyInventory(), GenericMachineInstanceRef.INVALID_REFERENCE, -1);
        }

        if (refreshNow)
        {
            Refresh(true, -1);
        }
    }

    /// <summary>
    /// Unbinds the inventory, so no slot is shown. clearSlots also wipes what the slot objects
    /// still show right away, rather than at their next refresh.
    /// </summary>
    public void SetAsEmpty(GenericMachineInstanceRef machineRef, int invIndexForMachine, bool clearSlots = false)
    {
        _inventory = CreateEmptyInventory();
        _machineRef = machineRef;
        _inventoryIndex = invIndexForMachine;
        _isPlayerInventory = false;
        _hasInventory = false;
        _slotLimit = -1;
        _packedByFilter = false;
        _shownSlots.Clear();

        if (clearSlots)
        {
            for (int i = 0; i < inventorySlots.Count; i++)
            {
                if (inventorySlots[i] != null)
                {
                    inventorySlots[i].Clear();
                }
            }
        }

        ResetSelection();
        UpdateActiveSlots();
    }

    /// <summary>
    /// Shows at most numSlots slots; a negative count removes the limit. Setting another inventory
    /// removes it too.
    /// </summary>
    public void LimitSlotsTo(int numSlots)
    {
        if (numSlots < 0)
        {
            numSlots = -1;
        }
        if (numSlots == _slotLimit)
        {
            return;
        }

        _slotLimit = numSlots;
        RefreshSlots(false, _lastFilter, _lastHideFiltered, _lastInventoryIndex);
    }

    public void Refresh(bool hardRefresh, int inventoryIndex)
    {
        RefreshSlots(hardRefresh, null, false, inventoryIndex);
    }

    /// <summary>
    /// Stacks the filter rejects are grayed out in place, or with hideFiltered left out and the
    /// accepted stacks shown from the first slot on, in inventory order.
    /// </summary>
    public void RefreshWithFilter(bool hardRefresh, FilterFunction filter, bool hideFiltered = false, int inventoryIndex = -1)
    {
        RefreshSlots(hardRefresh, filter, hideFiltered, inventoryIndex);
    }

    /// <summary>
    /// Marks the slot at the given inventory position as selected and clears the previous one; -1
    /// selects nothing.
    /// </summary>
    public void Set(int selectedIndex = -1, bool highlight = false)
    {
        int slotIndex = selectedIndex >= 0 ? ToSlotObjectIndex(selectedIndex) : -1;
        if (slotIndex >= activeSlots.Count)
        {
            slotIndex = -1;
        }
        if (slotIndex == _selectedSlot && highlight == _selectedHighlight)
        {
            return;
        }

        if (_selectedSlot >= 0 && _selectedSlot < activeSlots.Count && _selectedSlot != slotIndex)
        {
            activeSlots[_selectedSlot].SetSelected(false);
        }
        if (slotIndex >= 0)
        {
            activeSlots[slotIndex].SetSelected(true, highlight);
        }

        _selectedSlot = slotIndex;
        _selectedHighlight = highlight;
    }

    /// <summary>
    /// The slot object showing the given inventory position, or null if none does.
    /// </summary>
    public InventoryResourceSlotUI GetSlot(int index)
    {
        if (index < 0)
        {
            return null;
        }
        int slotIndex = ToSlotObjectIndex(index);
        return slotIndex < activeSlots.Count ? activeSlots[slotIndex] : null;
    }

    /// <summary>
    /// Inventory slot shown at a position: the position itself, unless the filter hides stacks,
    /// where it is the slot of the stack packed there, or -1 past the last one.
    /// </summary>
    public int GetAdjustedIndex(int index)
    {
        if (!_packedByFilter)
        {
            return index;
        }
        return index >= 0 && index < _shownSlots.Count ? _shownSlots[index] : -1;
    }

    public void SetSlotCallback(int index)
    {
        if (index < 0 || index >= inventorySlots.Count || inventorySlots[index] == null)
        {
            return;
        }

        InventoryResourceSlotUI slot = inventorySlots[index];
        if (overrideCallbacks != null)
        {
            overrideCallbacks(slot, index);
            return;
        }

        InventoryGridUI grid = gridComponent;
        if (grid == null)
        {
            slot.SetCallbacks();
            return;
        }

        slot.SetCallbacks(
            () => grid.MouseOverCallback(index, true),
            () => grid.MouseOverCallback(index, false),
            () => grid.HandleClickSlot(index, true),
            () => grid.HandleClickSlot(index, false));
    }

    /// <summary>
    /// Shows a stack in a slot; derived menus add their own marks.
    /// </summary>
    protected virtual void SetSlotContents(InventoryResourceSlotUI slot, ResourceInfo info, int quantity, bool grayedOut)
    {
        slot.Set(info, quantity, grayedOut);
    }

    private void LateUpdate()
    {
        // Scrolling a grid that reuses rows moves slot objects to other rows, which then have to
        // show other stacks.
        if (!_hasInventory || activeSlots.Count == 0 || !UsesRotatingSlots())
        {
            return;
        }
        if (gridComponent.slotsSetup.shiftCount != _prevShiftCount)
        {
            RefreshSlots(false, _lastFilter, _lastHideFiltered, _lastInventoryIndex);
        }
    }

    private void RefreshSlots(bool hardRefresh, FilterFunction filter, bool hideFiltered, int inventoryIndex)
    {
        _lastFilter = filter;
        _lastHideFiltered = hideFiltered;
        _lastInventoryIndex = inventoryIndex;

        UpdateActiveSlots();

        ref Inventory inv = ref inventory;
        int numShown = GetNumShownSlots();

        _packedByFilter = filter != null && hideFiltered;
        _shownSlots.Clear();
        if (_packedByFilter)
        {
            for (int i = 0; i < inv.numSlots; i++)
            {
                if (!inv.myStacks[i].isEmpty && filter(inv.myStacks[i].id))
                {
                    _shownSlots.Add(i);
                }
            }
        }

        if (UsesRotatingSlots() && activeSlots.Count > 0)
        {
            gridComponent.RotateRows();
            _prevShiftCount = gridComponent.slotsSetup.shiftCount;
        }

        for (int i = 0; i < activeSlots.Count; i++)
        {
            InventoryResourceSlotUI slot = activeSlots[i];
            int position = gridComponent != null ? gridComponent.SlotIndexToInventorySlotIndex(i) : i;
            int slotIndex = position < numShown ? GetAdjustedIndex(position) : -1;

            if (hardRefresh)
            {
                slot.Clear();
            }

            if (slotIndex < 0 || slotIndex >= inv.numSlots || inv.myStacks[slotIndex].isEmpty)
            {
                if (slot.needsToClear)
                {
                    slot.Clear();
                }
                continue;
            }

            ResourceStack stack = inv.myStacks[slotIndex];
            int quantity = stack.count - GetHeldChangeFromSlot(inventoryIndex, slotIndex);
            bool grayedOut = grayOutAll || (filter != null && !hideFiltered && !filter(stack.id));
            SetSlotContents(slot, stack.info, quantity, grayedOut);
        }

        if (hardRefresh)
        {
            // Cleared slots lost their selection marks; put the current one back.
            int selected = _selectedSlot;
            bool highlight = _selectedHighlight;
            ResetSelection();
            if (selected >= 0 && selected < activeSlots.Count)
            {
                activeSlots[selected].SetSelected(true, highlight);
                _selectedSlot = selected;
                _selectedHighlight = highlight;
            }
        }
    }

    /// <summary>
    /// Count the mouse cursor is about to take from (positive) or put back into (negative) the
    /// stack it was picked from, before the host has moved it; that slot shows the count left.
    /// </summary>
    private int GetHeldChangeFromSlot(int inventoryIndex, int slotIndex)
    {
        if (UIManager.instance == null)
        {
            return 0;
        }
        MouseCursorBuffer cursor = MouseCursorBuffer.instance;
        if (cursor == null || !cursor.isActive || cursor.sourceSlotNum != slotIndex)
        {
            return 0;
        }

        bool fromPlayerInventory = !cursor.sourceMachine.IsValid();
        bool fromThisInventory = inventoryIndex < 0
            ? fromPlayerInventory
            : !fromPlayerInventory && cursor.sourceInventoryNum == inventoryIndex && cursor.sourceMachine.instanceId == _machineRef.instanceId;
        return fromThisInventory ? cursor.uiCount - cursor.count : 0;
    }

    private int GetNumShownSlots()
    {
        if (!_hasInventory)
        {
            return 0;
        }
        int numSlots = inventory.numSlots;
        if (_slotLimit >= 0 && _slotLimit < numSlots)
        {
            numSlots = _slotLimit;
        }
        return numSlots;
    }

    private bool UsesRotatingSlots()
    {
        return gridComponent != null && gridComponent.slotsSetup.rotateSlots;
    }

    private int ToSlotObjectIndex(int index)
    {
        return gridComponent != null ? gridComponent.InventorySlotIndexToSlotIndex(index) : index;
    }

    /// <summary>
    /// Makes missing slot objects and turns on the ones in use. A grid that reuses rows needs only
    /// its visible rows plus the spare one.
    /// </summary>
    private void UpdateActiveSlots()
    {
        int numShown = GetNumShownSlots();
        Vector2Int dimensions = tableDimensions;
        int numNeeded = numShown;

        if (gridComponent != null)
        {
            gridComponent.slotsSetup.UpdateHeight(dimensions.y);
            if (gridComponent.slotsSetup.rotateSlots)
            {
                numNeeded = Mathf.Min(numShown, gridComponent.slotsSetup.totalNumRows * dimensions.x);
            }
        }

        bool madeSlots = MakeSlots(numNeeded);
        int numActive = Mathf.Min(numNeeded, inventorySlots.Count);

        bool changed = madeSlots || numActive != activeSlots.Count;
        for (int i = 0; !changed && i < numActive; i++)
        {
            changed = activeSlots[i] != inventorySlots[i];
        }
        if (!changed)
        {
            return;
        }

        if (_selectedSlot >= numActive)
        {
            _selectedSlot = -1;
        }

        activeSlots.Clear();
        for (int i = 0; i < inventorySlots.Count; i++)
        {
            InventoryResourceSlotUI slot = inventorySlots[i];
            if (slot == null)
            {
                continue;
            }
            bool inUse = i < numActive;
            if (inUse)
            {
                activeSlots.Add(slot);
            }
            WELVEREL_Utils.ToggleActive(slot.gameObject, inUse);
        }

        if (UsesRotatingSlots())
        {
            gridComponent.ResetSlotPositions();
            _prevShiftCount = -1;
        }
    }

    private bool MakeSlots(int numNeeded)
    {
        InventoryResourceSlotUI prefab = slotPrefab != null ? slotPrefab : (gridComponent != null ? gridComponent.slotPrefab : null);
        if (prefab == null || inventorySlots.Count >= numNeeded)
        {
            return false;
        }

        Transform parent = slotParent;
        if (parent == null)
        {
            parent = gridComponent != null && gridComponent.xfmForSlots != null ? gridComponent.xfmForSlots : transform;
        }

        while (inventorySlots.Count < numNeeded)
        {
            int index = inventorySlots.Count;
            InventoryResourceSlotUI slot = Instantiate(prefab, parent);
            slot.name = prefab.name + " " + index;
            inventorySlots.Add(slot);

            if (gridComponent != null && slot.rect != null)
            {
                gridComponent.PositionSlotObjectAtIndex(slot.rect, index);
            }
            slot.SetSelected(false);
            SetSlotCallback(index);
        }
        return true;
    }

    private void ResetSelection()
    {
        for (int i = 0; i < activeSlots.Count; i++)
        {
            activeSlots[i].SetSelected(false);
        }
        _selectedSlot = -1;
        _selectedHighlight = false;
    }

    private static Inventory CreateEmptyInventory()
    {
        return new Inventory
        {
            myStacks = new ResourceStack[0],
            numSlots = 0,
        };
    }
}
