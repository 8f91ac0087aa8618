/*
 * Tracks one selection cursor across an ordered list of grid UIs, made of a current list position
 * (curUiIndex) and slot coordinates inside that grid. Init must run before the Set methods and
 * navigation, because it fills the map from inventory index to list position and sizes the
 * per-grid coordinate cache. UpdateJoystickInput adds stick steps to the coordinates.
 * HandleCoordinatesMovement then resolves any out-of-range value by moving to the neighbouring
 * grid named by the nav indices, or by wrapping or clamping. SetIfValid commits each grid switch
 * and remembers the coordinates of the grid being left.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class JoystickNavContainer
{
    public delegate void NavAttempt();

    /// <summary>
    /// The inventory index of the grid under the cursor, read from that grid rather than from the
    /// map.
    /// </summary>
    public int curInventoryIndex
    {
        get
        {
            return invs[curUiIndex].inventoryIndex;
        }
    }
    /// <summary>
    /// The current grid turns the selected coordinates into its own slot index.
    /// </summary>
    public int curSlotIndex
    {
        get
        {
            return invs[curUiIndex].GetIndex(selectedCoords);
        }
    }

    public bool _hideCursorMode;
    [Tooltip("Whether to try and match the selected slot coords when switching to the player inventory.\nUse when the inventories are of similar sizes and next to each other.")]
    public bool _matchPlayerInventoryCoords = true;

    public List<BaseResourceGridUI> invs = new List<BaseResourceGridUI>();
    /// <summary>
    /// Maps inventory indices, such as Inventory.PLAYER_INV_IND, to positions in invs. It is
    /// rebuilt by Init, and looking up an index that is not registered throws KeyNotFoundException.
    /// </summary>
    public readonly Dictionary<int, int> invIndexToUiIndexMap = new Dictionary<int, int>();

    public Vector2Int selectedCoords;
    public int curUiIndex;

    /// <summary>
    /// HandleCoordinatesMovement raises navLeftAttempt or navRightAttempt when the cursor is pushed
    /// past the side edge of a grid that does not wrap and has no neighbour to move to.
    /// </summary>
    public NavAttempt navRightAttempt;
    public NavAttempt navUpAttempt;
    public NavAttempt navLeftAttempt;
    public NavAttempt navDowntAttempt;

    /// <summary>
    /// The last coordinates used in each grid, indexed like invs and written by SetIfValid when the
    /// cursor leaves a grid.
    /// </summary>
    private Vector2Int[] invsCoordsCache;

    /// <summary>
    /// Every grid receives the same set, so resources deposited through any grid are collected in
    /// the one set the owning menu reports on close.
    /// </summary>
    public void SetDepositedResourcesRef(ref HashSet<int> depositedResourcesRef)
    {
        for (int x = 0; x < invs.Count; x++)
        {
            invs[x].depositedResources = depositedResourcesRef;
        }
    }
    public void Init()
    {
        invIndexToUiIndexMap.Clear();
        // The loop variable is local and leaves the curUiIndex field untouched.
        for (int curUiIndex = 0; curUiIndex < invs.Count; curUiIndex++)
        {
            BaseResourceGridUI curInv = invs[curUiIndex];
            curInv.Init(this);

            // If two grids report the same inventory index, the later grid in the list wins the
            // map entry.
            invIndexToUiIndexMap[curInv.inventoryIndex] = curUiIndex;
        }

        // The cache is allocated anew, so remembered coordinates are reset every time Init runs.
        invsCoordsCache = new Vector2Int[invs.Count];
    }
    /// <summary>
    /// Requires the player inventory to be registered in the map. If that grid is not an
    /// InventoryGridUI, it only logs an error.
    /// </summary>
    public void SetPlayerInventoryRef(GenericMachineInstanceRef machineRef)
    {       
        var ui = invs[invIndexToUiIndexMap[Inventory.PLAYER_INV_IND]];
        if (ui is InventoryGridUI invUi)
        {
            invUi.SetInventory(ref Player.instance.inventory.myInv, machineRef, Inventory.PLAYER_INV_IND);
        }
        else
        {
            Debug.LogError($"Trying to match {ui} with an inventory!", ui);
        }
    }
    public void SetInventoryRef<T>(ref T instance, GenericMachineInstanceRef machineRef, int internalEnumIndex) where T : struct, IMachineInstance<T>
    {
        var ui = invs[invIndexToUiIndexMap[internalEnumIndex]];
        if (ui is InventoryGridUI invUi)
        {
            // A negative enum index binds the player's own inventory instead of one taken from the
            // machine.
            if (internalEnumIndex >= 0)
            {
                ref var inv = ref instance.GetInventory(internalEnumIndex);
                invUi.SetInventory(ref inv, machineRef, internalEnumIndex);
            }
            else
            {
                invUi.SetInventory(ref Player.instance.inventory.myInv, machineRef, Inventory.PLAYER_INV_IND);
            }
        }
        else
        {
            Debug.LogError($"Trying to match {ui} with an inventory!", ui);
        }
    }
    public void SetInventoryAsEmpty(GenericMachineInstanceRef machineRef, int internalEnumIndex)
    {
        var ui = invs[invIndexToUiIndexMap[internalEnumIndex]];
        if (ui is InventoryGridUI invUi)
        {
            invUi.SetAsEmpty(machineRef, internalEnumIndex);         
        }
        else
        {
            Debug.LogError($"Trying to match {ui} with an inventory!", ui);
        }
    }

    public InventoryGridUI GetUIForInventoryIndex(int index) { return invs[invIndexToUiIndexMap[index]] as InventoryGridUI; }
    /// <summary>
    /// Finds the grid by reference with a linear search and returns -1 for null or for a grid not
    /// in the list.
    /// </summary>
    public int GetIndexOfUI(BaseResourceGridUI ui)
    {
        if (ui == null)
        {
            return -1;
        }
        
        for (int x = 0; x < invs.Count; x++)
        {
            if (invs[x] == ui)
            {
                return x;
            }
        }

        return -1;
    }
    /// <summary>
    /// Scrolling applies only to the player inventory grid; reading the position gives 0 when that
    /// grid is not an InventoryGridUI.
    /// </summary>
    public void ScrollTo(float scrollPosition) { if (invs[invIndexToUiIndexMap[Inventory.PLAYER_INV_IND]] is InventoryGridUI u) { u.ScrollTo(scrollPosition); } }
    public float GetScrollPosition() { return invs[invIndexToUiIndexMap[Inventory.PLAYER_INV_IND]] is InventoryGridUI u ? u.GetScrollPosition() : 0.0f; }

    /// <summary>
    /// Follows the nav index of ui in the given direction. If the target exists but cannot be
    /// selected, it recurses from the target in the same direction, so inactive grids are skipped:
    /// when A points up to an inactive B and B points up to an active C, the cursor lands on C. It
    /// returns false once the chain reaches an index outside the list.
    /// </summary>
    private bool NavInDirection(BaseResourceGridUI ui, Direction_4Way direction)
    {
        int nextNavIndex = -1;
        switch (direction)
        {
            case Direction_4Way.Up:
                nextNavIndex = ui.upNavIndex;
                break;
            case Direction_4Way.Down:
                nextNavIndex = ui.downNavIndex;
                break;
            case Direction_4Way.Left:
                nextNavIndex = ui.leftNavIndex;
                break;
            case Direction_4Way.Right:
                nextNavIndex = ui.rightNavIndex;
                break;
        }

        if (IsValidIndex(nextNavIndex))
        {
            var nextInv = invs[nextNavIndex];
            if (SetIfValid(nextNavIndex))
            {
                return true;
            }
            else
            {
                return NavInDirection(nextInv, direction);
            }
        }

        return false;
    }
    private bool SetIfValid(int index)
    {
        if (!IsValidAndActiveIndex(index))
        {
            return false;
        }

        // Worked out before curUiIndex changes, so it covers both the grid being left and the grid
        // being entered.
        bool isFromOrToPlayerInventory = (curUiIndex == invIndexToUiIndexMap[Inventory.PLAYER_INV_IND] || index == invIndexToUiIndexMap[Inventory.PLAYER_INV_IND]);

        // The saved coordinates can still be out of range, for example x = -1 during a left move.
        invsCoordsCache[curUiIndex] = selectedCoords;

        curUiIndex = index;

        // When coordinate matching is off and the move enters or leaves the player inventory, the
        // target's remembered coordinates are restored instead of keeping the current ones. A
        // negative x, which may have been saved mid-move, is raised to 0.
        if (!_matchPlayerInventoryCoords && isFromOrToPlayerInventory)
        {
            selectedCoords = invsCoordsCache[curUiIndex];
            if (selectedCoords.x < 0)
            {
                selectedCoords.x = 0;
            }
        }

        // Whichever coordinates were chosen, they are clamped to the target grid's size.
        invs[curUiIndex].ClampCoords(ref selectedCoords);

        return true;
    }
    private bool IsValidAndActiveIndex(int index) { return index >= 0 && index < invs.Count && invs[index].isActive; }
    private bool IsValidIndex(int index) { return index >= 0 && index < invs.Count; }
    /// <summary>
    /// Resolves one out-of-range axis per call and recurses until the coordinates fit. Up uses
    /// NavInDirection, which skips inactive grids, and lands on the bottom row. Down tries only the
    /// direct down neighbour and lands on row 0. Left and right land on the far column of the
    /// neighbour; with no neighbour they wrap when shouldCycle is set, or else clamp and raise the
    /// callback. For example, in a 4-column grid moving right from x = 3 gives x = 4; with no right
    /// neighbour and cycling on, x becomes 0. dontSwitchInventories keeps the cursor inside the
    /// current grid.
    /// </summary>
    public void HandleCoordinatesMovement(bool dontSwitchInventories = false)
    {
        BaseResourceGridUI curUi = invs[curUiIndex];
        if (selectedCoords.y < 0)
        {
            //try to go up
            if (!dontSwitchInventories && NavInDirection(curUi, Direction_4Way.Up))
            {//got another inventory
                // A grid with no rows gives row 0 rather than -1, which would otherwise send the
                // cursor up again on the recursive call.
                selectedCoords.y = invs[curUiIndex].tableDimensions.y > 0 ? invs[curUiIndex].tableDimensions.y - 1 : 0;
            }
            else
            {//no inventory to go up to, loop selected to start
                selectedCoords.y = 0;
            }
            
            HandleCoordinatesMovement(dontSwitchInventories);
        }
        else if (selectedCoords.y >= curUi.tableDimensions.y && selectedCoords.y > 0)
        {
            // This branch also needs y > 0, so a grid with zero rows and y = 0 counts as in range
            // instead of being handled again.
            selectedCoords.y = curUi.tableDimensions.y - 1;

            // The down neighbour is read from the grid before the switch. Unlike moving up, an
            // inactive down target is not skipped; the cursor just stays on the last row.
            if (!dontSwitchInventories && SetIfValid(curUi.downNavIndex))
            {
                selectedCoords.y = 0;
            }
            else
            {
                selectedCoords.y = curUi.tableDimensions.y - 1;
            }

            HandleCoordinatesMovement(dontSwitchInventories);
        }
        else if (selectedCoords.x < 0)
        {
            if (!dontSwitchInventories && SetIfValid(curUi.leftNavIndex))
            {
                selectedCoords.x = invs[curUiIndex].tableDimensions.x - 1;
            }
            else
            {
                // Wrapping grids jump to their last column. Non-wrapping grids stay at column 0
                // and report the blocked move through navLeftAttempt.
                selectedCoords.x = invs[curUiIndex].shouldCycle ? invs[curUiIndex].tableDimensions.x - 1 : 0;
                if (!invs[curUiIndex].shouldCycle)//just tried to cycle on a stricly nav inventory
                {
                    navLeftAttempt?.Invoke();
                }
            }

            HandleCoordinatesMovement(dontSwitchInventories);
        }
        else if (selectedCoords.x >= curUi.tableDimensions.x && selectedCoords.x > 0)
        {
            if (!dontSwitchInventories && SetIfValid(curUi.rightNavIndex))
            {
                selectedCoords.x = 0;
            }
            else
            {
                // Mirrors the left case: wrapping grids go back to column 0, and others stay on
                // the last column and raise navRightAttempt.
                selectedCoords.x = invs[curUiIndex].shouldCycle ? 0 : invs[curUiIndex].tableDimensions.x - 1;
                if (!invs[curUiIndex].shouldCycle)//just tried to cycle on a stricly nav inventory
                {
                    navRightAttempt?.Invoke();
                }
            }

            HandleCoordinatesMovement(dontSwitchInventories);
        }
    }
    public void SetToInventoryIndex(int internalEnumIndex)
    {
        // Starts at the top-left slot of the target grid.
        SetToInventoryIndex(internalEnumIndex, Vector2Int.zero);
    }
    public void SetToInventoryIndex(int internalEnumIndex, Vector2Int coords)
    {
        curUiIndex = invIndexToUiIndexMap[internalEnumIndex];
        selectedCoords = coords;
        RefreshSelectionState();
    }
    /// <summary>
    /// Only active grids are updated. The current grid highlights curSlotIndex, and every other
    /// active grid receives -1, meaning no selection.
    /// </summary>
    public void RefreshSelectionState()
    {
        for (int tableInd = 0; tableInd < invs.Count; tableInd++)
        {
            if (invs[tableInd].isActive)
            {
                invs[tableInd].Set(tableInd == curUiIndex ? curSlotIndex : -1, false);
            }
        }
    }
    public void RefreshAll(bool hardRefresh = false)
    {
        for (int tableInd = 0; tableInd < invs.Count; tableInd++)
        {
            if (invs[tableInd].isActive)
            {
                invs[tableInd].RefreshWithDefaultSettings(hardRefresh);
            }
        }
    }
    public void UpdateJoystickInput(bool dontSwitchInventories = false)
    {
        if (InputHandler.instance.GetRepeatingUINavigationInput(out Vector2Int navInput, false))
        {
            Vector2Int prevCoords = selectedCoords;
            int prevInvIndex = curUiIndex;

            selectedCoords.x += navInput.x;
            // Rows count downward, so stick up (positive y) lowers the row number.
            selectedCoords.y -= navInput.y;

            HandleCoordinatesMovement(dontSwitchInventories);

            // The tick sound plays only if the grid or slot actually changed, so pushing against a
            // clamped edge stays silent.
            if (curUiIndex != prevInvIndex || selectedCoords != prevCoords)
            {
                Player.instance.audio.cursorTickSlow.PlayRandomClip(true);
            }

            // A final clamp keeps the coordinates inside the grid that ends up selected.
            invs[curUiIndex].ClampCoords(ref selectedCoords);
        }
    }
}
