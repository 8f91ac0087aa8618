/*
 * Drives the player-inventory page of the combined inventory and crafting menu. Start wires mouse
 * regions and cross-panel navigation. While the page is open it refreshes the grid, an inspector
 * panel for the selected stack, and the context-dependent button prompts. The selection lives in
 * the joystick navigation container, so the selected index, coordinates and shown stack are read
 * from it on demand rather than stored here. Open and Close bracket the page's lifetime, toggling
 * the preview render camera and saving and restoring the scroll position. Input runs only while
 * the page has focus.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Rewired;
using System;
using TMPro;
using Unity.Collections;
using UnityEngine.SocialPlatforms.Impl;
using UnityEngine.EventSystems;
using UnityEngine.Experimental.Rendering;
using Unity.Burst;

public class InventoryPageUI : MonoBehaviour {
    /// <summary>
    /// Overwritten in Start by the UI of the player-inventory grid, so the Inspector value matters
    /// only until Start runs.
    /// </summary>
    [SerializeField] private InventoryUI inventoryUI;
    private InventoryGridUI inventoryGridUI;

    [Space(10)]
    [SerializeField] private InventoryAndCraftingUI combinedMenuUI;
    [SerializeField] private JoystickNavContainer inventoryNav;

    [SerializeField] private MouseInteraction craftingSectionMouseover;
    [SerializeField] private MouseInteraction background;
    [Header("UI Refs")]
    [SerializeField] private GameObject contentObj;
    [SerializeField] private Camera renderCamera;
    [SerializeField] private RawImage renderImage;
    [SerializeField] private TextMeshProUGUI selectedInfoName;
    [SerializeField] private TextMeshProUGUI selectedInfoDescription;
    [SerializeField] private TextMeshProUGUI selectedInfoQuantity;
    [SerializeField] private Image selectedInfoIcon;

    [SerializeField] private CanvasGroup isBuildingMask;
    [SerializeField] private CanvasGroup isEquipmentMask;

    [Space(10)]
    [SerializeField] private CanvasGroup inspectorMask;
    [SerializeField] private CanvasGroup inspectorContentMask;
    [SerializeField] private CanvasGroup inspectorNoResourceMask;
    [SerializeField] private CanvasGroup mainMask;

    [Header("Button Prompts")]
    [SerializeField] private ButtonPromptUI buildPrompt;
    [SerializeField] private ButtonPromptUI navigatePrompt;
    [SerializeField] private ButtonPromptUI exitMenuPrompt;
    [SerializeField] private ButtonPromptUI sortButtonPrompt;

    [Header("Mouse Button Prompts")]
    [SerializeField] private ButtonPromptUI pickUpDropMKBBP;
    [SerializeField] private ButtonPromptUI pickUpSplitStackBP;
    [SerializeField] private ButtonPromptUI drop1BP;
    [SerializeField] private ButtonPromptUI assignToPrimarySlotBP;
    [SerializeField] private ButtonPromptUI assignToSecondarySlotBP;

    /// <summary>
    /// Time the right stick entered its current horizontal direction, or was last restarted by the
    /// repeat timer in ProcessJoystick.
    /// </summary>
    private float rightJoystickStartTime;
    private Direction_4Way lastRightStickDirection;
    
    public Vector2Int selectedCoords {get { return inventoryNav.selectedCoords; }}
    /// <summary>
    /// Coordinates pass through the current grid's ClampCoords before being stored, so a caller may
    /// hand in coordinates computed against another panel's layout.
    /// </summary>
    public void SetCoords(Vector2Int coords) {
        inventoryNav.invs[inventoryNav.curUiIndex].ClampCoords(ref coords);
        inventoryNav.selectedCoords = coords;
    }
    public int selectedIndex {get {return inventoryNav.curSlotIndex;}}
    /// <summary>
    /// A new stack is built on every read from the slot's id and quantity. A missing slot, an unset
    /// slot or a grayed-out slot all yield an empty stack, so grayed-out items show as nothing in
    /// the inspector.
    /// </summary>
    private ResourceStack selectedStack {
        get {
            var slotUI = inventoryUI.GetSlot(selectedIndex);
            if(slotUI != null && slotUI.hasResourceSet && !slotUI.grayedOut) {
                return ResourceStack.CreateSimpleStack(slotUI.curResourceId, slotUI.resourceQuantity);
            } else {
                return ResourceStack.CreateEmptyStack();
            }
        }
    }
    /// <summary>
    /// Goes through selectedStack, so each read queries the slot again.
    /// </summary>
    public ResourceInfo selectedInfo { get { return selectedStack.info; } }
    [NonSerialized] public bool hasFocus = false;
    private bool isOpen = false;
    [NonSerialized] public BuilderInfo tempSelectedBuilding;
    /// <summary>
    /// Scroll position restored by Open; it is saved by Close, and 1 is used before any Close has
    /// run.
    /// </summary>
    private float _cachedScrollPosition = 1f;
    /// <summary>
    /// Set by Open and consumed by the next UpdateInventoryPage call.
    /// </summary>
    private bool isFirstFrameOpen = false;

    void Start() {
        inventoryNav.Init();
        inventoryGridUI = inventoryNav.GetUIForInventoryIndex(Inventory.PLAYER_INV_IND); // <- any other player inventory indicies would  go here
        inventoryUI = inventoryGridUI.ui;
        // The first callback hands focus to the crafting side via MouseoverSwitchFocus(false). The
        // third and fourth cancel any stack held by the mouse cursor buffer.
        craftingSectionMouseover.SetCallbacks(
            () => { combinedMenuUI.MouseoverSwitchFocus(false); },
            null,
            () => { MouseCursorBuffer.instance.TryCancel(); },
            () => { MouseCursorBuffer.instance.TryCancel(); }
        );
        background.SetCallbacks(
            null,
            null,
            () => {
                MouseCursorBuffer.instance.TryCancel();
            },
            () =>  {
                MouseCursorBuffer.instance.TryCancel();
            }
        );
        // Refresh returns at once unless Open has already run, because isOpen starts false.
        Refresh(hardRefresh: true);
        Set();
        // When navigation tries to move right past the grid, control jumps to the recipe page
        // instead.
        inventoryNav.navRightAttempt += CrossInventoryNavCallback;
    }

    /// <summary>
    /// Uses the world-space y of the selected slot to pick the recipe slot at the nearest height.
    /// SwitchFocus runs with setCoords false so that it does not overwrite the coordinates set
    /// right after it.
    /// </summary>
    private void CrossInventoryNavCallback() {
        var selectedInvPos = inventoryUI.GetSlot(selectedIndex).rect.position;
        var closestCoord = combinedMenuUI.recipePage.GetClosestSlotCoordFromYPosition(selectedInvPos.y);
        combinedMenuUI.SwitchFocus(setCoords: false, returnToLastCoord: true);
        combinedMenuUI.recipePage.SetCoords(closestCoord);
    }

    /// <summary>
    /// Only the first slot of each row (table index width × row) is measured, and the row with the
    /// smallest vertical distance wins. The strict &lt; keeps the earlier row on ties. The returned
    /// x is always the last column.
    /// </summary>
    public Vector2Int GetClosestSlotCoordFromYPosition(float yPosition) {
        // Cache the closest position and coordinates
        float closestYDistance = float.MaxValue;
        int closestSlotYCoord = 0;

        for(int slotYCoord = 0; slotYCoord < inventoryGridUI.tableDimensions.y; slotYCoord++) {
            int slotIndex = inventoryGridUI.tableDimensions.x * slotYCoord;
            Vector3 slotWorldPosition = inventoryUI.GetSlot(slotIndex).rect.position;

            float yDist = WELVEREL_Utils.Abs(yPosition - slotWorldPosition.y);
            if(yDist < closestYDistance) {
                closestYDistance = yDist;
                closestSlotYCoord = slotYCoord;
            }
        }

        // convert closest y coord to inventory index
        closestSlotYCoord = Mathf.CeilToInt(((float)inventoryGridUI.SlotIndexToInventorySlotIndex(inventoryGridUI.tableDimensions.x * closestSlotYCoord))  / (float)inventoryGridUI.tableDimensions.x);

        // return closest slot coord
        return new Vector2Int(inventoryGridUI.tableDimensions.x - 1, closestSlotYCoord);
    }

    /// <summary>
    /// Builds a new render target sized to the UI camera's pixels with a 24-bit depth buffer. It is
    /// assigned to both the preview camera and the RawImage, so the image shows what the camera
    /// renders.
    /// </summary>
    public void InitRenderTexture() {
        WELVEREL_Utils.ClearRenderTexture(renderCamera.targetTexture);
        renderCamera.aspect = (float)Screen.width / Screen.height;
        var rt = new RenderTexture(Player.instance.uiCamera.pixelWidth, Player.instance.uiCamera.pixelHeight, 24, GraphicsFormat.R8G8B8A8_UNorm);
        renderCamera.targetTexture = rt;
        renderImage.texture = rt;
    }
    
    public void UpdateInventoryPage() {
        // On the first frame after Open, button suggestions are skipped because Open's Refresh has
        // just updated them.
        if(isFirstFrameOpen) {
            isFirstFrameOpen = false;
            Set();
            UpdateInspector();
        } else {
            int curInvIndex = selectedIndex;
            UpdateInspector();
            UpdateButtonSuggestions();
            Set();
        }
    }

    /// <summary>
    /// Hiding the cursor makes HasMouseOver return false even while the page has focus.
    /// </summary>
    public void DeselectAll() { inventoryNav._hideCursorMode = true; }
    public bool HasMouseOver() {
        return hasFocus && !inventoryNav._hideCursorMode;
    }
    /// <summary>
    /// Reads the inventory's stack array directly at the cursor index and returns null when the
    /// index is out of range. Unlike selectedStack, it ignores the slot's grayed-out state.
    /// </summary>
    public ResourceInfo GetCurrentMouseOverRes() {
        ref var stacks = ref inventoryGridUI.ui.inventory.myStacks;
        var tableIndex = inventoryNav.curSlotIndex;
        if(stacks.Length > tableIndex && tableIndex >= 0) { return stacks[tableIndex].info; }
        else {return null; }
    }
    
    private void UpdateInspector() {
        // The inspector shows only while this page has focus, and the main area dims to 0.2 alpha
        // when focus is elsewhere.
        WELVEREL_Utils.ToggleAlpha(inspectorMask, hasFocus);
        mainMask.alpha = hasFocus ? 1: 0.2f;
        
        if(hasFocus) {
            var stack = selectedStack;
            bool isValidResource = !stack.isEmpty;
            // The content mask and the no-resource mask are mutually exclusive. The text fields
            // are written only for a valid resource, so they keep stale values while hidden.
            WELVEREL_Utils.ToggleAlpha(inspectorContentMask, isValidResource);
            WELVEREL_Utils.ToggleAlpha(inspectorNoResourceMask, !isValidResource);
            if(isValidResource) {
                WELVEREL_Utils.SetLocFormatString(selectedInfoName, stack.info.displayName);
                WELVEREL_Utils.SetLocFormatString(selectedInfoDescription, stack.info.description);
                selectedInfoIcon.sprite = stack.info.sprite;
                WELVEREL_Utils.SetLocFormatString(selectedInfoQuantity, "{0}", stack.count);

                // The building and equipment badges depend on the runtime type of the info.
                WELVEREL_Utils.ToggleAlpha(isBuildingMask, stack.info is BuilderInfo);
                WELVEREL_Utils.ToggleAlpha(isEquipmentMask, stack.info is EquippableResourceInfo);
            }
        }
    }
    /// <summary>
    /// Mouse-only prompts are touched only when no controller is in use, so with a controller they
    /// keep whatever state they last had.
    /// </summary>
    public void UpdateButtonSuggestions() {
        buildPrompt.gameObject.SetActive(hasFocus && selectedInfo != null && selectedInfo.buildable);
        sortButtonPrompt.gameObject.SetActive(hasFocus);
        
        if(!FlowManager.instance.useController) {
            var cursorStack = MouseCursorBuffer.instance.uiStack;
            // With nothing held, the prompts offer picking up or splitting a stack. While holding
            // a stack, they offer dropping it all or dropping one, showing the held resource's
            // sprite.
            if(cursorStack.isEmpty) {
                pickUpDropMKBBP.SetPromptText(LocsUtility.TranslateString("Pick Up Stack"));
                pickUpSplitStackBP.gameObject.SetActive(true);
                drop1BP.gameObject.SetActive(false);
            } else {
                pickUpDropMKBBP.SetPromptText(LocsUtility.TranslateString("Drop Stack"));
                pickUpSplitStackBP.gameObject.SetActive(false);
                drop1BP.gameObject.SetActive(true);
                drop1BP.SetResourceImage(SaveState.GetResInfoFromId(cursorStack.id).rawSprite);
            }
            
            // assign to slot buttons
            if(selectedInfo != null) {
                // The assign prompts appear for any selected resource but are dimmed to 0.1 alpha
                // unless it can be equipped or built.
                bool resIndexValidForAssignment = (selectedInfo.equippable || selectedInfo.buildable);
                assignToPrimarySlotBP.gameObject.SetActive(true);
                assignToSecondarySlotBP.gameObject.SetActive(true);
                assignToPrimarySlotBP.SetAlpha(resIndexValidForAssignment ? 1 : 0.1f);
                assignToSecondarySlotBP.SetAlpha(resIndexValidForAssignment ? 1 : 0.1f);
            } else {
                assignToPrimarySlotBP.gameObject.SetActive(false);
                assignToSecondarySlotBP.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Requires selectedInfo to be non-null. The cast throws if a buildable info is not a
    /// BuilderInfo.
    /// </summary>
    public void SetTempBuilding() {
        if(selectedInfo.buildable) {
            Player.instance.toolbar.CancelHidingShortcut();
            tempSelectedBuilding = (BuilderInfo)selectedInfo;
            Player.instance.audio.enterBuildMode.PlayRandomClip();
            Player.instance.toolbar.Select(-1);
            Player.instance.toolbar.RefreshToolbars();
            Player.instance.toolbar.Refresh();
        }
    }
    /// <summary>
    /// Reselects the toolbar's current index, then refreshes both toolbar views.
    /// </summary>
    public void ClearTempSelectedBuilding() {
        tempSelectedBuilding = null;
        Player.instance.toolbar.Select(Player.instance.toolbar.selectedIndex, false, -1);
        Player.instance.toolbar.RefreshToolbars();
        Player.instance.toolbar.Refresh();
    }

    public void ProcessInput() {
        if (!hasFocus) { return; }
        ProcessJoystick();
        ProcessButtonPresses();
    }

    /// <summary>
    /// Horizontal right-stick timing: the start time restarts whenever the direction changes, and
    /// also while it is held. The duration passed is 0.24 seconds divided by stick magnitude, e.g.
    /// 0.48 at half deflection, so a harder push restarts it sooner.
    /// </summary>
    private void ProcessJoystick() {
        if(!hasFocus) { return; }

        if(hasFocus) {
            inventoryNav.UpdateJoystickInput();
        }

        Direction_4Way direction = Direction_4Way.None;
        if(JoystickHelper.stick2OverThreshold_x) {
            direction = InputHandler.instance.UISecondaryAxes.x > 0 ? Direction_4Way.Right : Direction_4Way.Left;
            if (direction != Direction_4Way.None) {
                if(direction != lastRightStickDirection) {
                    rightJoystickStartTime = Time.unscaledTime;
                } else {
                    var time = WELVEREL_Utils.UnscaledTimeElapsed(rightJoystickStartTime, 0.24f/InputHandler.instance.UISecondaryAxes.magnitude);
                    if(time >= 1) {
                        rightJoystickStartTime = Time.unscaledTime;
                    }
                }
            }
        }
        // Below threshold None is stored, so the next push counts as a new direction.
        lastRightStickDirection = direction;
    }

    private void ProcessButtonPresses() {
        // The sort button is checked before the controller gate, so it also works with mouse and
        // keyboard while the page has focus.
        if(InputHandler.instance.input.GetButtonDown(133)) {
            inventoryGridUI.SortCommand();
        }
        
        if(!hasFocus || !FlowManager.instance.useController) { return; }

        if (InputHandler.instance.UISubmit) {
            // A buildable or equippable item not yet on a toolbar goes into the first empty slot
            // across all toolbars (x = toolbar, y = slot). It is placed only when that slot is on
            // the selected or secondary toolbar. The menu then closes, and build mode starts only
            // for buildable items.
            if(selectedInfo != null && (selectedInfo.buildable || selectedInfo.equippable) ) {
                var plyrToolbar = Player.instance.toolbar;
                if(!plyrToolbar.HasResourceEquipped(selectedInfo)) {
                    var nextShortcut = plyrToolbar.GetFirstNullIndexInAllToolbars();
                    if(nextShortcut.x == plyrToolbar.selectedToolbar || nextShortcut.x == plyrToolbar.secondaryToolbar) {
                        plyrToolbar.SetToolbarKey(nextShortcut.y, nextShortcut.x, selectedInfo);
                        plyrToolbar.RefreshToolbars();
                        plyrToolbar.Refresh();
                    }
                }
                SetTempBuilding();
                UIManager.instance.inventoryCraftingMenu.Close();
            } else {
                Player.instance.audio.error.PlayRandomClip();
            }
        }

        if(InputHandler.instance.UIMenuToggle) {
            // The menu toggle moves focus to the other side of the combined menu.
            combinedMenuUI.SwitchFocus(true);
            Set();
        }
    }

    public void Open() {
        // The flags must be set before Refresh, which returns early while isOpen is false. The
        // scroll position is restored before the hard refresh.
        isFirstFrameOpen = true;
        isOpen = true;
        inventoryNav.SetPlayerInventoryRef(GenericMachineInstanceRef.INVALID_REFERENCE);
        inventoryNav.ScrollTo(_cachedScrollPosition);
        Refresh(hardRefresh: true);
        Set();
        renderCamera.enabled = true;
    }
    public void Close() {
        // The scroll position is saved only on a real open-to-closed change, so a repeated Close
        // keeps the earlier value.
        if(isOpen) {
            _cachedScrollPosition = inventoryNav.GetScrollPosition();
        }
        isOpen = false;
        renderCamera.enabled = false;
    }
    /// <summary>
    /// hardRefresh is forwarded to the navigation container's RefreshAll. The remaining calls
    /// re-sync the prompts and inspector with the refreshed grid.
    /// </summary>
    public void Refresh(bool hardRefresh = false) {
        if(!isOpen) { return; }
        inventoryNav.RefreshAll(hardRefresh: hardRefresh);
        inventoryNav.RefreshSelectionState();
        navigatePrompt.UpdatePrompt();
        exitMenuPrompt.UpdatePrompt();
        sortButtonPrompt.UpdatePrompt();
        UpdateInspector();
        UpdateButtonSuggestions();
    }
    private void Set() {
    }
}
