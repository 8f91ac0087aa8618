/*
 * Lays out, scrolls and recycles the slot RectTransforms of a grid of resource slots so a joystick
 * or mouse can move through it as a table of rows and columns. Init asks a JoystickNavContainer
 * for this grid's index and the indices of its four neighbouring grids, which the container reads
 * back through the NavIndex properties. Index helpers convert between flat slot indices and
 * (column,row) coordinates using the subclass's tableDimensions. When SlotsSetup.rotateSlots is
 * on, only a window of slot objects exists: RotateRows moves the top row's objects below the
 * bottom as the view scrolls down and back up as it scrolls up. The index-mapping methods
 * translate between those recycled UI slots and inventory slots.
 */
using System;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Pairs with <see cref="JoystickNavContainer"/> to relay DPad events to a generic grid-like UI (2D table w/rows & columns).
/// </summary>
public abstract class BaseResourceGridUI : MonoBehaviour
{
    /// <summary>
    /// Neighbouring grids for DPad moves; Init converts each into an index through the container,
    /// so changes made after Init are not reflected in the NavIndex properties.
    /// </summary>
    public BaseResourceGridUI leftNavUI;
    public BaseResourceGridUI rightNavUI;
    public BaseResourceGridUI upNavUI;
    public BaseResourceGridUI downNavUI;
    
    /// <summary>
    /// Optional filter; when set, InventoryGridUI refreshes its slots through it and checks clicked
    /// stacks against it.
    /// </summary>
    public InventoryUI.FilterFunction myFilterFunc;
    
    [Space(10)] public SlotsSetup slotsSetup = new SlotsSetup();
    /// <summary>
    /// Stays INVALID_REFERENCE until a subclass assigns a machine, as InventoryGridUI does in
    /// SetInventory and SetAsEmpty.
    /// </summary>
    protected GenericMachineInstanceRef curMachine = GenericMachineInstanceRef.INVALID_REFERENCE;
    /// <summary>
    /// Ids that InventoryGridUI.HandleClickSlot adds after deposits; NonSerialized keeps Unity from
    /// saving it with the component.
    /// </summary>
    [NonSerialized] public HashSet<int> depositedResources = new HashSet<int>();
    
    public RectTransform xfmForSlots;
    
    public bool shouldCycle;

    protected bool _isActive;
    public bool isActive => _isActive;

    /// <summary>
    /// Stays -1 until Init stores the container's index for this grid; InventoryGridUI ignores
    /// mouse hovers while it is negative.
    /// </summary>
    protected int _uiIndex = -1;
    
    protected int _leftNavIndex;
    public int leftNavIndex => _leftNavIndex;
    protected int _rightNavIndex;
    public int rightNavIndex => _rightNavIndex;
    protected int _upNavIndex;
    public int upNavIndex => _upNavIndex;
    protected int _downNavIndex;
    public int downNavIndex => _downNavIndex;

    /// <summary>
    /// Columns in x and rows in y; every flat index conversion in this class divides or takes a
    /// remainder by x.
    /// </summary>
    public abstract Vector2Int tableDimensions { get; }
    /// <summary>
    /// Default of -2 unless a subclass overrides it; InventoryGridUI returns its serialized index
    /// instead.
    /// </summary>
    public virtual int inventoryIndex => -2;

    // helper to compute a flat‐list index from table coords
    public int GetIndex(Vector2Int coords)
    {
        // Row-major: with 8 columns, coords (2,1) give 1*8+2 = 10.
        return coords.y * tableDimensions.x + coords.x;
    }

    public abstract int GetNumActiveSlots();
    public abstract int GetNumInvSlots();
    public abstract int GetTargetNumSlots();
    public abstract RectTransform GetXfmForSlot(int index);
    public abstract void RefreshWithDefaultSettings(bool hardRefresh = false);
    public abstract void Set(int selectedIndex, bool highlight = false);

    /// <summary>
    /// With a controller, undoes every recorded row shift by moving the bottom row back to the top
    /// once per step, decrementing first so ShiftBottomRowToTop reads the updated shiftCount; the
    /// scroll view is then returned to the top.
    /// </summary>
    public void ResetToTop()
    {
        // update shiftCount while accounting for offset made by scroll
        if (FlowManager.instance.useController)
        {
            while (slotsSetup.shiftCount > 0)
            {
                slotsSetup.shiftCount--;
                ShiftBottomRowToTop();
            }
        }
        
        // reset scroll position, triggers reset of slot offsets too
        slotsSetup.ResetScrollToTop();
    }

