using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Grid for picking one resource, or with usesRecipes one recipe, out of those the player knows and
/// myFilterFunc lets through. The first slot is "none" (id -1). cursorUniqueId is the id under the
/// cursor, and a left click hands the clicked option (null for none) to lClickCallback.
/// </summary>
public class PickerResourceGrid : BaseResourceGridUI
{
    [SerializeField] private int numColumns = SlotsSetup.MIN_COLUMNS;
    [Tooltip("Made when there are more options than slots.")]
    [SerializeField] private ResourceSlotUI slotPrefab;
    [SerializeField] private List<ResourceSlotUI> slots = new List<ResourceSlotUI>();

    /// <summary>
    /// Lists known recipes (filtered by recipe id) instead of known resources.
    /// </summary>
    [NonSerialized] public bool usesRecipes;

    [NonSerialized] public Action<UniqueIdScriptableObject> lClickCallback;

    // Id shown at each position; position 0 is "none".
    private readonly List<int> _optionIds = new List<int>();
    // Id each slot object shows, so unchanged slots are not set again.
    private readonly List<int> _shownIds = new List<int>();
    private int _numSlotsInUse;
    private int _cursorIndex;
    private int _selectedSlot = -1;

    private int cursorIndex
    {
        get
        {
            // While the container's cursor is in this grid it is the one that counts, even before
            // the next Set.
            if (_containerRef != null && _uiIndex >= 0 && _containerRef.curUiIndex == _uiIndex)
            {
                return _containerRef.curSlotIndex;
            }
            return _cursorIndex;
        }
    }

    public int cursorUniqueId
    {
        get
        {
            int index = cursorIndex;
            // Any index outside the list reads as -1, the same as the "none" option.
            return index >= 0 && index < _optionIds.Count ? _optionIds[index] : -1;
        }
    }

    public override Vector2Int tableDimensions
    {
        get
        {
            int numOptions = _optionIds.Count;
            // Fewer options than columns narrows the table to one row. For example, 3 options with
            // 6 columns give 3x1, and 7 options with 3 columns give (7 + 2) / 3 = 3 rows.
            int columns = numColumns > 0 ? numColumns : 1;
            if (numOptions > 0 && numOptions < columns)
            {
                columns = numOptions;
            }
            return new Vector2Int(columns, (numOptions + columns - 1) / columns);
        }
    }

    public override int GetNumActiveSlots() => _numSlotsInUse;
    public override int GetNumInvSlots() => slots.Count;
    public override int GetTargetNumSlots() => _optionIds.Count;
    public override RectTransform GetXfmForSlot(int index) => slots[index].rect;

    public override void Init(JoystickNavContainer container)
    {
        base.Init(container);
        // Always navigable: there is at least the "none" option.
        _isActive = true;

        for (int i = 0; i < slots.Count; i++)
        {
            SetSlotCallbacks(i);
        }
    }

    public override void RefreshWithDefaultSettings(bool hardRefresh = false)
    {
        // Options are rebuilt first because MakeSlots sizes the slot list from their count.
        RebuildOptions();
        MakeSlots(_optionIds.Count);

        // Without slotPrefab the slot list cannot grow, so options past slots.Count stay unshown.
        _numSlotsInUse = Mathf.Min(_optionIds.Count, slots.Count);
        slotsSetup.UpdateHeight(tableDimensions.y);

        for (int i = 0; i < slots.Count; i++)
        {
            ResourceSlotUI slot = slots[i];
            if (slot == null)
            {
                continue;
            }

            bool inUse = i < _numSlotsInUse;
            WELVEREL_Utils.ToggleActive(slot.gameObject, inUse);
            int id = inUse ? _optionIds[i] : -1;
            // _shownIds starts at int.MinValue, which no id (all are -1 or above) can equal, so
            // every slot is set on its first refresh.
            if (!hardRefresh && _shownIds[i] == id)
            {
                continue;
            }

            _shownIds[i] = id;
            if (id < 0)
            {
                slot.Clear();
            }
            else if (usesRecipes)
            {
                slot.Set(GameDefines.instance.GetSchematicsRecipeDataById(id));
            }
            else
            {
                slot.Set(id);
            }
        }

        // A selection on a slot that is no longer in use is forgotten.
        if (_selectedSlot >= _numSlotsInUse)
        {
            _selectedSlot = -1;
        }
    }

    public override void Set(int selectedIndex, bool highlight = false)
    {
        // A negative index clears the selection but keeps the last cursor position.
        if (selectedIndex >= 0)
        {
            _cursorIndex = selectedIndex;
        }

        int slotIndex = selectedIndex >= 0 && selectedIndex < _numSlotsInUse ? selectedIndex : -1;
        if (slotIndex != _selectedSlot)
        {
            if (_selectedSlot >= 0 && _selectedSlot < slots.Count)
            {
                slots[_selectedSlot].SetSelected(false);
            }
            if (slotIndex >= 0)
            {
                slots[slotIndex].SetSelected(true);
            }
            _selectedSlot = slotIndex;
        }

        // Keep the cursor in view when it is moved with a controller.
        if (slotIndex >= 0 && slotsSetup.isScroll && FlowManager.instance.useController)
        {
            // The first row resets the scroll fully to the top rather than just bringing the slot
            // into view.
            if (slotIndex < tableDimensions.x)
            {
                slotsSetup.ResetScrollToTop();
            }
            else
            {
                slotsSetup.UpdateScrollViewPosition(slots[slotIndex].rect);
            }
        }
    }

