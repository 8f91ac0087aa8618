/*
 * Runs the combined inventory and crafting menu page inside a carousel. Exactly one of its two
 * sub-pages has focus, tracked by inventoryHasFocus. Focus decides which page receives input and
 * which of the two raycasters is enabled. Open and OnOpen prepare render textures, focus and the
 * hotbar mode, and OnClose undoes them. ProcessInput handles closing, hotbar assignment by mouse
 * or controller, and forwarding to the focused page, then completes deferred mouse focus switches.
 * Refresh and SoftRefresh keep pages and button prompts in step with the current selection, hover
 * and cursor state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class InventoryAndCraftingUI : CarouselMenu
{
    [SerializeField] private InventoryPageUI _inventoryPage;
    [SerializeField] private RecipePageUI _recipePage;

    public RectTransform[] additionalTopLevelRects;
    public InventoryPageUI inventoryPage => _inventoryPage;
    public RecipePageUI recipePage => _recipePage;

    /// <summary>
    /// Read live from the player's toolbar, so it needs Player.instance to exist.
    /// </summary>
    int selectedToolbarCapacity => Player.instance.toolbar.toolbarCapacity;

    [SerializeField] private ButtonPromptUI assignToHotbarPrompt;

    [Space(10)]
    bool inventoryHasFocus = false;

    /// <summary>
    /// Set when a controller enters hotbar mode from this menu. The next AddToolbarShortcut press
    /// only clears it instead of adding a shortcut.
    /// </summary>
    bool hotbarEdit;
    public GraphicRaycaster raycasterForCrafting;
    public GraphicRaycaster raycasterForInventory;

    [Header("Button Prompts")]
    [SerializeField] List<ButtonPromptUI> allButtonPrompts = new List<ButtonPromptUI>();
    public CanvasGroup bpHoldResource;
    public CanvasGroup bpInventoryHover;
    public CanvasGroup bpCraftingHover;
    public CanvasGroup bpToolbarHold;
    public CanvasGroup bpToolbarHover;
    [Header("Toolbar Button Prompts")]
    public ButtonPromptUI bpAssignTo;
    public ButtonPromptUI bpSwapWith;
    public ButtonPromptUI bpChangePrimaryToolbar;
    public ButtonPromptUI bpChangeSecondaryToolbar;
    bool _isOverToolbar;
    bool _isOverInventory;
    bool _isOverCrafting;
    bool _isHoldingResStack;
    bool _isHoldingAnything;
    /// <summary>
    /// Last page the mouse reported hovering. ProcessInput compares it with the current focus to
    /// finish a switch that MouseoverSwitchFocus had to postpone.
    /// </summary>
    bool _isHoveringOverInventory;



    public bool isOverToolbar => _isOverToolbar;
    /// <summary>
    /// Selection comes from whichever page has focus, so it changes whenever focus flips.
    /// </summary>
    ResourceInfo selectedInfo => inventoryHasFocus 
        ? inventoryPage.selectedInfo 
        : recipePage.selectedResourceType;
    ResourceInfo _lastSelectedInfo = null;

    /// <summary>
    /// Returns -1 whenever the recipe page has focus, so a focus change alone shows up as an index
    /// change in SoftRefresh.
    /// </summary>
    int selectedInfoIndex => inventoryHasFocus 
        ? inventoryPage.selectedIndex
        : -1;
    int _lastSelectedInfoIndex = -2;


    [Space(10)]
    public CanvasGroup bgBlurCG;

    /// <summary>
    /// These start at -1, which no real screen size matches, so the first OnOpen always builds the
    /// page render textures.
    /// </summary>
    int _lastScreenHeight = -1;
    int _lastScreenWidth = -1;

    Vector2Int lastRecipeCoords = Vector2Int.zero;
    Vector2Int lastInventoryCoords = Vector2Int.zero;

    /// <summary>
    /// Set by Open. While any close input is still held after opening, ProcessInput will not close,
    /// so the press that opened the menu cannot close it again.
    /// </summary>
    bool menuJustOpened;
#region API
    protected override void RegisterMenu()
    {
        base.RegisterMenu();
    }
    public override void Open()
    {
        // The open sound plays only on a real transition from closed, not when Open is repeated
        // while already open.
        if(!isOpen)
            Player.instance.audio.pauseMenuOpen.PlayRandomClip();

        menuJustOpened = true;

        WELVEREL_Utils.ToggleInteractable(canvasGroup, true);
        WELVEREL_Utils.ToggleAlpha(bgBlurCG, true);
        base.Open();

    }

    

    public override void OnOpen()
    {
        // Render textures are rebuilt only when the resolution differs from the one recorded at
        // the last rebuild.
        if(Screen.width != _lastScreenWidth || Screen.height != _lastScreenHeight)
        {
            _lastScreenHeight = Screen.height;
            _lastScreenWidth = Screen.width;
            recipePage.InitRenderTexture();
            inventoryPage.InitRenderTexture();
        }

        // An active crafting reminder forces focus onto the recipe page so the reminded recipe can
        // be shown.
        if (UIManager.instance.hud.craftingReminder.showingReminder)
        {
            inventoryHasFocus = false;
        }

        // In mouse mode, old selection and hover state are cleared, because the cursor will set
        // them again.
        if (!FlowManager.instance.useController)
        {
            _inventoryPage.DeselectAll();
            _recipePage.hasMouseOver = false;
        }

        _inventoryPage.hasFocus = isOpen && inventoryHasFocus;
        _recipePage.hasFocus = isOpen && !inventoryHasFocus;

        // At most one raycaster is enabled, the one for the focused page. When controller input is
        // forced, both are off.
        raycasterForCrafting.enabled = 
            (!InputHandler.instance.forceController && !inventoryHasFocus);

        raycasterForInventory.enabled = 
            (!InputHandler.instance.forceController && inventoryHasFocus);

        _inventoryPage.Open();
        _recipePage.Open();

        assignToHotbarPrompt.UpdatePrompt();

        // Moves the recipe page's cursor to the reminder's resource, if it can find it.
        if (UIManager.instance.hud.craftingReminder.selectedRes != null)
        {
            _recipePage.TrySetCoordsByRes(UIManager.instance.hud.craftingReminder.selectedRes);
        }

        if (!FlowManager.instance.useController)
        {
            Player.instance.toolbar.ToggleHotbarMode(true, true);
        }

        PlayerQuestSystem.instance.OnOpenMenu(QuestStatusAction.QuestMenus.Crafting);

        // Flags a list rebuild before Refresh, so that Refresh redraws the recipe list from
        // scratch.
        _recipePage.needRebuildList = true;
        Refresh();

        base.OnOpen();
    }

    

    public override void Close(bool closeCarousel = false)
    {
        // The close sound plays only when the whole carousel closes, not when paging to another
        // menu.
        if(isOpen && closeCarousel)
            Player.instance.audio.pauseMenuClose.PlayRandomClip();
        
        WELVEREL_Utils.ToggleInteractable(canvasGroup, false);
        base.Close(closeCarousel);
    }

    public override void OnClose(bool closeCarouselUI = true)
    {
        _inventoryPage.Close();
        _recipePage.Close();

        raycasterForCrafting.enabled = false;
        raycasterForInventory.enabled = false;

        WELVEREL_Utils.ToggleAlpha(bgBlurCG, false);

        // Anything still held from the toolbar is cancelled, so it is not left on the cursor after
        // the menu closes.
        if (Player.instance.toolbar.buffer != null)
        {
            MouseCursorBuffer.instance.TryCancel();
        }

        if (Player.instance.toolbar.hotbarEditMode)
        {
            Player.instance.toolbar.ToggleHotbarMode(false, false);
        }

        base.OnClose(closeCarouselUI);
    }

    public override bool CanPressControllerWestButton()
    {
        return recipePage.CanPressControllerWestButton();
    }
#endregion

#region MouseOver functions

    /// <summary>
    /// In mouse mode this always records the hovered side. It switches focus only when that side
    /// differs and nothing is held on the cursor stack; otherwise ProcessInput switches later, once
    /// the stack is empty.
    /// </summary>
    public void MouseoverSwitchFocus(bool switchToInventory)
    {
        if (FlowManager.instance.useController)
            return;

        _isHoveringOverInventory = switchToInventory;

        if (switchToInventory == inventoryHasFocus)
            return;

        if (!MouseCursorBuffer.instance.uiStack.isEmpty)
            return;

        SwitchFocus();
    }

    /// <summary>
    /// Flips focus and re-syncs the page flags and raycasters. With a controller, it saves the
    /// coordinates of the page being left. It then places the newly focused page either at its
    /// saved coordinates or at the origin, unless setCoords is false.
    /// </summary>
    public void SwitchFocus(bool returnToLastCoord = false, bool setCoords = true)
    {
        inventoryHasFocus = !inventoryHasFocus;

        _inventoryPage.hasFocus = isOpen && inventoryHasFocus;
        _recipePage.hasFocus = isOpen && !inventoryHasFocus;

        raycasterForCrafting.enabled = (!InputHandler.instance.forceController && !inventoryHasFocus);
        raycasterForInventory.enabled = (!InputHandler.instance.forceController && inventoryHasFocus);

        if (FlowManager.instance.useController)
        {
            Player.instance.audio.menuFocusChange.PlayRandomClip();

            if (inventoryHasFocus)
            {
                lastRecipeCoords = _recipePage.selectedCoords;

                if(setCoords)
                    _inventoryPage.SetCoords(returnToLastCoord ? lastInventoryCoords : Vector2Int.zero);

            }
            else
            {
                lastInventoryCoords = _inventoryPage.selectedCoords;
                
                if(setCoords)
                    _recipePage.SetCoords(returnToLastCoord ? lastRecipeCoords : Vector2Int.zero);

            }
        }

        Refresh();
    }
#endregion

#region visuals and formatting


    private void RefreshMouseOverStatus()
    {
        if (FlowManager.instance.useController)
            return;

        // Hovering the toolbar takes precedence, so the inventory and crafting hover flags are
        // both false while over it.
        _isOverToolbar = Player.instance.toolbar.ui.toolbarHover;

        _isOverInventory = !_isOverToolbar && inventoryHasFocus && inventoryPage.HasMouseOver();
        _isOverCrafting = !_isOverToolbar && !inventoryHasFocus && recipePage.hasMouseOver;

        // A non-empty cursor stack means a resource stack is being dragged. A toolbar buffer
        // counts as holding something too.
        _isHoldingResStack = MouseCursorBuffer.instance.uiStack.count > 0;
        _isHoldingAnything = _isHoldingResStack || Player.instance.toolbar.buffer != null;
        
        
        if (bpCraftingHover != null)
            WELVEREL_Utils.ToggleAlpha(bpCraftingHover, _isOverCrafting && !_isHoldingAnything);

        if (bpInventoryHover != null)
            WELVEREL_Utils.ToggleAlpha(bpInventoryHover, _isOverInventory && !_isHoldingAnything);

        if (bpHoldResource != null)
            WELVEREL_Utils.ToggleAlpha(bpHoldResource, _isHoldingResStack && !_isOverToolbar);

        if (bpToolbarHover != null)
            WELVEREL_Utils.ToggleAlpha(bpToolbarHover, _isOverToolbar && !_isHoldingAnything);
        
        // Shown when holding a toolbar entry anywhere, or when holding a resource stack over the
        // toolbar. A stack held off the toolbar shows bpHoldResource instead.
        if (bpToolbarHold != null)
            WELVEREL_Utils.ToggleAlpha(bpToolbarHold, _isHoldingAnything && (_isOverToolbar || !_isHoldingResStack));

    }

    public void Refresh()
    {
        if (!isOpen)
            return;

        _inventoryPage.Refresh(false);
        _recipePage.Refresh(false);

        if (!FlowManager.instance.useController)
        { 
            RefreshMouseOverStatus(); 
        }
        else
        {
            // Controller mode never hovers the toolbar, so a stale mouse flag is cleared here.
            if (_isOverToolbar)
                _isOverToolbar = false;
        }

        ResourceInfo hoveredResource = Player.instance.toolbar.hoveredResource;

        // With no hovered toolbar slot the assign prompt shows; otherwise the swap prompt shows
        // the hovered resource's sprite. SetActive is called only when the state actually differs.
        if(hoveredResource == null)
        {
            if(bpSwapWith.gameObject.activeSelf)    
                bpSwapWith.gameObject.SetActive(false);
            if(!bpAssignTo.gameObject.activeSelf)   
                bpAssignTo.gameObject.SetActive(true);
        }
        else
        {
            if(!bpSwapWith.gameObject.activeSelf)    
                bpSwapWith.gameObject.SetActive(true);
            bpSwapWith.SetResourceImage(hoveredResource.rawSprite);
            if(bpAssignTo.gameObject.activeSelf)   
                bpAssignTo.gameObject.SetActive(false);

        }

    }
#endregion



#region input
    public override void ProcessInput()
    {
        if (!isOpen)
            return;
        
        // While a controller is editing the hotbar, this menu ignores input entirely.
        if(Player.instance.toolbar.hotbarEditMode && FlowManager.instance.useController)
            return;

        if(!FlowManager.instance.useController)
        {
            if (!InputHandler.instance.uiInputBlocked)
            {
                // Either of two mapped buttons or UI cancel closes the menu, unless the press is
                // still the one that opened it.
                if (InputHandler.instance.input.GetButton(134) || InputHandler.instance.input.GetButton(45) || InputHandler.instance.UICancel)
                {
                    if(!menuJustOpened)
                    {
                        Close(true);
                        return;
                    }
                }
                else menuJustOpened = false;
            }

            if (InputHandler.instance.MouseStackCancel)
                MouseCursorBuffer.instance.TryCancel();

            // Hotbar keys assign only while hovering a page or holding something.
            if((_isOverCrafting || _isOverInventory || _isHoldingAnything))
            {
                bool first = false;
                int assignedTo = -1;

                // Scans slots 0–9, checking the primary key set before the secondary one, and the
                // first press found wins. The inner break and the outer loop condition stop the
                // scan together. Example: only the secondary key of slot 3 is pressed, giving
                // assignedTo 3 and first true, so the entry is set with isPrimary false.
                for(int i = 0; i < 10 && assignedTo < 0; i++)
                {
                    for(int w = 0; w < 2; w++)
                    {
                        bool _primary_not_secondary = w == 0;
                        if(InputHandler.instance.IsHotbarPressed(i, _primary_not_secondary))
                        {
                            assignedTo = i;
                            first = w > 0;
                            break;
                        }
                    }
                }


                if(assignedTo >= 0)
                {
                    // Source priority: the cursor stack, then the toolbar buffer, then the hovered
                    // inventory resource, then the selected recipe.
                    ResourceInfo assigning = null;

                    if(MouseCursorBuffer.instance.isActive)
                    {
                        assigning = MouseCursorBuffer.instance.uiStack.info;
                    }

                    if (assigning is null)
                        assigning = Player.instance.toolbar.buffer;

                    if (assigning is null)
                        if (_isOverInventory)
                            assigning = inventoryPage.GetCurrentMouseOverRes();

                    if (_isOverCrafting && assigning is null)
                            assigning = recipePage.selectedResourceType;

                    Debug.Log($"Trying to assign '{assigning}' to {assignedTo} on {(first?"top":"bottom")}", this);
                    
                    if (assigning != null)
                    {
                        // Resources that are neither equippable nor buildable are ignored without
                        // feedback.
                        if(assigning.equippable || assigning.buildable)
                        {

                            Player.instance.audio.setHotbarEntry.PlayRandomClip();
                            // isPrimary is true only for the primary key set.
                            Player.instance.toolbar.SetResForCurrentToolbar(
                                    assignedTo, 
                                    assigning.uniqueId,
                                    isPrimary: !first);
                            
                        }
                    }
                }
            }
            
            
        }





        if(FlowManager.instance.useController)
        {
            // Cancel closes the carousel unless the recipe page's confirm-clear prompt is open.
            if(InputHandler.instance.UICancel && !recipePage.confirmClearOpen)
            {
                Close(true);
                return;
            }

            if (InputHandler.instance.AddToolbarShortcut)
            {
                if (hotbarEdit)
                {
                    hotbarEdit = false;
                }
                else if (selectedInfo != null)
                {
                    // The selected resource goes into the first empty toolbar slot, and the
                    // toolbar then selects and redraws it. A full toolbar (index below 0) does
                    // nothing. A filtered-out resource or no selection plays the error sound.
                    if (Player.instance.toolbar.ToolbarFilter(selectedInfo))
                    {
                        int index = Player.instance.toolbar.GetFirstNullIndex();

                        if (index >= 0)
                        {
                            Player.instance.toolbar.SetToolbarKey(index, selectedInfo, true);
                            Player.instance.toolbar.Select(Player.instance.toolbar.GetInfoSetIndex(selectedInfo));
                            Player.instance.toolbar.RefreshToolbars();
                            Player.instance.toolbar.Refresh();
                        }
                    }
                    else
                    {
                        Player.instance.audio.error.PlayRandomClip();
                    }
                }
                else
                {
                    Player.instance.audio.error.PlayRandomClip();
                }

            }
            else if (InputHandler.instance.HotbarModeCraftingMenu)
            {
                // Marks that hotbar mode was entered from here, so the next shortcut press leaves
                // the mode instead of adding a shortcut.
                hotbarEdit = true;
                Player.instance.toolbar.ToggleHotbarMode(true, true);
            }
        }

        // Page input runs after the menu-level handling, and only on the focused page.
        if (inventoryHasFocus)
        {
            _inventoryPage.ProcessInput();
        }
        else
        {
            _recipePage.ProcessInput();
        }

        if (!FlowManager.instance.useController)
        {
            // Completes a focus switch that MouseoverSwitchFocus postponed, once the cursor stack
            // has been emptied.
            if ((_isHoveringOverInventory && !inventoryHasFocus) || (!_isHoveringOverInventory && inventoryHasFocus))
            {
                if (MouseCursorBuffer.instance.uiStack.isEmpty)
                {
                    SwitchFocus();
                }
            }
        }

    }
#endregion

#region refresh visuals
    /// <summary>
    /// Updates both pages without rebuilding them, and runs a full Refresh only when the selected
    /// resource or its index has changed.
    /// </summary>
    public override void SoftRefresh()
    {
        _inventoryPage.hasFocus = isOpen && inventoryHasFocus;
        _recipePage.hasFocus = isOpen && !inventoryHasFocus;

        _inventoryPage.UpdateInventoryPage();
        _recipePage.UpdateCraftingPage();
        _recipePage.UpdateCancelCraftingButton();

        if(selectedInfo != _lastSelectedInfo || _lastSelectedInfoIndex != selectedInfoIndex)
        {
            Refresh();
        }

        if (selectedInfo != null)
        {
            _lastSelectedInfo = selectedInfo;
            // The assign prompt is dimmed to 0.1 when there is no selection or the toolbar filter
            // rejects the selected resource.
            assignToHotbarPrompt.SetAlpha(Player.instance.toolbar.ToolbarFilter(selectedInfo) ? 1f : 0.1f);
        }
        else
        {
            assignToHotbarPrompt.SetAlpha(0.1f);
        }
            
    }
#endregion
}