    /// <summary>
    /// Inverse of GetIndex: with 8 columns, index 10 gives (2,1). Zero and negative indices both
    /// return (0,0).
    /// </summary>
    public Vector2Int GetCoords(int index)
    {
        Vector2Int coords = Vector2Int.zero;
        if (index > 0)
        {
            coords.y = index / tableDimensions.x;
            coords.x = index % tableDimensions.x;
        }

        return coords;
    }
    
    /// <summary>
    /// Serialized layout and scroll settings: slot origin, spacing and size in anchored units,
    /// where the negative y spacing steps each row downward, plus the scroll parts used when
    /// isScroll is set.
    /// </summary>
    [Serializable]
    public class SlotsSetup
    {
        public bool isScroll;
        public RectTransform scrollContent;
        public Scrollbar scrollbar;
        public RectTransform scrollViewport;
        /// <summary>
        /// Recomputed by UpdateHeight from the viewport height when rotateSlots is on, and never
        /// left below 7 there.
        /// </summary>
        [ReadOnly] public int numVisibleRows;
        public bool rotateSlots;
        
        public Vector2 startPos = new Vector2(48, -48);
        public Vector2 spacing = new Vector2(84, -84);
        public Vector2 xfmSize = new Vector2(72, 72);
        private int _shiftCount;
        /// <summary>
        /// InventoryGridUI snaps the view to the top for any selected index below this.
        /// </summary>
        public const int MIN_COLUMNS = 8;

        /// <summary>
        /// One row more than is visible, so a spare row of slot objects sits beyond the view edge
        /// while rows are recycled.
        /// </summary>
        public int totalNumRows => numVisibleRows + 1;

        /// <summary>
        /// Found lazily by TryGetScrollViewport on first use.
        /// </summary>
        private ScrollRect scrollRect;

        /// <summary>
        /// Number of rows scrolled past at the top. Without a controller the getter recomputes it
        /// from the content offset on every read (0 when rotateSlots is off): y 170 with spacing
        /// -84 gives |170/-84| ≈ 2.02, so FloorToInt yields 2. With a controller it returns the
        /// stored value that Set and ResetToTop adjust.
        /// </summary>
        public int shiftCount
        {
            get
            {
                if (!FlowManager.instance.useController)
                {
                    _shiftCount = rotateSlots
                        ? WELVEREL_Utils.FloorToInt(WELVEREL_Utils.Abs(scrollContent.anchoredPosition.y / spacing.y))
                        : 0;
                }
                return _shiftCount;
            }
            set
            {
                // Negative values are clamped to 0, so decrementing at the top cannot push the
                // window above row 0.
                _shiftCount = value;
                if (_shiftCount < 0)
                {
                    _shiftCount = 0;
                }
            }
        }

        private float _curHeight;

        /// <summary>
        /// Sizes the scroll content for totalRows rows, at least 7: with spacing -84 and slot
        /// height 72, 10 rows give 10*84+72 = 912. With rotateSlots, numVisibleRows is first
        /// derived from viewport height over row spacing, e.g. 600/84 ≈ 7.1 rounds to 7, with 7 as
        /// the floor.
        /// </summary>
        public void UpdateHeight(int totalRows)
        {
            if(rotateSlots)
            {
                if (scrollViewport == null)
                {
                    TryGetScrollViewport();
                }
                if (scrollViewport != null)
                {
                    numVisibleRows = WELVEREL_Utils.RoundToInt(scrollViewport.rect.height / WELVEREL_Utils.Abs(spacing.y));
                }

                if (numVisibleRows < 7)
                {
                    numVisibleRows = 7;
                }
            }

            // always set height to at least 7
            if (totalRows < 7)
            {
                totalRows = 7;
            }
            _curHeight = WELVEREL_Utils.Abs(totalRows * spacing.y) + xfmSize.y;
            
            // call this after we set 'rotateSlots' true and set number of visible rows
            if (isScroll && scrollContent != null)
            {
                Vector2 sizeDelta = scrollContent.sizeDelta;
                sizeDelta.y = _curHeight;
                scrollContent.sizeDelta = sizeDelta;
            }
        }

        /// <summary>
        /// A vertical normalized position of 1 is the top of a ScrollRect.
        /// </summary>
        public void ResetScrollToTop()
        {
            ScrollTo(1.0f);
        }