    /// <summary>
    /// Moves the cursor onto the option with this id (onto "none" when it is not listed) and
    /// scrolls it into view.
    /// </summary>
    public void SnapToSelection(int uniqueId)
    {
        RebuildOptions();
        // Rebuilt first so the index matches the options currently shown.
        int index = _optionIds.IndexOf(uniqueId);
        if (index < 0)
        {
            index = 0;
        }

        _cursorIndex = index;
        if (_containerRef != null && _uiIndex >= 0)
        {
            _containerRef.curUiIndex = _uiIndex;
            _containerRef.selectedCoords = GetCoords(index);
        }

        if (slotsSetup.isScroll)
        {
            // Normalized scroll runs from 1 at the top row to 0 at the last.
            int rows = tableDimensions.y;
            int row = GetCoords(index).y;
            // For example, 5 rows with the cursor on row 2 give 1 - 2/4 = 0.5, and a single row
            // gives 1.
            slotsSetup.ScrollTo(rows > 1 ? 1f - row / (float)(rows - 1) : 1f);
        }

        Set(index);
    }

    private void RebuildOptions()
    {
        _optionIds.Clear();
        // -1 must stay at index 0: cursorUniqueId and GetOption treat negative ids as "none".
        _optionIds.Add(-1);

        if (usesRecipes)
        {
            // Without a tech tree only "none" is listed.
            if (TechTreeState.instance == null)
            {
                return;
            }
            // Sorted on a copy so that knownRecipes keeps its own order.
            List<SchematicsRecipeData> recipes = new List<SchematicsRecipeData>(TechTreeState.instance.knownRecipes);
            recipes.Sort(new SchematicsRecipeData.SchematicsRecipeDataSorter());
            foreach (SchematicsRecipeData recipe in recipes)
            {
                if (recipe != null && (myFilterFunc == null || myFilterFunc(recipe.uniqueId)))
                {
                    _optionIds.Add(recipe.uniqueId);
                }
            }
        }
        else
        {
            if (GameDefines.instance == null || GameDefines.instance.resources == null)
            {
                return;
            }
            foreach (ResourceInfo info in GameDefines.instance.resources)
            {
                if (info == null || !IsKnown(info.uniqueId))
                {
                    continue;
                }
                if (myFilterFunc == null || myFilterFunc(info.uniqueId))
                {
                    _optionIds.Add(info.uniqueId);
                }
            }
        }
    }

    private static bool IsKnown(int resId)
    {
        TechTreeState techTree = TechTreeState.instance;
        if (techTree == null)
        {
            // With no tech tree, every resource counts as known.
            return true;
        }
        // The bounds check comes before IsResourceKnown so that out-of-range ids are rejected
        // rather than looked up.
        return resId >= 0 && resId < techTree.knownResourcesArray.Length && techTree.IsResourceKnown(resId);
    }

    private UniqueIdScriptableObject GetOption(int index)
    {
        if (index < 0 || index >= _optionIds.Count || _optionIds[index] < 0)
        {
            return null;
        }
        int id = _optionIds[index];
        return usesRecipes ? GameDefines.instance.GetSchematicsRecipeDataById(id) : SaveState.GetResInfoFromId(id);
    }

    private void MakeSlots(int numNeeded)
    {
        while (_shownIds.Count < slots.Count)
        {
            // int.MinValue marks "never set" so the next refresh fills the slot.
            _shownIds.Add(int.MinValue);
        }
        if (slotPrefab == null)
        {
            return;
        }

        Transform parent = xfmForSlots != null ? xfmForSlots : transform;
        // Slots are only ever added. Surplus slots are hidden by the refresh, not destroyed.
        while (slots.Count < numNeeded)
        {
            int index = slots.Count;
            ResourceSlotUI slot = Instantiate(slotPrefab, parent);
            slot.name = slotPrefab.name + " " + index;
            slots.Add(slot);
            _shownIds.Add(int.MinValue);

            if (slot.rect != null)
            {
                PositionSlotObjectAtIndex(slot.rect, index);
            }
            slot.SetSelected(false);
            SetSlotCallbacks(index);
        }
    }

    private void SetSlotCallbacks(int index)
    {
        ResourceSlotUI slot = slots[index];
        if (slot == null)
        {
            return;
        }

        // Each closure captures its own index and slot. The click looks its option up when
        // clicked, so it follows the options as they are then.
        slot.SetCallbacks(
            () =>
            {
                slot.SetHighlighted(true);
                if (_containerRef != null && _uiIndex >= 0)
                {
                    _containerRef._hideCursorMode = false;
                    _containerRef.curUiIndex = _uiIndex;
                    _containerRef.selectedCoords = GetCoords(index);
                }
                Set(index);
            },
            () => slot.SetHighlighted(false),
            () => lClickCallback?.Invoke(GetOption(index)));
    }
}
