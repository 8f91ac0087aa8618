/*
 * Runs the 8-by-7 grid menu that picks what goes on the toolbar's currently selected key. Open
 * fills the slots and moves the cursor to the slot holding the key's current item. Each LateUpdate
 * while open moves the cursor with stick auto-repeat, plays a tick when it moves, and on submit
 * writes the highlighted item, or nothing, to the toolbar and asks the shortcut menu to close.
 * Refresh picks the list: buildable known resources when the toolbar has a buildable selected,
 * otherwise equippable inventory items, with slot 0 kept for an empty key.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class HotkeySelectionUI : MonoBehaviour
{
    public List<ResourceSlotUI> slots;
    [SerializeField] private TextMeshProUGUI selectedInfoText;

    /// <summary>
    /// Row-major index into slots: y * 8 + x, so coordinates (3, 2) give 2 * 8 + 3 = 19.
    /// </summary>
    private int selectedIndex
    {
        get
        {
            return selectedCoords.y * tableDimensions.x + selectedCoords.x;
        }
    }

    /// <summary>
    /// Resource in the highlighted slot, or null for an empty slot.
    /// </summary>
    private ResourceInfo selectedInfo
    {
        get
        {
            return slots[selectedIndex].resourceStack.info;
        }
    }

    private Vector2Int selectedCoords = new Vector2Int(0, 0);
    /// <summary>
    /// Grid width and height used for index maths and wrapping; coordinates reach slot indices 0 to
    /// 55.
    /// </summary>
    private Vector2Int tableDimensions = new Vector2Int(8, 7);
    private bool isOpen = false;

    private void Start()
    {
        Refresh();
        Set();
    }

    /// <summary>
    /// The index is captured before input so a move can be detected. The tick sound uses the repeat
    /// mode from before this frame's input, fast when the stick was already repeating at the short
    /// interval.
    /// </summary>
    private void LateUpdate() {
        int selectedInput = selectedIndex;
        bool joystickWasUsingShortWait = joystickUseShortWait;
        if (isOpen) {
            ProcessInput();
        } else {
            Reset();
        }

        if (selectedIndex != selectedInput)
        {
            Set();
            if (joystickWasUsingShortWait)
            {
                Player.instance.audio.cursorTickFast.PlayRandomClip(true);
            } else {
                Player.instance.audio.cursorTickSlow.PlayRandomClip(true);
            }
        }

        // Cleared at the end, so submit and close inputs are ignored during the first LateUpdate
        // after Open.
        firstFrameOpen = false;
    }

    /// <summary>
    /// Auto-repeat state. A first push moves at once; holding for joystickLongWait moves again and
    /// switches to repeats every joystickShortWait divided by stick magnitude. joystickThreshold is
    /// the per-axis dead zone.
    /// </summary>
    private bool joystickPushed = false;
    private float joystickThreshold = 0.3f;
    private float joystickStartTime;
    private float joystickLongWait = 0.25f;
    private float joystickShortWait = 0.11f;
    private bool joystickUseShortWait = false;
    private bool firstFrameOpen = false;

    private void ProcessInput() {
        ProcessJoystick();
        if (InputHandler.instance.UISubmit && !firstFrameOpen)
        {
            // An empty slot or an equippable item goes to the toolbar as an
            // EquippableResourceInfo; otherwise a buildable goes as a BuilderInfo. An item that is
            // neither leaves the key unchanged and the menu open.
            if (selectedInfo == null || selectedInfo.equippable) {
                if (selectedInfo != null) {
                    Player.instance.toolbar.SetToolbarKey(Player.instance.toolbar.selectedIndex, (selectedInfo as EquippableResourceInfo));
                } else {
                    Player.instance.toolbar.SetToolbarKey(Player.instance.toolbar.selectedIndex, null);
                }
                Player.instance.audio.setHotbarEntry.PlayRandomClip(true);
                Set();
                UIManager.instance.editShortcutMenu.Close();
            } else if (selectedInfo == null || selectedInfo.buildable)
            {
                if (selectedInfo != null)
                {
                    Player.instance.toolbar.SetToolbarKey(Player.instance.toolbar.selectedIndex, (selectedInfo as BuilderInfo));
                } 
                else
                {
                    Player.instance.toolbar.SetToolbarKey(Player.instance.toolbar.selectedIndex, null);
                }
                Player.instance.audio.setHotbarEntry.PlayRandomClip(true);
                Set();
                UIManager.instance.editShortcutMenu.Close();
            }
        }
        // The shortcuts-menu input also closes the menu, except on the first frame.
        if (InputHandler.instance.OpenShortcutsMenu && !firstFrameOpen) {
            UIManager.instance.editShortcutMenu.Close();
        }
    }

    private void ProcessJoystick()
    {
        // Any axis past the 0.3 dead zone counts as pushed; with both axes inside it, the repeat
        // state resets.
        if (Mathf.Abs(InputHandler.instance.UIPrimaryAxes.x) > joystickThreshold || Mathf.Abs(InputHandler.instance.UIPrimaryAxes.y) > joystickThreshold)
        {

            bool horizontalChanged = false;
            if (joystickPushed) {
                if (joystickUseShortWait) {
                    // UnscaledTimeElapsed is compared to 1 as the fraction of the wait that has
                    // passed. The short interval shrinks as the stick is pushed further: 0.11 s at
                    // magnitude 1 and 0.22 s at magnitude 0.5.
                    if (WELVEREL_Utils.UnscaledTimeElapsed(joystickStartTime, (joystickShortWait / InputHandler.instance.UIPrimaryAxes.magnitude)) >= 1f)
                    {
                        // The overshoot carries into the next interval instead of restarting from
                        // now. At magnitude 1 with a fraction of 1.2, the start becomes now - 0.2
                        // * 0.11 = now - 0.022, so the next step comes 0.088 s later and the rate
                        // doesn't drift with frame timing.
                        joystickStartTime = Time.unscaledTime - (WELVEREL_Utils.UnscaledTimeElapsed(joystickStartTime, (joystickShortWait / InputHandler.instance.UIPrimaryAxes.magnitude)) - 1f) * (joystickShortWait / InputHandler.instance.UIPrimaryAxes.magnitude);
                        horizontalChanged = true;
                    }
                } else {
                    // After the 0.25 s long wait the cursor steps again and the faster repeat
                    // takes over, timed from now.
                    if (WELVEREL_Utils.UnscaledTimeElapsed(joystickStartTime, joystickLongWait) >= 1f)
                    {
                        joystickStartTime = Time.unscaledTime;
                        joystickUseShortWait = true;
                        horizontalChanged = true;
                    }
                }
            } else {
                // A fresh push steps the cursor immediately.
                horizontalChanged = true;
                joystickPushed = true;
                joystickStartTime = Time.unscaledTime;
                joystickUseShortWait = false;
            }

            // A diagonal push moves on both axes in the same step, and positive stick y lowers the
            // row index.
            if (horizontalChanged)
            {
                if (InputHandler.instance.UIPrimaryAxes.x > joystickThreshold)
                {
                    selectedCoords += Vector2Int.right;
                }
                else if (InputHandler.instance.UIPrimaryAxes.x < -joystickThreshold)
                {
                    selectedCoords += Vector2Int.left;
                }
                if (InputHandler.instance.UIPrimaryAxes.y > joystickThreshold)
                {
                    selectedCoords += Vector2Int.down;
                }
                else if (InputHandler.instance.UIPrimaryAxes.y < -joystickThreshold)
                {
                    selectedCoords += Vector2Int.up;
                }

                // Adding the dimension before the modulo wraps both ways: x of -1 becomes 7 and 8
                // becomes 0, and rows wrap the same way within 0 to 6.
                selectedCoords.x = (selectedCoords.x + tableDimensions.x) % tableDimensions.x;
                selectedCoords.y = (selectedCoords.y + tableDimensions.y) % tableDimensions.y;
            }
        }
        else
        {
            joystickPushed = false;
            joystickUseShortWait = false;
        }

        // Clamping runs on every call, including when the stick is idle, so the coordinates stay
        // inside the grid.
        selectedCoords.x = Mathf.Clamp(selectedCoords.x, 0, tableDimensions.x - 1);
        selectedCoords.y = Mathf.Clamp(selectedCoords.y, 0, tableDimensions.y - 1);
    }

    /// <summary>
    /// Called every frame while closed, so a held stick doesn't carry auto-repeat timing into the
    /// next opening.
    /// </summary>
    private void Reset()
    {
        joystickPushed = false;
        joystickUseShortWait = false;
    }

    public void Refresh()
    {
        Clear();
        // The offset maps slot i to list index i + offset. It starts at -1 because slot 0 is
        // reserved, and rises by one for each skipped entry. With [A buildable, B not, C
        // buildable], slot 1 takes A at index 0, slot 2 skips B and takes C at index 2, and slot 3
        // finds index 3 past the end and stays empty.
        int currentResourceIndexOffset = -1;
        slots[0].SetVisible(true);
        slots[0].SetAlpha(1f);
        if (Player.instance.toolbar.selectedBuildableInfo != null)
        {
            List<ResourceInfo> knownResources = TechTreeState.instance.knownResources;
            for (int i = 1; i < slots.Count; i++)
            {
                if ((i + currentResourceIndexOffset) < knownResources.Count)
                {
                    ResourceInfo currentResourceInfo = knownResources[i + currentResourceIndexOffset];

                    while(!currentResourceInfo.buildable && i + currentResourceIndexOffset + 1 < knownResources.Count)
                    {
                        currentResourceIndexOffset += 1;
                        currentResourceInfo = knownResources[i + currentResourceIndexOffset];
                    }

                    if (i < slots.Count) {
                        slots[i].Set(currentResourceInfo);
                        slots[i].SetVisible(true);
                        slots[i].SetAlpha(1f);
                    }
                }
            }
        }
        else
        {
            // With no buildable selected, the source is the inventory's resource types, keeping
            // only equippable ones with the same skipping.
            List<ResourceInfo> playerInventoryContents = Player.instance.data.inventory.GetAllResourceTypes();
            for (int i = 1; i < slots.Count; i++)
            {
                if ((i + currentResourceIndexOffset) < playerInventoryContents.Count)
                {
                    ResourceInfo currentResourceInfo = playerInventoryContents[i + currentResourceIndexOffset];
                    while (!currentResourceInfo.equippable && i + currentResourceIndexOffset + 1 < playerInventoryContents.Count)
                    {
                        currentResourceIndexOffset += 1;
                        currentResourceInfo = playerInventoryContents[i + currentResourceIndexOffset];
                    }

                    if (i < slots.Count)
                    {
                        slots[i].Set(currentResourceInfo);
                        slots[i].SetVisible(true);
                        slots[i].SetAlpha(1f);
                    }
                }
            }
        }
        
        // Set then redraws the selection, highlight and caption against the new contents.
        Set();
    }

    private void Clear(){
        foreach(ResourceSlotUI slot in slots) {
            slot.Clear();
        }
    }

    /// <summary>
    /// Marks selected each slot whose stored id equals the toolbar key's id, and marks slot 0 when
    /// the key has no item (id -1 or below). The cursor slot is highlighted separately, and the
    /// caption shows the highlighted item's name or (Empty).
    /// </summary>
    private void Set()
    {
        int currentKey = SaveState.GetIdForResInfo(Player.instance.toolbar.selectedInfo);
        foreach(ResourceSlotUI slot in slots) {
            slot.Unhighlight();
            if (slot != null && !slot.resourceStack.isEmpty && !slot.resourceStack.isUnassigned && slot.resourceStack.id == currentKey)
            {
                slot.Select();
            } else {
                slot.Deselect();
            }
        }
        if (currentKey <= -1)
        {
            slots[0].Select();
        }
        slots[selectedIndex].Highlight();
        if (selectedInfo != null)
        {
            WELVEREL_Utils.SetLocFormatString(selectedInfoText, selectedInfo.displayName);
        }
        else
        {
            WELVEREL_Utils.SetLocFormatString(selectedInfoText, "(Empty)");
        }
    }

    /// <summary>
    /// The open sound plays only when going from closed to open; repeated calls just refresh.
    /// </summary>
    public void Open() {

        if (!isOpen) {
            Player.instance.audio.pauseMenuOpen.PlayRandomClip(true);
        }
        isOpen = true;
        firstFrameOpen = true;
        Refresh();
        int currentKey = SaveState.GetIdForResInfo(Player.instance.toolbar.selectedInfo);
        // A negative id means the key holds nothing, so the cursor goes to the first empty slot;
        // otherwise it goes to the first slot with the matching id. If nothing matches, the cursor
        // stays where it was.
        bool isEmptySelected = currentKey < 0;
        for(int i = 0; i < slots.Count; i++) {
            ResourceSlotUI currentSlot = slots[i];
            if (currentSlot != null)
            {
                if ((currentSlot.resourceStack.isEmpty && isEmptySelected) || (!currentSlot.resourceStack.isEmpty && currentSlot.resourceStack.id == currentKey))
                {
                    // Converts the index back to coordinates: slot 19 gives (19 % 8, 19 / 8) = (3,
                    // 2).
                    selectedCoords = new Vector2Int(i % tableDimensions.x, i / tableDimensions.x);
                    break;
                }
            }
        }
        Set();
    }

    /// <summary>
    /// Once isOpen is false, LateUpdate stops processing input and resets the stick state, and the
    /// toolbar's current index is selected again.
    /// </summary>
    public void Close() {
        isOpen = false;
        Player.instance.toolbar.Select(Player.instance.toolbar.selectedIndex, false, -1);
    }
}
