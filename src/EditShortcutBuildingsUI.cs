/*
 * Shows the player's known, player-craftable recipes for the current filter tab as a grid of
 * pooled slot widgets grouped under sub-headers, and lets a gamepad move a cursor through the grid
 * and pick a recipe for a toolbar shortcut. Open and a right-stick tab change rebuild the grid
 * through Refresh(true), which reuses slot and group objects from stacks instead of destroying
 * them. Another object drives the public ProcessInput, which moves the cursor or switches tabs,
 * and UpdateBuildingsMenu, which draws the highlight, scrolls the selection into view and fills
 * the inspector. The selection is kept as grid coordinates and turned into an index into
 * activeRecipeSlots, so that list's order must match the on-screen order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class EditShortcutBuildingsUI : MonoBehaviour
{
    [SerializeField] private TabFilterUI filterUI;

    [SerializeField] private GameObject contentObj;
    
    [Space(10)]
    [SerializeField] private RecipeSlotUI_ShortcutMenu recipeSlotPrefab;
    [SerializeField] private RecipeGroupUI recipeGroupPrefab;

    [Space(10)]
    [SerializeField] private RectTransform inactiveSlotsParent;
    [SerializeField] private RectTransform recipeGroupsParent;
    
    [Space(10)]
    [SerializeField] private RectTransform viewport;
    [SerializeField] private RectTransform content;
    [SerializeField] private Scrollbar scrollbar;

    [Space(10)]
    [SerializeField] private EditShortcutMenuUI shortcutMenuUI;

    [Space(10)]
    [SerializeField] private ButtonPromptUI changeTabsPrompt;

    [Space(10)]
    [Header("Inspector")]
    [SerializeField] private CanvasGroup inspectorContentMask;
    [SerializeField] private CanvasGroup inspectorNoRecipeMask;
    [SerializeField] private TextMeshProUGUI resourceName;
    [SerializeField] private TextMeshProUGUI resourceDescription;
    [SerializeField] private Image resourceIcon;

    /// <summary>
    /// Pool of hidden slot widgets parked under inactiveSlotsParent; GetNewRecipeSlot pops from it,
    /// and RecipeSlotSoftClear and ClearAll refill it.
    /// </summary>
    private Stack<RecipeSlotUI_ShortcutMenu> inactiveRecipeSlots = new Stack<RecipeSlotUI_ShortcutMenu>();
    /// <summary>
    /// Slots currently shown, in the order they were placed on screen; selectedIndex,
    /// _tempSelectedIndex and tableDimensions all index or count this list, so only Refresh may
    /// reorder it.
    /// </summary>
    private List<RecipeSlotUI_ShortcutMenu> activeRecipeSlots = new List<RecipeSlotUI_ShortcutMenu>();

    /// <summary>
    /// Group pools; activeRecipeGroups is never indexed, only iterated when every group goes back
    /// to the stack.
    /// </summary>
    private Stack<RecipeGroupUI> inactiveRecipeGroups = new Stack<RecipeGroupUI>();
    private HashSet<RecipeGroupUI> activeRecipeGroups = new HashSet<RecipeGroupUI>();

    /// <summary>
    /// Repeat timing for held sticks, in seconds at full deflection: the first repeat comes after
    /// joystickLongWait and later ones every joystickShortWait. Both are divided by stick
    /// magnitude, so at magnitude 0.5 they become 0.6 and 0.24. Below joystickThreshold the stick
    /// counts as released.
    /// </summary>
    private float joystickLongWait = 0.3f;
    private float joystickShortWait = 0.12f;
    private float joystickThreshold = 0.3f;

    /// <summary>
    /// Start times of each stick's current wait, in unscaled time, so repeats keep working when the
    /// time scale changes, including at 0.
    /// </summary>
    private float leftJoystickStartTime;
    private float rightJoystickStartTime;
    /// <summary>
    /// True once the left stick has passed its first long wait and is repeating at the short
    /// interval.
    /// </summary>
    private bool leftJoystickUseShortWait = false;
    /// <summary>
    /// Directions from the previous focused frame; a change counts as a fresh press and moves at
    /// once.
    /// </summary>
    private Direction_4Way lastLeftStickDirection = Direction_4Way.None;
    private Direction_4Way lastRightStickDirection = Direction_4Way.None;

    /// <summary>
    /// Tab index passed to filterUI.Set; it is clamped rather than wrapped.
    /// </summary>
    private int selectedFilterIndex = 0;

    private Vector2Int _selectedCoords = new Vector2Int(0,0);
    public Vector2Int selectedCoords
    {
        get
        {
            return _selectedCoords;
        }
    }
    
    /// <summary>
    /// The column count is fixed at 8, and the row count is the slot count divided by 8 with
    /// integer division. Refresh pads every header to whole rows, so after a rebuild the count
    /// divides evenly: 13 slots in one header plus 5 in another become 16 + 8 = 24 slots and 3
    /// rows.
    /// </summary>
    public Vector2Int tableDimensions
    {
        get
        {
            int horizontalCount = 8;
            return new Vector2Int(horizontalCount, activeRecipeSlots.Count/horizontalCount);
        }
    }

    /// <summary>
    /// Row-major index: coordinates (3, 2) give 8*2+3 = 19, the fourth slot of the third row, with
    /// rows counted continuously across all groups.
    /// </summary>
    public int selectedIndex
    {
        get
        {
            return tableDimensions.x * selectedCoords.y + selectedCoords.x;
        }
    }

    /// <summary>
    /// Index of the slot picked for a shortcut, or -1 for none. It is passed to every slot's
    /// SetSelected each frame whether or not this menu has focus, so the picked slot stays marked
    /// while the cursor moves.
    /// </summary>
    private int _tempSelectedIndex = -1;

    /// <summary>
    /// Set from outside; it gates input, the cursor highlight, the inspector and the tab prompt.
    /// </summary>
    [NonSerialized] public bool hasFocus;

    /// <summary>
    /// Null when the index lies past the list, as with an empty grid, and also for padding slots,
    /// which were Set with null info.
    /// </summary>
    public ResourceInfo selectedRecipe
    {
        get
        {
            if (activeRecipeSlots.Count > selectedIndex)
            {
                return activeRecipeSlots[selectedIndex].resourceType;
            }
            return null;
        }
    }

    /// <summary>
    /// Pre-builds 64 hidden slots and 5 hidden groups so early rebuilds pop from the pools; more
    /// are made on demand if a tab needs them. The Refresh(true) here returns at once unless Open
    /// has already set isOpen.
    /// </summary>
    void Start()
    {
        for (int i = 0; i < 64; i++)
        {
            var slot = Instantiate(recipeSlotPrefab, inactiveSlotsParent);
            slot.gameObject.SetActive(false);
            inactiveRecipeSlots.Push(slot);
        }

        for (int i = 0; i < 5; i++)
        {
            var slot = Instantiate(recipeGroupPrefab, recipeGroupsParent);
            slot.gameObject.SetActive(false);
            inactiveRecipeGroups.Push(slot);
        }

        filterUI.Set(0);
        Refresh(true);
    }

    /// <summary>
    /// hadFocus records this frame's focus only after the visual updates, and ProcessButtonPresses
    /// reads it, so a submit is handled only once focus has already held through one
    /// UpdateBuildingsMenu call.
    /// </summary>
    public void UpdateBuildingsMenu()
    {
        UpdateScrollviewPosition();
        UpdateButtonSuggestions();
        UpdateInspector();

        hadFocus = hasFocus;
    }

    /// <summary>
    /// Set by Open and cleared by Close; while it is false, Refresh returns at once.
    /// </summary>
    bool isOpen;

    private bool hadFocus;

    /// <summary>
    /// Sets every slot's cursor and picked flags. For the selected slot it then eases the scrollbar
    /// so the slot plus a 10-unit margin fits inside the viewport, with a 0.01 tolerance on the
    /// margin.
    /// </summary>
    void UpdateScrollviewPosition()
    {
        for (int i = 0; i < activeRecipeSlots.Count; i++)
        {
            if (hasFocus)
            {
                // Without focus only the picked mark is drawn, so a slot chosen for a shortcut
                // stays visible while focus is elsewhere.
                activeRecipeSlots[i].SetSelected(i == selectedIndex, i == _tempSelectedIndex);
            }
            else
            {
                activeRecipeSlots[i].SetSelected(false, i == _tempSelectedIndex);
            }

            if (i == selectedIndex)
            {
                var rt = activeRecipeSlots[i].rect;
                var bottomLocalPoint = viewport.InverseTransformPoint(rt.TransformPoint(Vector2.up * (rt.rect.yMin - 10 + 0.01f))).y;
                // The slot's bottom edge, less the margin, lies below the viewport, so the view
                // scrolls toward it.
                if (viewport.rect.yMin > bottomLocalPoint)
                {
                    // Scrollable range in content units, floored at 0.001 so content no taller
                    // than the viewport cannot divide by zero. For example, content 1000 tall in a
                    // 400-tall viewport gives 600; if the slot's bottom is 800 below the content
                    // origin, lengthAboveBottom is 810 - 400 = 410, and the target is (600 - 410)
                    // / 600 ≈ 0.32.
                    float contentHeight = Mathf.Clamp(content.rect.height - viewport.rect.height, 0.001f, float.MaxValue);
                    float lengthAboveBottom = Mathf.Abs(content.InverseTransformPoint(rt.TransformPoint(Vector2.up * rt.rect.yMin)).y - 10) - viewport.rect.height;
                    float normalizedValue = (contentHeight - lengthAboveBottom)/contentHeight;
                    // The Lerp factor is 10 times the unscaled frame time, about 0.17 at 60 fps,
                    // so the scrollbar covers roughly a sixth of the remaining distance each frame
                    // and eases in over several frames until the slot is in view.
                    scrollbar.value = Mathf.Lerp(scrollbar.value, normalizedValue, 10 * Time.unscaledDeltaTime);
                }
                else if (viewport.rect.yMax < viewport.InverseTransformPoint(rt.TransformPoint(Vector2.up * (rt.rect.yMax + 10 - 0.01f))).y)
                {
                    // The slot's top edge, plus the margin, is above the viewport; the target is
                    // found the same way from the distance between the slot's top and the content
                    // origin.
                    float contentHeight = content.rect.height - viewport.rect.height;
                    float bottomOfContentToTop = Mathf.Abs(content.InverseTransformPoint(rt.TransformPoint(Vector2.up * rt.rect.yMax)).y + 10);
                    float normalizedValue = (contentHeight - bottomOfContentToTop)/contentHeight;
                    scrollbar.value = Mathf.Lerp(scrollbar.value, normalizedValue, 10 * Time.unscaledDeltaTime);
                }
            }
        }
    }

    /// <summary>
    /// Updated only with focus, so the panel keeps the last selection while focus is elsewhere. A
    /// padding slot or an empty tab shows the no-recipe mask.
    /// </summary>
    void UpdateInspector()
    {
        if (hasFocus)
        {
            if (selectedRecipe != null)
            {
                inspectorNoRecipeMask.alpha = 0;
                inspectorContentMask.alpha = 1;
                var recipe = selectedRecipe;
                resourceName.text = recipe.displayName;
                resourceDescription.text = recipe.description;
                resourceIcon.sprite = recipe.sprite;
            }
            else
            {
                inspectorNoRecipeMask.alpha = 1;
                inspectorContentMask.alpha = 0;
            }
        }
    }

    void UpdateButtonSuggestions()
    {
        changeTabsPrompt.gameObject.SetActive(hasFocus);
    }

    /// <summary>
    /// Accepts only coordinates inside the current table. Anything else is logged and leaves the
    /// selection unchanged; that includes every coordinate while the table has zero rows.
    /// </summary>
    public void SetCoords(Vector2Int coords)
    {
        if (coords.x >= 0 && coords.x < tableDimensions.x && coords.y >= 0 && coords.y < tableDimensions.y)
        {
            _selectedCoords = coords;
        }
        else
        {
            Debug.LogErrorFormat("Invalid coordinates given: {0}", coords);
        }
    }

    /// <summary>
    /// Stick movement runs before button presses, so a tab change in the same call rebuilds the
    /// grid and resets the coordinates before submit reads selectedRecipe.
    /// </summary>
    public void ProcessInput()
    {
        ProcessJoystick();
        ProcessButtonPresses();
    }

    void ProcessJoystick()
    {
        // Holds the short-wait flag from before this frame's update; it selects the fast tick
        // sound further down.
        var lastWasLongWait = leftJoystickUseShortWait;
        // Without focus the short-wait state is dropped, and the method returns before the
        // last-direction fields are updated, so they keep their values from the last focused
        // frame.
        if (!hasFocus)
        {
            leftJoystickUseShortWait = false;
            return;
        }

        Direction_4Way leftStickDirection = Direction_4Way.None;
        // The dead zone applies to the combined vector. The dominant axis decides the direction,
        // and an exact diagonal counts as horizontal, so above the threshold a direction is always
        // chosen.
        if(InputHandler.instance.UIPrimaryAxes.magnitude > joystickThreshold)
        {
            bool goOnceFromStop = false;
            if(Mathf.Abs(InputHandler.instance.UIPrimaryAxes.y) > Mathf.Abs(InputHandler.instance.UIPrimaryAxes.x))
                leftStickDirection = InputHandler.instance.UIPrimaryAxes.y > 0 ? Direction_4Way.Up : Direction_4Way.Down;
            else if(Mathf.Abs(InputHandler.instance.UIPrimaryAxes.x) >= Mathf.Abs(InputHandler.instance.UIPrimaryAxes.y))
                leftStickDirection = InputHandler.instance.UIPrimaryAxes.x > 0 ? Direction_4Way.Right : Direction_4Way.Left;

            if(leftStickDirection != Direction_4Way.None)
            {
                // A new direction moves at once and starts the long wait.
                if(leftStickDirection != lastLeftStickDirection)
                {
                    goOnceFromStop = true;
                    leftJoystickStartTime = Time.unscaledTime;
                    leftJoystickUseShortWait = false;
                }
                else if(leftJoystickUseShortWait)
                {
                    // The helper's result is compared to 1, so it is used as the fraction of
                    // joystickShortWait/magnitude that has passed since the start time.
                    bool finishedShortWait = WELVEREL_Utils.UnscaledTimeElapsed(leftJoystickStartTime, joystickShortWait / InputHandler.instance.UIPrimaryAxes.magnitude) >= 1;
                    if(finishedShortWait)
                    {
                        // Backdates the start by the overshoot so repeats keep a steady rhythm
                        // despite frame timing. With a 0.12 s period and 0.15 s elapsed (ratio
                        // 1.25), the start becomes now minus 0.03 s, so the next move comes 0.09 s
                        // later.
                        leftJoystickStartTime = Time.unscaledTime - (WELVEREL_Utils.UnscaledTimeElapsed(leftJoystickStartTime, joystickShortWait / InputHandler.instance.UIPrimaryAxes.magnitude) - 1)*joystickShortWait / InputHandler.instance.UIPrimaryAxes.magnitude;
                        goOnceFromStop = true;
                    }
                }
                else
                {
                    // On the first hold, after joystickLongWait/magnitude the cursor moves once
                    // and switches to short repeats: at full tilt that is 0.3 s, then every 0.12
                    // s.
                    bool finishedLongWait = WELVEREL_Utils.UnscaledTimeElapsed(leftJoystickStartTime, joystickLongWait / InputHandler.instance.UIPrimaryAxes.magnitude) >= 1;
                    if(finishedLongWait)
                    {
                        leftJoystickStartTime = Time.unscaledTime;
                        leftJoystickUseShortWait = true;
                        goOnceFromStop = true;
                    }
                }
            }
            else
            {
                leftJoystickUseShortWait = false;
            }
            // Index before the move, compared after wrapping to decide whether a tick sound plays.
            var indexBeforeShift = selectedIndex;
            if(goOnceFromStop)
            {
                // Up lowers y and Down raises it, because row 0 is the first row in
                // activeRecipeSlots.
                switch(leftStickDirection)
                {
                    case Direction_4Way.Up:
                        this._selectedCoords -= Vector2Int.up;
                        break;
                    case Direction_4Way.Down:
                        this._selectedCoords += Vector2Int.up;
                        break;
                    case Direction_4Way.Right:
                        this._selectedCoords += Vector2Int.right;
                        break;
                    case Direction_4Way.Left:
                        this._selectedCoords -= Vector2Int.right;
                        break;
                }
            }
            
            // Wraps the row into [0, rows) so moving up from the top row lands on the bottom one.
            // If the table has zero rows (no active slots), the row stays at 0.
            this._selectedCoords.y = tableDimensions.y > 0 ? (this.selectedCoords.y + tableDimensions.y) % tableDimensions.y : 0;
            // Columns wrap on their own without changing row, so Right from (7, 2) gives (0, 2).
            // Both wraps run on every frame the stick is past the dead zone, not only on a move.
            this._selectedCoords.x = (this.selectedCoords.x + tableDimensions.x) % tableDimensions.x;
            
            // No sound plays when the index is unchanged, as with Up or Down while there is a
            // single row.
            if (indexBeforeShift != this.selectedIndex)
            {
                // The first repeat after the long wait still plays the slow tick, since the
                // short-wait flag was set only this frame; later repeats play the fast one.
                if (lastWasLongWait)
                {
                    Player.instance.audio.cursorTickFast.PlayRandomClip();
                }
                else
                {
                    Player.instance.audio.cursorTickSlow.PlayRandomClip();
                }
            }
        }
        else
        {
            leftJoystickUseShortWait = false;
        }

        // The right stick switches tabs using only its horizontal axis. It repeats at the long
        // interval, scaled by the full stick magnitude, and never shortens.
        Direction_4Way rightStickDirection = Direction_4Way.None;
        if(Mathf.Abs(InputHandler.instance.UISecondaryAxes.x) > joystickThreshold)
        {
            bool goOnceFromStop = false;
            rightStickDirection = InputHandler.instance.UISecondaryAxes.x > 0 ? Direction_4Way.Right : Direction_4Way.Left;

            if(rightStickDirection != Direction_4Way.None)
            {
                if(rightStickDirection != lastRightStickDirection)
                {
                    goOnceFromStop = true;
                    rightJoystickStartTime = Time.unscaledTime;
                }
                else   if(WELVEREL_Utils.UnscaledTimeElapsed(rightJoystickStartTime, joystickLongWait / InputHandler.instance.UISecondaryAxes.magnitude) >= 1)
                {
                    rightJoystickStartTime = Time.unscaledTime;
                    goOnceFromStop = true;
                }
            }

            if(goOnceFromStop)
            {
                if (rightStickDirection == Direction_4Way.Right || rightStickDirection == Direction_4Way.Left)
                {
                    var prevIndex = selectedFilterIndex;
                    switch (rightStickDirection)
                    {
                        case Direction_4Way.Right:
                            selectedFilterIndex++;
                            break;
                        case Direction_4Way.Left:
                            selectedFilterIndex--;
                            break;
                    }
                    
                    // Tabs stop at both ends rather than wrapping. The tick plays only on a real
                    // change, but the cursor reset, filterUI.Set and the rebuild run on every
                    // step, including one clamped at an end.
                    selectedFilterIndex = Mathf.Clamp(selectedFilterIndex, 0, this.filterUI.numFilters-1);

                    if(selectedFilterIndex != prevIndex)
                        Player.instance.audio.changeTabTick.PlayRandomClip();
                    
                    _selectedCoords = Vector2Int.zero;
                    filterUI.Set(selectedFilterIndex);
                    Refresh(true);
                }
            }
        }

        // Stored even below the threshold as None, so releasing the stick and pushing the same way
        // again counts as a new press.
        lastLeftStickDirection = leftStickDirection;
        lastRightStickDirection = rightStickDirection;
    }

    /// <summary>
    /// Requires focus both now and at the last UpdateBuildingsMenu. Submit on a buildable recipe
    /// starts a shortcut; on a padding slot or a non-buildable recipe it plays the error sound.
    /// Without submit, the shortcut button toggles toolbar focus through the UIManager menu.
    /// </summary>
    void ProcessButtonPresses()
    {
        if (!hasFocus) return;
        if (!hadFocus) return;

        var canCreate = selectedRecipe != null && selectedRecipe.buildable;
        if (InputHandler.instance.UISubmit && canCreate)
        {
            TryCreateShortcut();
        }
        else if (InputHandler.instance.UISubmit)
        {
            Player.instance.audio.error.PlayRandomClip();
        }
        else if (InputHandler.instance.AddToolbarShortcut)
        {
            UIManager.instance.editShortcutMenu.ToggleToolbarFocus();
        }
    }

    /// <summary>
    /// Bounds-checked, so -1 after ClearTempSelection, or an index left past the end by a rebuild,
    /// returns null.
    /// </summary>
    public ResourceInfo tempSelectedInfo
    {
        get
        {
            if (_tempSelectedIndex < 0 || _tempSelectedIndex >= activeRecipeSlots.Count)
            {
                return null;
            }
            return activeRecipeSlots[_tempSelectedIndex].resourceType;
        }
    }

    /// <summary>
    /// Records the cursor slot as the picked one, hands its info to the shortcut menu and marks the
    /// slot at once rather than waiting for UpdateScrollviewPosition. The first flag is always true
    /// here, since both indices are equal.
    /// </summary>
    void TryCreateShortcut()
    {
        _tempSelectedIndex = selectedIndex;
        shortcutMenuUI.ToggleToolbarFocus(tempSelectedInfo);
        activeRecipeSlots[_tempSelectedIndex].SetSelected(_tempSelectedIndex == selectedIndex, true);
    }

    /// <summary>
    /// Unmarks the picked slot if it is still in range, then resets to -1; with nothing picked, the
    /// bounds check skips the unmarking.
    /// </summary>
    public void ClearTempSelection()
    {
        if (_tempSelectedIndex >= 0 && _tempSelectedIndex < activeRecipeSlots.Count)
        {
            activeRecipeSlots[_tempSelectedIndex].SetSelected(_tempSelectedIndex == selectedIndex, false);
        }
        _tempSelectedIndex = -1;
    }

    /// <summary>
    /// Used for slots taken from the previous grid, which are already active, so unlike
    /// GetNewRecipeSlot it does not call SetActive. The slot gets the recipe's index from the
    /// player's toolbar.
    /// </summary>
    void SetRecipeSlot(RecipeSlotUI_ShortcutMenu newSlot, ResourceInfo info, RecipeGroupUI group)
    {
        newSlot.transform.SetParent(group.gridParent);
        newSlot.Set(info, Player.instance.toolbar.GetInfoSetIndex(info));
        activeRecipeSlots.Add(newSlot);
    }

    /// <summary>
    /// Pops a pooled slot, activates it and appends it to activeRecipeSlots. If the pool is empty,
    /// it adds one new hidden slot to the pool and calls itself, which then pops that slot, so
    /// recursion goes only one level deep.
    /// </summary>
    RecipeSlotUI_ShortcutMenu GetNewRecipeSlot(ResourceInfo info, RecipeGroupUI group)
    {
        if (inactiveRecipeSlots.Count > 0)
        {
            var slot = inactiveRecipeSlots.Pop();
            slot.transform.SetParent(group.gridParent);
            slot.Set(info, Player.instance.toolbar.GetInfoSetIndex(info));
            slot.gameObject.SetActive(true);
            activeRecipeSlots.Add(slot);
            return slot;
        }
        var newSlot = Instantiate(recipeSlotPrefab, inactiveSlotsParent);
        newSlot.gameObject.SetActive(false);
        inactiveRecipeSlots.Push(newSlot);
        return GetNewRecipeSlot(info, group);
    }

    /// <summary>
    /// Same pooling as for slots. Groups are not reparented, since pooled groups already live under
    /// recipeGroupsParent.
    /// </summary>
    RecipeGroupUI GetNewRecipeGroup(SchematicsSubHeader header)
    {
        if (inactiveRecipeGroups.Count > 0)
        {
            var slot = inactiveRecipeGroups.Pop();
            slot.Set(header);
            slot.gameObject.SetActive(true);
            activeRecipeGroups.Add(slot);
            return slot;
        }
        var newSlot = Instantiate(recipeGroupPrefab, recipeGroupsParent);
        newSlot.gameObject.SetActive(false);
        inactiveRecipeGroups.Push(newSlot);
        return GetNewRecipeGroup(header);
    }

    /// <summary>
    /// A hard refresh rebuilds the grid for the current tab. A soft refresh keeps the layout and
    /// only re-sends each real slot its current toolbar index.
    /// </summary>
    public void Refresh(bool hardRefresh=false)
    {
        if (!isOpen) return;
        if (hardRefresh)
        {
            // Every group goes back to the pool, but the old slots are held in recipeSlotsToReuse
            // so they can be moved into new groups without being hidden and reshown.
            RecipeGroupHardClear();

            List<ResourceInfo> infosToAdd = new List<ResourceInfo>();
            List<RecipeSlotUI_ShortcutMenu> recipeSlotsToReuse = new List<RecipeSlotUI_ShortcutMenu>();
            recipeSlotsToReuse.AddRange(activeRecipeSlots);
            activeRecipeSlots.Clear();

            // Keeps known, player-craftable recipes whose first output belongs to a header tagged
            // for the current tab; only outputTypes[0] is considered.
            for(int i = 0; i < TechTreeState.instance.knownRecipes.Count; i++)
            {
                var recipe = TechTreeState.instance.knownRecipes[i];
                if (recipe.IsPlayerCraftable())
                {
                    var resource = recipe.outputTypes[0];
                    if (resource.headerType.filterTag == filterUI.currentTag)
                        infosToAdd.Add(resource);
                }
            }

            infosToAdd.Sort(new ResourceInfo.ResourceInfoSorter());

            // The shared header list in TechTreeState is copied before sorting, so its own order
            // is kept. The tab's headers are looked up by the tag's order value.
            List<SchematicsSubHeader> headers = new List<SchematicsSubHeader>(TechTreeState.instance.knownRecipeHeaders[this.filterUI.currentTag.order]);
            headers.Sort();

                for(int i = 0; i < headers.Count; i++)
                {
                    var header = headers[i];
                    var recipeGroup = GetNewRecipeGroup(header);
                    // Moving each group to the last sibling stacks the groups in sorted header
                    // order, which matches the order their slots enter activeRecipeSlots.
                    recipeGroup.transform.SetAsLastSibling();

                    // Filtering the sorted list keeps the sorter's order within each header. A
                    // header with no matching recipes still gets an empty group but adds no rows.
                    List<ResourceInfo> infosToAddInHeader = new List<ResourceInfo>();
                    foreach (var resource in infosToAdd)
                    {
                        if (resource.headerType == header)
                        {
                            infosToAddInHeader.Add(resource);
                        }
                    }

                    // j advances once per column, filling whole rows and padding the last one with
                    // null slots. For 10 recipes, j runs 0-7 in row one and 8-15 in row two, where
                    // 10-15 become empty slots: 16 slots in total.
                    for (int j = 0; j < infosToAddInHeader.Count;)
                    {
                        for (int k = 0; k < tableDimensions.x; k++)
                        {
                            if (j < infosToAddInHeader.Count)
                            {
                                RecipeSlotUI_ShortcutMenu newSlot;
                                if (recipeSlotsToReuse.Count > 0)
                                {
                                    // Taking from the end lets the reuse list shrink without
                                    // shifting its elements.
                                    newSlot = recipeSlotsToReuse[recipeSlotsToReuse.Count-1];
                                    recipeSlotsToReuse.RemoveAt(recipeSlotsToReuse.Count-1);
                                    SetRecipeSlot(newSlot, infosToAddInHeader[j], recipeGroup);
                                }
                                else
                                {
                                    newSlot = GetNewRecipeSlot(infosToAddInHeader[j], recipeGroup);
                                }
                                newSlot.transform.SetAsLastSibling();
                            }
                            else 
                            {
                                RecipeSlotUI_ShortcutMenu newSlot;
                                if (recipeSlotsToReuse.Count > 0)
                                {
                                    newSlot = recipeSlotsToReuse[recipeSlotsToReuse.Count-1];
                                    recipeSlotsToReuse.RemoveAt(recipeSlotsToReuse.Count-1);
                                    SetRecipeSlot(newSlot, null, recipeGroup);
                                }
                                else
                                {
                                    newSlot = GetNewRecipeSlot(null, recipeGroup);
                                }
                                newSlot.transform.SetAsLastSibling();
                            }
                            j++;
                        }
                    }
                }

            // Old slots the new layout did not need go back to the pool. They are already out of
            // activeRecipeSlots, so only the hiding and reparenting take effect.
            RecipeSlotSoftClear(recipeSlotsToReuse);
        }
        else
        {
            // Padding slots are skipped, since they have no resource.
            foreach (var recipeSlot in activeRecipeSlots)
            {
                if (recipeSlot.resourceType != null)
                {
                    recipeSlot.Set(recipeSlot.resourceType, Player.instance.toolbar.GetInfoSetIndex(recipeSlot.resourceType));
                }
            }
        }
    }

    /// <summary>
    /// Returns every shown group to the pool and empties the active set; slots are left as they
    /// are.
    /// </summary>
    void RecipeGroupHardClear()
    {
        foreach (var activeSlot in activeRecipeGroups)
        {
            activeSlot.gameObject.SetActive(false);
            inactiveRecipeGroups.Push(activeSlot);
        }
        activeRecipeGroups.Clear();
    }

    /// <summary>
    /// Hides, reparents and pools each given slot, and removes it from activeRecipeSlots if it is
    /// there.
    /// </summary>
    void RecipeSlotSoftClear(List<RecipeSlotUI_ShortcutMenu> slotsToClear)
    {
        foreach (var activeSlot in slotsToClear)
        {
            activeSlot.transform.SetParent(inactiveSlotsParent);
            activeSlot.gameObject.SetActive(false);
            inactiveRecipeSlots.Push(activeSlot);
            activeRecipeSlots.Remove(activeSlot);
        }
    }

    /// <summary>
    /// Returns all slots and groups to their pools and empties both active collections.
    /// </summary>
    void ClearAll()
    {
        foreach (var activeSlot in activeRecipeSlots)
        {
            activeSlot.transform.SetParent(inactiveSlotsParent);
            activeSlot.gameObject.SetActive(false);
            inactiveRecipeSlots.Push(activeSlot);
        }
        activeRecipeSlots.Clear();
        foreach (var activeSlot in activeRecipeGroups)
        {
            activeSlot.gameObject.SetActive(false);
            inactiveRecipeGroups.Push(activeSlot);
        }
        activeRecipeGroups.Clear();
    }

    /// <summary>
    /// isOpen is set before the rebuild, since Refresh does nothing while closed. The selected
    /// coordinates are not reset here.
    /// </summary>
    public void Open()
    {
        isOpen = true;
        Refresh(true);
    }

    /// <summary>
    /// Only blocks later refreshes; the grid and the pools stay as they are.
    /// </summary>
    public void Close()
    {
        isOpen = false;
    }
}