        public void ScrollTo(float value)
        {
            // Does nothing unless scrolling is enabled and a scrollbar is assigned; the value is
            // written to the ScrollRect found above scrollContent, not to the scrollbar.
            if (isScroll && scrollbar != null)
            {
                TryGetScrollViewport();
                scrollRect.verticalNormalizedPosition = value;
            }
        }

        /// <summary>
        /// Returns 0 for grids that do not scroll.
        /// </summary>
        public float GetScrollPosition()
        {
            if (isScroll)
            {
                TryGetScrollViewport();
                return scrollRect.verticalNormalizedPosition;
            }

            return 0;
        }

        /// <summary>
        /// Caches the first ScrollRect on scrollContent or its parents and, when no viewport was
        /// assigned, uses scrollContent's direct parent as the viewport.
        /// </summary>
        private void TryGetScrollViewport()
        {
            if (scrollRect == null)
            {
                scrollRect = scrollContent.GetComponentInParent<ScrollRect>();
            }
            if (scrollViewport == null)
            {
                scrollViewport = scrollContent.parent as RectTransform;
            }
        }

        /// <summary>
        /// Eases the view so selectedRect comes into view with about 10 units of margin. If the
        /// slot's lower edge lies below the viewport bottom, it aims to put that edge at the
        /// bottom; if its upper edge lies above the top, it aims to put that edge at the top. Each
        /// call moves only 10 × unscaled frame time of the way from the scrollbar value, so the
        /// view settles over several calls.
        /// </summary>
        public void UpdateScrollViewPosition(RectTransform selectedRect)
        {
            if (!isScroll)
            {
                return;
            }
            
            // Missing references only produce a warning naming which ones are unset; no scrolling
            // happens.
            if (selectedRect == null || scrollbar == null || scrollViewport == null || scrollContent == null)
            {
                Debug.LogWarning("BaseResourceGridUI:ScrollToSelected: Assigned? selectedRect: " + (selectedRect ? "yes" : "no") 
                                 + ",  scrollbar: " + (scrollbar ? "yes" : "no") 
                                 + ",scrollViewport: " + (scrollViewport ? "yes" : "no")
                                 +  ",  scrollContent: " + (scrollContent ? "yes" : "no")
                                 + ",");
            }
            else
            {
                var lockTarg = selectedRect;
                if (scrollViewport.rect.yMin >
                    scrollViewport.InverseTransformPoint(
                            lockTarg.TransformPoint(Vector2.up * (lockTarg.rect.yMin - 9.99f)))
                        .y)
                {
                    // Kept above zero so the division below never divides by zero when the content
                    // is no taller than the viewport.
                    float scrollableHeight =
                        Mathf.Clamp(scrollContent.rect.height - scrollViewport.rect.height, 0.001f, float.MaxValue);
                    // Distance from the content top to the slot's bottom edge plus 10, minus the
                    // viewport height. With 400 scrollable units and downPosY 100, the target is
                    // (400-100)/400 = 0.75.
                    float downPosY = Mathf.Abs(
                                         scrollContent.InverseTransformPoint(
                                                 lockTarg.TransformPoint(Vector2.up * lockTarg.rect.yMin)).y -
                                         10) -
                                     scrollViewport.rect.height;
                    ScrollTo(Mathf.Lerp(scrollbar.value, (scrollableHeight - downPosY) / scrollableHeight,
                        10f * Time.unscaledDeltaTime));
                }
                else if (scrollViewport.rect.yMax <
                         scrollViewport.InverseTransformPoint(
                                 lockTarg.TransformPoint(Vector2.up * (lockTarg.rect.yMax + 9.99f)))
                             .y)
                {
                    // Distance from the content top to the slot's top edge, less 10, converted the
                    // same way into a normalized target.
                    float scrollableHeight = scrollContent.rect.height - scrollViewport.rect.height;
                    float upPosY =
                        Mathf.Abs(
                            scrollContent.InverseTransformPoint(
                                    lockTarg.TransformPoint(Vector2.up * lockTarg.rect.yMax)).y
                            + 10);
                    ScrollTo(Mathf.Lerp(scrollbar.value, (scrollableHeight - upPosY) / scrollableHeight,
                        10f * Time.unscaledDeltaTime));
                }
            }
        }
    }

    /// <summary>
    /// Stores the container and looks up the indices of this grid and its four neighbours through
    /// it; what an unassigned neighbour maps to is up to GetIndexOfUI.
    /// </summary>
    public virtual void Init(JoystickNavContainer container)
    {
        _containerRef = container;

        _uiIndex = container.GetIndexOfUI(this);
        _leftNavIndex = container.GetIndexOfUI(leftNavUI);
        _rightNavIndex = container.GetIndexOfUI(rightNavUI);
        _upNavIndex = container.GetIndexOfUI(upNavUI);
        _downNavIndex = container.GetIndexOfUI(downNavUI);
    }

    protected JoystickNavContainer _containerRef;

    /// <summary>
    /// In an 8x5 table, (9,-1) becomes (7,0): x is capped at the last column and y is held within
    /// [0, 4].
    /// </summary>
    public void ClampCoords(ref Vector2Int coords)
    {
        if (coords.x >= tableDimensions.x)
        {
            // Caps at dimension - 1, the last valid column or row.
            coords.x = tableDimensions.x - 1;
        }
        if (coords.y >= tableDimensions.y)
        {
            coords.y = tableDimensions.y - 1;
        }
        else if (coords.y < 0)
        {
            coords.y = 0;
        }
    }

    /// <summary>
    /// shiftCount seen on the last RotateRows pass; ValidateSlotPositions checks rows starting from
    /// here.
    /// </summary>
    protected int prevTopRowIndex;

    /// <summary>
    /// Call every frame; shift the first & last rows as scroll changes
    /// </summary>
    public void RotateRows()
    {
        // Skipping empty grids also keeps the modulo by GetNumActiveSlots in ValidateSlotPositions
        // from dividing by zero.
        if (GetNumActiveSlots() == 0)
        {
            return;
        }
        
        // reset slot positions again (after we make change to shiftCount, so we can use inv slots w/in [0, GetNumInvSlots()])
        if (!ValidateSlotPositions())
        {
            // A misplaced visible row triggers a rebuild: every slot returns to its unshifted
            // place, then one top-to-bottom shift is replayed per row of shiftCount, and the
            // incremental step is skipped for this call.
            ResetSlotPositions();
            for (int i = 0; i < slotsSetup.shiftCount; i++)
            {
                ShiftTopRowToBottom(i);
            }

            return;
        }
        
        // track current row index
        int curTopRowIndex = slotsSetup.shiftCount;
        // Only one row is moved per change, using the old top index for a downward scroll;
        // prevTopRowIndex then takes the new value.
        if (curTopRowIndex != prevTopRowIndex)
        {
            if (curTopRowIndex > prevTopRowIndex)
            {
                ShiftTopRowToBottom(prevTopRowIndex);
            }
            else
            {
                ShiftBottomRowToTop();
            }

            prevTopRowIndex = curTopRowIndex;
        }
    }

    /// <summary>
    /// For each visible row from prevTopRowIndex, checks that the slot object expected there sits
    /// exactly at that row's first-column position. With 8 columns, 24 active slots and
    /// prevTopRowIndex 3, row 3 should hold slot 3*8 % 24 = 0 at startPos.y + 3*spacing.y.
    /// </summary>
    public bool ValidateSlotPositions()
    {
        for (int i = prevTopRowIndex; i < prevTopRowIndex + slotsSetup.numVisibleRows; i++)
        {
            // determine ideal position of this slot
            Vector2 targPos = slotsSetup.startPos;
            targPos.y += i * slotsSetup.spacing.y;
            // get slot which "should be" at targetPosition
            int index = i * tableDimensions.x % GetNumActiveSlots();
            RectTransform xfmIndex = GetXfmForSlot(index);
            if (xfmIndex.anchoredPosition != targPos)
            {
                return false;
            }
        }
        
        return true;
    }

    /// <summary>
    /// Shifts the slots in the given row to the bottom of the table. 
    /// (rotates grid UI w/ scroll)
    /// </summary>
    /// <param name="rowIndex">the starting row which we are currently displaying at the top. Everything shifts
    /// beneath this with each additional row shifted.</param>
    public void ShiftTopRowToBottom(int rowIndex)
    {
        // shift the top row to the bottom, we are scrolling down
        // always start w/ first col of the modded val, we'll do the full row after
        int prevRowIndex = rowIndex * tableDimensions.x % GetNumActiveSlots();
        // With 8 columns, 9 total rows, 72 active slots and rowIndex 2, the objects starting at
        // slot 16 % 72 = 16 move to flat index (2+9)*8 = 88, unless that is past the inventory
        // size.
        int targetRowIndex = (rowIndex + slotsSetup.totalNumRows) * tableDimensions.x;
        if (targetRowIndex < GetTargetNumSlots()) // don't shift if this is the last "row" of slots
        {
            ShiftRow(prevRowIndex, targetRowIndex);
        }
    }

    /// <summary>
    /// Reverse move for scrolling up: with 8 columns, 9 total rows, 72 active slots and shiftCount
    /// 1, objects starting at (1+9)*8 % 72 = 8 go to flat index 8. It reads shiftCount at call
    /// time, so callers change it first.
    /// </summary>
    public void ShiftBottomRowToTop()
    {
        int curTop = slotsSetup.shiftCount;
        // shift the row @ totalNumRows to row @ 0
        int targetRowIndex = curTop * tableDimensions.x;
        int prevRowIndex = (curTop + slotsSetup.totalNumRows) * tableDimensions.x % GetNumActiveSlots();
        ShiftRow(prevRowIndex, targetRowIndex);
    }

    public void PositionSlotObjectAtIndex(RectTransform slotXfm, int index)
    {
        PositionSlotObjectAtIndex(slotXfm, index, index);
    }

    /// <summary>
    /// The column comes from colIndex and the row from rowIndex, letting ShiftRow keep a slot's
    /// column while sending it to another row.
    /// </summary>
    public void PositionSlotObjectAtIndex(RectTransform slotXfm, int colIndex, int rowIndex)
    {
        Vector2 targPos = slotsSetup.startPos;
        int row = rowIndex / tableDimensions.x; // eg 6 / 8 = 0
        int col = colIndex % tableDimensions.x; // eg 10 % 8 = 2 
        targPos.x += col * slotsSetup.spacing.x;
        targPos.y += row * slotsSetup.spacing.y;
        
        slotXfm.anchoredPosition = targPos;
    }

    /// <summary>
    /// Moves tableDimensions.x consecutive slot objects starting at prevRowIndex into the row that
    /// contains targetRowIndex, each keeping its column; targetRowIndex + col assumes
    /// targetRowIndex is a row start.
    /// </summary>
    public void ShiftRow(int prevRowIndex, int targetRowIndex)
    {
        for (int i = prevRowIndex, col; i < prevRowIndex + tableDimensions.x; i++)
        {
            col = i % tableDimensions.x;
            RectTransform xfmToMove = GetXfmForSlot(i);
            PositionSlotObjectAtIndex(xfmToMove, i, targetRowIndex + col);
        }
    }

    public void ResetSlotPositions()
    {
        // Only with rotateSlots: every inventory slot object is placed at its own unshifted grid
        // position.
        if (slotsSetup.rotateSlots)
        {
            int numInvSlots = GetNumInvSlots();
            for (int i = 0; i < numInvSlots; i++)
            {
                RectTransform slotXfm = GetXfmForSlot(i);
                PositionSlotObjectAtIndex(slotXfm, i);
            }
        }
    }

    /// <summary>
    /// Maps UI slot indices to inventory slot indices. Requires 'rotateSlots'.
    /// </summary>
    public int SlotIndexToInventorySlotIndex(int index)
    {
        if (slotsSetup.rotateSlots)
        {
            // Each wrap of a row past the top adds GetNumInvSlots. With 8 columns, 9 total rows,
            // 72 inventory slots and shiftCount 3: slot 5 (row 0) gets CeilToInt(3/9) = 1, so 5+72
            // = 77; slot 40 (row 5) gets CeilToInt(-2/9) = 0 and stays 40.
            int curRow = index / tableDimensions.x;
            int curRowOffset = WELVEREL_Utils.CeilToInt((slotsSetup.shiftCount - curRow) / (float)slotsSetup.totalNumRows);
            index += GetNumInvSlots() * curRowOffset;
        }

        return index;
    }

    /// <summary>
    /// Wraps an inventory slot index back onto the active slot objects, e.g. 77 % 72 = 5; the index
    /// is unchanged without rotateSlots or with no active slots.
    /// </summary>
    public int InventorySlotIndexToSlotIndex(int index)
    {
        if (slotsSetup.rotateSlots && GetNumActiveSlots() > 0)
        {
            index %= GetNumActiveSlots();
        }

        return index;
    }
}
