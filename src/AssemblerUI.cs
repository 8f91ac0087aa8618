/*
 * Drives the in-game menu for one assembler machine, which has two modes: a status view showing
 * progress, the machine's input and output inventories and the player's inventory, and a recipe
 * picker that lists recipes this machine can craft. The assemblerMenuMode setter is the single
 * switch between modes; it toggles the two canvas groups and opens either the shared recipe picker
 * or the player inventory. Each frame ProcessInput routes input to the picker or status handler
 * and then syncs the displayed recipe from the machine's targetRecipe. SoftRefresh redraws
 * progress and prompts, and it rebuilds the side panels only when the selected slot or inventory
 * changes. Recipe changes and take-all requests are sent as network actions rather than applied
 * here.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using static WELVEREL_Utils;
using UnityEngine.UI;
using Mirror;
using Multiplayer.Actions.NetworkActions;

public class AssemblerUI : MachineMenuWithInventoryUI<AssemblerInstance>
{
    #region General

    /// <summary>
    /// Assigning this is what actually changes modes: the picker and the player inventory are
    /// swapped so only one of them is opened by this setter. The field's initial value does not run
    /// the setter, so Open always assigns a mode explicitly.
    /// </summary>
    public AssemblerMenuMode assemblerMenuMode { 
        get
        {
            return _assemblerMenuMode;
        }
        set
        {
            _assemblerMenuMode = value;

            // Toggle status menu & recipe picker accordingly.
            ToggleEverything(statusMenuGroup, assemblerMenuMode == AssemblerMenuMode.Status);
            ToggleEverything(pickerMenuGroup, assemblerMenuMode == AssemblerMenuMode.Picker);

            if (assemblerMenuMode == AssemblerMenuMode.Picker)
            {
                UIManager.instance.recipePickerUI.Open();
                UIManager.instance.playerInventoryUI?.Close();
            }
            else
            {
                UIManager.instance.recipePickerUI.Close();
                UIManager.instance.playerInventoryUI?.Open(this.playerInventoryRefXfm, this.playerInventoryShouldCycle);
            }
        }
    }
    /// <summary>
    /// Starts as Picker, but nothing is toggled until the property is assigned.
    /// </summary>
    AssemblerMenuMode _assemblerMenuMode = AssemblerMenuMode.Picker;

    public enum AssemblerMenuMode
    {
        Status,
        Picker,
    }

    /// <summary>
    /// Player and NONE reuse the shared inventory-menu constants; Output and Input are the
    /// machine's own inventory indices, and Input = 1 matches the literal index used in Init.
    /// </summary>
    public enum AssemblerInventoryIndices
    {
        NONE = INVENTORY_MENUS_NO_SELECTION,
        Player = INVENTORY_MENUS_PLAYER,
        Output = 0,
        Input = 1,
    }

    [Header("General")]
    // Two primary canvas groups, showing either status stuff, or the recipe picker.
    [SerializeField]
    CanvasGroup statusMenuGroup;
    [SerializeField]
    CanvasGroup pickerMenuGroup;
    [SerializeField]
    CanvasGroup outputFullIndicatorCG;

    InventoryUI inputInventoryUI;
    InventoryUI playerInventoryUI;
    /// <summary>
    /// Remembered between SoftRefresh calls to detect when the cursor moves to another inventory.
    /// </summary>
    AssemblerInventoryIndices prevInventoryUI = AssemblerInventoryIndices.NONE;
    AssemblerInventoryIndices currentInventoryIndex
    { 
        get { return (AssemblerInventoryIndices)inventoryMenus.curInventoryIndex; }
    }

    /// <summary>
    /// The slot index comes from whichever navigation container is live: the picker grid in Picker
    /// mode, the inventory menus in Status mode.
    /// </summary>
    protected override int selectedIndex
    {
        get
        {
            // If we're in selection mode, give it the joystick select,
            // otherwise give it the inventory one.
            if (assemblerMenuMode == AssemblerMenuMode.Picker)
                return pickerMenus.curSlotIndex;
            return inventoryMenus.curSlotIndex;
        }
    }
    [NonSerialized]
    SchematicsRecipeData curRecipe;
    /// <summary>
    /// Compared with selectedIndex in SoftRefresh; SoftRefresh updates it at the end of each call.
    /// </summary>
    int prevSelectedIndex; // For checking whether anything's been modified.

    /// <summary>
    /// Looks up the recipe under the picker cursor by its unique id; returns null outside Picker
    /// mode.
    /// </summary>
    SchematicsRecipeData selectedPickerRecipe
    {
        get
        {
            if (assemblerMenuMode != AssemblerMenuMode.Picker) return default;
            return GameDefines.instance.GetSchematicsRecipeDataById(pickerGrid.cursorUniqueId);
        }
    }

    /// <summary>
    /// Returns an empty stack outside Status mode, with no inventory focused, or when the slot is
    /// empty or grayed out, so transfers and the half-amount prompt never act on a placeholder
    /// ingredient icon.
    /// </summary>
    ResourceStack selectedStack
    {
        get
        {
            if (assemblerMenuMode == AssemblerMenuMode.Status && currentInventoryUI != null)
            {
                var slot = selectedSlot;
                if (slot != null && slot.hasResourceSet && !slot.grayedOut)
                {
                    // Wipe the intent resource, because we don't know what's in the slot until mirror syncs.
                    return ResourceStack.CreateSimpleStack(slot.curResourceId, slot.resourceQuantity);
                }
            }
            return ResourceStack.CreateEmptyStack();
        }
    }

    /// <summary>
    /// Null when no inventory grid currently has focus.
    /// </summary>
    InventoryResourceSlotUI selectedSlot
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
        return MachineTypeEnum.Assembler;
    }


    #endregion

    #region Status Window

    [Header("Status Window")]
    [Space(10)]
    [SerializeField] JoystickNavContainer pickerMenus;
    PickerResourceGrid pickerGrid;

    [Space(10)]
    [SerializeField]
    TextMeshProUGUI progressPercentText;
    [SerializeField]
    Image progressBarFill;

    [Space(10)]
    [SerializeField]
    TextMeshProUGUI statusMenu_SelectedInfoText;

    [Space(10)]
    [SerializeField]
    TextMeshProUGUI recipeName;
    [SerializeField]
    TextMeshProUGUI recipeMaterialsText;
    [SerializeField]
    InventoryResourceSlotUI curSelectedRecipe;
    [SerializeField]
    TextMeshProUGUI xCountText;
    [Space(10)]
    [SerializeField]
    List<GrayedOutInventoryItem> grayedOutIngredients = new List<GrayedOutInventoryItem>();
    [SerializeField]
    ControllerInventoryButtonPrompts buttonPrompts;
    [SerializeField]
    ButtonPromptUI changeRecipePrompt;
    [SerializeField]
    MKBInventoryButtonPrompts mkbButtonPrompts;

    /// <summary>
    /// Rules for a valid recipe: it must be an Assembler recipe, need no higher tier than this machine,
    /// have no more ingredients than maxIngredients, and produce exactly one output type. Null
    /// recipes are rejected.
    /// </summary>
    bool CanCraftWithThisAssembler(SchematicsRecipeData recipe)
    {
        // Example: a recipe needing tier 2 on a tier 1 machine, or three ingredients on a machine
        // with maxIngredients 2, fails here and is hidden from the picker by
        // AssemblerRecipeFilter.
        ref var asm = ref _myMachineRef.Get();
        return recipe != null &&                                 // must be valid recipe
                recipe.craftingMethod == CraftingMethod.Assembler && // only assembler recipes
                recipe.craftTierRequired <= asm.myDef.machineTier && // must be <= machine tier. 
                recipe.ingTypes.Length <= asm.maxIngredients &&      // input count must be <= machine
                recipe.outputTypes.Length == 1;                     // assembler can't do multiple outputs (yet).
    }

    /// <summary>
    /// Called when a picker entry is clicked or, on controller, submitted. A null recipe is
    /// accepted and clears the machine's recipe by sending -1; a non-null recipe this machine can't
    /// craft only plays the error sound.
    /// </summary>
    public void PickerSelectCallback(UniqueIdScriptableObject selectedInfo)
    {
        // Redraws the left-hand info for the current cursor before the selection is applied.
        SetPicker();
        var r = (SchematicsRecipeData)selectedInfo;
        bool canCraftWithThisAssembler = CanCraftWithThisAssembler(r);

        // Send packet to server for recipe update.
        if (canCraftWithThisAssembler || r == null)
        {
            int targetUniqueId = (r == null) ? -1 : r.uniqueId;
            // Also records the choice as the default for this machine's resource id in the shared
            // game state.
            GameState.instance.recipeDefaults[_myMachineRef.resId] = targetUniqueId;
            ChangeFilterAction.SendSetFilterNetworkAction(_myMachineRef.AsGeneric(), targetUniqueId);
            Player.instance.audio.setHotbarEntry.PlayRandomClip(true);
        }
        else
        {
            Player.instance.audio.error.PlayRandomClip(true);
        }
    }

    /// <summary>
    /// Returns to Status mode with the player inventory focused and rebuilds both grids; used when
    /// leaving the picker while a recipe is already set.
    /// </summary>
    public void RefreshAfterPicking()
    {
        UpdateProgressBars();
        inventoryMenus.SetToInventoryIndex(INVENTORY_MENUS_PLAYER);
        assemblerMenuMode = AssemblerMenuMode.Status;
        Refresh(true);
    }

    void UpdateProgressBars()
    {
        if (_myMachineRef.Verify())
        {
            ref var asm = ref _myMachineRef.Get();

            progressBarFill.fillAmount = asm.progress;
            // Example: progress 0.456 gives FloorToInt(45.6) = 45, shown as "45%".
            SetLocFormatString(progressPercentText, "{0}%", Mathf.FloorToInt(asm.progress * 100f));
        }

    }

    /// <summary>
    /// Handles take-all, controller slot transfers and the switch-to-picker shortcut while in
    /// Status mode.
    /// </summary>
    void ProcessStatusInput()
    {
        if (!isOpen) return;
        inventoryMenus.UpdateJoystickInput(false);
        ref var outInv = ref _myMachineRef.Get().GetOutputInventory();

        if (InputHandler.instance.InventoryTakeAll)
        {
            // Take All check. This checks whether there's space in the inventory.
            List<int> resourceIds = outInv.GetAllResourceTypeIds();
            bool allowTransfer = true;
            foreach (int rId in resourceIds)
            {
                int cnt = outInv.GetResourceCount(rId);
                if (Player.instance.inventory.CanAddResources(rId, cnt) == false)
                {
                    allowTransfer = false;
                }
            }

            if (allowTransfer)
            {
                Player.instance.audio.transferItems.PlayRandomClip(true);
                NetworkMessageRelay.instance.SendNetworkAction(new TakeAllAction() { info = new TakeAllInfo() { machineIDs = new uint[] { _myMachineRef.instanceId } } });
            }
            else
            {
                Player.instance.audio.error.PlayRandomClip(true);
            }
            Refresh(false);
        }

        // Per-slot transfers and the picker shortcut are read here only in controller mode.
        if (FlowManager.instance.useController)
        {
            var rstack = selectedStack;

            // filter based on inventory index.
            if (!rstack.isEmpty)
            {
                var transferAction = InputHandler.instance.GetInventoryTransferAction;
                if (transferAction != SlotTransferMode.None)
                {
                    int myFilteredSlot = selectedIndex;
                    int toInventoryIndex = (int)currentInventoryIndex;
                    // From the player's inventory a transfer goes into the machine; from either
                    // machine inventory it goes back to the player.
                    bool otherInvOnly = toInventoryIndex == INVENTORY_MENUS_PLAYER; // Transfer only effects machine inventory if it starts in the player's inventory,

                    // Don't try to send to input slots on another machine.
                    bool allowTransfer = otherInvOnly == false;
                    // A player's item may move in only if it is an ingredient of the current
                    // target recipe, and then it always goes to the Input inventory.
                    if (otherInvOnly)
                    {
                        var ri = rstack.info;
                        // The player's grid may be offset, so the raw cursor index is mapped to
                        // the real inventory slot.
                        myFilteredSlot = currentInventoryUI.GetAdjustedIndex(selectedIndex);

                        // checking to see if it should transfer in.
                        if (AssemblerFilter(ri.uniqueId))
                        {
                            toInventoryIndex = (int)(AssemblerInventoryIndices.Input);
                            allowTransfer = true;
                        }
                    }

                    if (allowTransfer)
                    {
                        // A return above zero means at least one item moved.
                        if (Inventory.TransferResourcesWithPlayer(_myMachineRef, otherInvOnly, toInventoryIndex, myFilteredSlot, transferAction, rstack) > 0)
                        {
                            Player.instance.audio.transferItems.PlayRandomClip(true);

                            // After transfer is successful, put the ingredient icon in a known good state. This doesn't get synced!
                            // It gets reset in the client inventory onchange stuff in ingredientinfoui
                            if (otherInvOnly)
                                depositedResources.Add(rstack.info.uniqueId);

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
                    }
                    // A full rebuild only when a transfer was attempted.
                    Refresh(allowTransfer);
                }
            }
            if (InputHandler.instance.UIShortcut2Pressed)
            {
                TrySwitchToPickerMode();
            }
        }
    }

    /// <summary>
    /// Does nothing when the machine's recipe can't be modified; otherwise the picker opens with
    /// its cursor on the current recipe, or on -1 when there is none.
    /// </summary>
    void TrySwitchToPickerMode()
    {
        if (_myMachineRef.CanModifyRecipe())
        {
            ref var asm = ref _myMachineRef.Get();
            this.assemblerMenuMode = AssemblerMenuMode.Picker;

            // Snap the selection to our current recipe.
            pickerGrid.SnapToSelection(asm.targetRecipe == null ? -1 : asm.targetRecipe.uniqueId);
            SetPicker();
        }

    }

    void Reset()
    {

    }

    /// <summary>
    /// hardRefresh is passed through to the menus' RefreshAll. Picker mode keeps the player
    /// inventory closed; Status mode refreshes grids, ingredient placeholders and every button
    /// prompt.
    /// </summary>
    public void Refresh(bool hardRefresh = false)
    {
        ref var asm = ref _myMachineRef.Get();
        if (assemblerMenuMode == AssemblerMenuMode.Picker)
        {
            if (UIManager.instance.playerInventoryUI.isOpen)
                UIManager.instance.playerInventoryUI.Close();

            pickerMenus.RefreshAll(hardRefresh);
            exitPickerPrompt.UpdatePrompt();

            SetPicker();
        }
        else // Status Mode.
        {
            inventoryMenus.RefreshAll(hardRefresh);
            inventoryMenus.RefreshSelectionState();

            // Only when the input grid is bound to an inventory.
            if (inputInventoryUI.HasInventory())
            {
                // Clear grayed out ingredients that don't exist in input inventory.
                foreach (var ing in grayedOutIngredients)
                {
                    // intendedResource is filled in by AssignRecipe from the recipe's ingredient
                    // list.
                    var intent = ing.intendedResource;

                    // If we have a valid intended resource, and we can't find any of it in input inv, gray it out again.
                    if (intent != null && inputInventoryUI.inventory.GetResourceCount(intent.uniqueId) == 0)
                    {
                        ing.Set(false, null);
                    }
                }

                // Hides input slots beyond the machine's ingredient capacity.
                inputInventoryUI.LimitSlotsTo(asm.maxIngredients);
            }

            // Update recipe picker prompts (only in controller mode)
            buttonPrompts.UpdatePrompts();

            // Also update MKB mode prompst
            mkbButtonPrompts.UpdatePrompts();
            mkbButtonPrompts.UpdatePickUpDropPrompts(!MouseCursorBuffer.instance.uiStack.isEmpty);

            // The change-recipe prompt shows only when the recipe can be modified, and is only
            // updated while visible.
            changeRecipePrompt.gameObject.SetActive(_myMachineRef.CanModifyRecipe());
            if (changeRecipePrompt.gameObject.activeInHierarchy)
                changeRecipePrompt.UpdatePrompt();

            if (currentInventoryUI != null)
            {
                buttonPrompts.UpdateTransferAllText(currentInventoryUI.GetButtonText("Stack"));
                buttonPrompts.UpdateTransferOneText(currentInventoryUI.GetButtonText(1));
                // Half of the selected stack, so the prompt shows the exact count a half transfer
                // would move.
                int half = selectedStack.GetTransferAmount(SlotTransferMode.Half);
                buttonPrompts.UpdateTransferHalfText(currentInventoryUI.GetButtonText(half));
            }

            UpdateInventoryButtonPromptLayouts(buttonPrompts, mkbButtonPrompts);
        }
    }

    #endregion

    #region Recipe Picker

    [Header("Recipe Picker")]
    public List<ResourceSlotUI> slots;

    /// <summary>
    /// Filter for the picker grid: negative ids and an invalid machine are rejected before the
    /// recipe lookup.
    /// </summary>
    public bool AssemblerRecipeFilter(int recipeId)
    {
        if (recipeId < 0) return false;
        if (!_myMachineRef.Verify()) return false;
        var recipe = GameDefines.instance.GetSchematicsRecipeDataById(recipeId);
        return CanCraftWithThisAssembler(recipe);
    }

    /// <summary>
    /// True only for a resource that is an ingredient of the current target recipe; with no recipe
    /// or an invalid machine nothing passes. Init installs this as the player inventory filter.
    /// </summary>
    public bool AssemblerFilter(int resId)
    {
        if (_myMachineRef.Verify())
        {

            ref var asm = ref _myMachineRef.Get();
            if (asm.targetRecipe != null)
            {
                foreach (var ing in asm.targetRecipe.ingTypes)
                {
                    if (ing.uniqueId == resId)
                        return true;
                }
            }
        }
        return false;
    }

    void Clear()
    {
        foreach (var s in slots)
        {
            s.Clear();
        }
    }

    [SerializeField]
    TextMeshProUGUI itemNameText;
    [SerializeField]
    TextMeshProUGUI itemDescriptionText;
    [SerializeField]
    Image itemImage;
    [SerializeField]
    CanvasGroup arrowCG;

    [Space(10)]
    [SerializeField]
    IngredientInfoUI ingredientUI1;
    [SerializeField]
    IngredientInfoUI ingredientUI2;
    [SerializeField]
    IngredientInfoUI ingredientUI3;
    [SerializeField]
    IngredientInfoUI ingredientUI4;

    IngredientInfoUI[] ingredientInfos;

    [Space(10)]
    [SerializeField]
    OnlyCraftableInUI onlyCraftableIn;

    [Space(10)]
    [SerializeField]
    TextMeshProUGUI pickerMenu_SelectedInfoText;

    [Space(10)]
    [SerializeField]
    GameObject setRecipeCallout;
    [SerializeField]
    ButtonPromptUI setRecipePrompt;
    [SerializeField]
    ButtonPromptUI exitPickerPrompt;

    /// <summary>
    /// Fills the left-hand panel for the recipe under the picker cursor. A null recipe or one with
    /// no outputs takes the "No Recipe Selected" branch.
    /// </summary>
    public void UpdatePickerSelectionInfo(UniqueIdScriptableObject selectedInfo)
    {
        SchematicsRecipeData r = (SchematicsRecipeData)selectedInfo;

        if (r != null && r.outputTypes.Length > 0)
        {
            itemImage.enabled = true;
            itemImage.sprite = r.outputTypes[0].sprite;

            var asmRef = _myMachineRef.Get();
            // Displayed amount is the recipe quantity times the machine's output efficiency.
            // Example: 2 × 2 = 4 shows "Name x4"; 1 × 1 = 1 shows the name alone.
            var outputAmount = r.outputQuantities[0] * asmRef._myDef.runtimeSettings.outputEfficiency;

            if (outputAmount > 1)
            {
                SetLocFormatString(itemNameText, "{0} x{1}", LocsUtility.TranslateString(r.outputTypes[0].displayName), outputAmount);
            }
            else
            {
                SetLocFormatString(itemNameText, r.outputTypes[0].displayName);
            }

            SetLocFormatString(itemDescriptionText, r.outputTypes[0].description);
            ToggleAlpha(arrowCG, true);

            // Built once on first use from the four serialized ingredient widgets.
            if (ingredientInfos == null)
            {
                ingredientInfos = new IngredientInfoUI[4];
                ingredientInfos[0] = ingredientUI1;
                ingredientInfos[1] = ingredientUI2;
                ingredientInfos[2] = ingredientUI3;
                ingredientInfos[3] = ingredientUI4;
            }

            for (int i = 0; i < ingredientInfos.Length; i++)
            {
                // Both arrays are bounds-checked; with two ingredients, widgets 2 and 3 are
                // cleared.
                if (i < r.ingTypes.Length && i < r.runtimeIngQuantities.Length)
                {
                    ingredientInfos[i].Set(r.ingTypes[i], r.runtimeIngQuantities[i]);
                }
                else
                {
                    ingredientInfos[i].Set(null, 0);
                }
            }

            SetLocFormatString(pickerMenu_SelectedInfoText, r.outputTypes[0].displayName);

            bool canCraft = CanCraftWithThisAssembler(r);
            // The second argument is true when this machine can't craft the recipe.
            onlyCraftableIn.SetRecipe(r, !canCraft);

            if (!setRecipePrompt.gameObject.activeInHierarchy)
                setRecipePrompt.gameObject.SetActive(canCraft);

            if (canCraft)
                setRecipePrompt.UpdatePrompt();
        }
        else // Nothing selected.
        {

            itemImage.enabled = false;
            SetLocFormatString(itemNameText, "No Recipe Selected");
            itemDescriptionText.text = "";
            ToggleAlpha(arrowCG, false);
            ingredientUI1.Set(null, 0);
            ingredientUI2.Set(null, 0);
            ingredientUI3.Set(null, 0);
            ingredientUI4.Set(null, 0);

            SetLocFormatString(pickerMenu_SelectedInfoText, "(Empty)");
            onlyCraftableIn.SetRecipe(null, false);

            if (setRecipePrompt.gameObject.activeInHierarchy)
                setRecipePrompt.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Requires Picker mode for real data; in Status mode selectedPickerRecipe is null and the
    /// panel shows the empty state.
    /// </summary>
    void SetPicker()
    {
        // Set Picker Menu info, and left hand side recipe info.
        UpdatePickerSelectionInfo(selectedPickerRecipe);
        pickerMenus.RefreshSelectionState(); // Update selection if button or anything changes.
    }

    /// <summary>
    /// Updates the status-side selection text and the take-all icon.
    /// </summary>
    void SetStatus()
    {
        inventoryMenus.RefreshSelectionState();

        if (selectedSlot != null)
        {

            if (selectedSlot.hasResourceSet)
            {
                SetLocFormatString(statusMenu_SelectedInfoText, "{0} x{1}",
                    LocsUtility.TranslateString(selectedSlot.resourceType.displayName), selectedSlot.resourceQuantity);
            }
            else
            {
                SetLocFormatString(statusMenu_SelectedInfoText, "(Empty)");
            }
            // Grayed-out placeholder slots dim the caption to 0.3 alpha.
            statusMenu_SelectedInfoText.alpha = selectedSlot.grayedOut ? 0.3f : 1f;
        }
        else
        {
            SetLocFormatString(statusMenu_SelectedInfoText, "(Empty)");
            statusMenu_SelectedInfoText.alpha = 0.3f;
        }

        // Update Status Menu
        SchematicsRecipeData tr = null;
        if (_myMachineRef.Verify())
        {
            tr = _myMachineRef.Get().targetRecipe;
        }

        // The take-all prompt shows the recipe's first output sprite.
        if (tr != null && tr.outputTypes.Length > 0)
        {
            buttonPrompts.UpdateTakeAllResource(tr.outputTypes[0].sprite);
            mkbButtonPrompts.UpdateTakeAllResource(tr.outputTypes[0].sprite);
        }
        else
        {
            buttonPrompts.UpdateTakeAllResource(null);
        }
    }

    #endregion

    #region SoftRefresh/Init, Open/Close

    /// <summary>
    /// Wires the inventory grids' navigation and the picker grid's filter and callbacks; the picker
    /// grid is the first grid in pickerMenus.
    /// </summary>
    protected override void Init()
    {
        // Note this filter will be applied to both.
        _playerInvFilter = AssemblerFilter;

        base.Init();

        inputInventoryUI = inventoryMenus.GetUIForInventoryIndex(1).ui;
        playerInventoryUI = inventoryMenus.GetUIForInventoryIndex(INVENTORY_MENUS_PLAYER).ui;
        // Pressing down from the input grid moves to the player's grid; Open sets the matching up
        // link.
        inputInventoryUI.gridComponent.downNavUI = playerInventoryUI.gridComponent;
        inputInventoryUI.gridComponent.Init(this.inventoryMenus);

        pickerGrid = First(pickerMenus.invs) as PickerResourceGrid;
        pickerGrid.myFilterFunc = AssemblerRecipeFilter;
        pickerGrid.lClickCallback = PickerSelectCallback;
        pickerGrid.usesRecipes = true;
        pickerMenus.Init();

        // In KB Mode, allow clicking on the status menu's recipe to switch to the selector menu.
        curSelectedRecipe.SetCallbacks(
            () => { curSelectedRecipe.SetSelected(true); },
            () => { curSelectedRecipe.SetSelected(false); },
            () => 
            {
                curSelectedRecipe.SetSelected(false);
                TrySwitchToPickerMode();
            }
            );
    }

    /// <summary>
    /// Binds the menu to a specific assembler. The machine is read through _myMachineRef after
    /// base.Open, and the input, output and player inventories are bound before a mode is chosen.
    /// </summary>
    public override void Open(in MachineInstanceRef<AssemblerInstance> assembler)
    {
        base.Open(assembler);
        playerInventoryUI.gridComponent.upNavUI = inputInventoryUI.gridComponent;
        playerInventoryUI.gridComponent.Init(this.inventoryMenus);

        var genRef = assembler.AsGeneric();
        ref var asm = ref _myMachineRef.Get();

        inventoryMenus.SetInventoryRef(ref asm, genRef, (int)AssemblerInventoryIndices.Input);
        inventoryMenus.SetInventoryRef(ref asm, genRef, (int)AssemblerInventoryIndices.Output);
        inventoryMenus.SetPlayerInventoryRef(genRef);

        UpdateProgressBars();

        // If we don't have a recipe, open the recipe selection thingee.
        if (_myMachineRef.CanModifyRecipe())
        {
            this.assemblerMenuMode = (asm.targetRecipe == null) ? AssemblerMenuMode.Picker : AssemblerMenuMode.Status;
        }
        else
        {
            this.assemblerMenuMode = AssemblerMenuMode.Status;
        }

        UIManager.instance.OpenMenu(this);
    }

    /// <summary>
    /// Rebuilds the status view's recipe display. Returns early when the recipe is the same
    /// reference as last time, so the per-frame call from ProcessInput costs nothing while the
    /// recipe is unchanged.
    /// </summary>
    void AssignRecipe(SchematicsRecipeData recipe)
    {
        if (recipe == curRecipe)
            return;

        int outputAmount = 0;
        if (recipe != null && recipe.outputQuantities.Length > 0)
        {
            outputAmount = recipe.outputQuantities[0] * _myMachineRef.Get()._myDef.runtimeSettings.outputEfficiency;
            curSelectedRecipe.Set(recipe.outputTypes[0], outputAmount, false, false);
        }
        else
        {
            curSelectedRecipe.Set(null, 0, false, false);
        }

        if (recipe != null)
            SetLocFormatString(xCountText, "x{0}", outputAmount);
        else
            xCountText.text = "";

        if (recipe != null)
        {
            // Each grayed-out slot takes the ingredient at its position; slots past the recipe's
            // ingredient count get null.
            for (int i = 0; i < grayedOutIngredients.Count; i++)
            {
                if (i < recipe.ingTypes.Length)
                {
                    grayedOutIngredients[i].intendedResource = recipe.ingTypes[i];
                }
                else
                {
                    grayedOutIngredients[i].intendedResource = null;
                }
            }

            SetLocFormatString(recipeName, recipe.outputTypes[0].displayName);

            string materials = "";
            // Builds one localized line per ingredient, for example "Iron x2\nCopper x1\n".
            for (int i = 0; i < recipe.ingTypes.Length && i < recipe.runtimeIngQuantities.Length; i++)
            {
                materials += string.Format(LocsUtility.TranslateString("{0} x{1}"), 
                    LocsUtility.TranslateString(recipe.ingTypes[i].displayName),
                    recipe.runtimeIngQuantities[i]);
                materials += "\n";
            }

            recipeMaterialsText.text = materials;
        }
        else
        {
            SetLocFormatString(recipeName, "NO RECIPE SELECTED");
            recipeMaterialsText.text = "";
        }

        // Stored last, so the next call can skip when nothing changed.
        curRecipe = recipe;
    }

    /// <summary>
    /// Null when the machine reference no longer verifies.
    /// </summary>
    private SchematicsRecipeData GetCurrentTargetRecipe()
    {
        if (!_myMachineRef.Verify())
        {
            return null;
        }

        ref var asm = ref _myMachineRef.Get();
        return asm.targetRecipe;
    }

    /// <summary>
    /// Returns true when the menu was closed. In the picker with a recipe already set it goes back
    /// to the status view and returns false, so the close input is used up without closing.
    /// </summary>
    public bool TryCloseMachine()
    {
        if (assemblerMenuMode == AssemblerMenuMode.Picker && GetCurrentTargetRecipe() != null)
        {
            this.RefreshAfterPicking();
        }
        else
        {
            Close();
            return true;
        }
        return false;
    }

    public void Button_TryCloseMenu()
    {
        TryCloseMachine();
    }

    public override void ProcessInput()
    {
        if (isOpen)
        {
            if (InputHandler.instance.CloseMachineMenu)
            {
                // When the close only left the picker, this frame's input keeps being processed.
                if (TryCloseMachine()) return;
            }

            if (assemblerMenuMode == AssemblerMenuMode.Picker)
            {
                ProcessPickerInput();
            }
            else
            {
                ProcessStatusInput();
            }

            // Runs each frame so the status view follows recipe changes, such as ones that arrive
            // over the network.
            AssignRecipe(GetCurrentTargetRecipe());

        }
        else
        {
            Reset();
        }
    }

    /// <summary>
    /// Controller submit refreshes the picker first so the selection it reads is current, then
    /// applies it as a click would.
    /// </summary>
    private void ProcessPickerInput()
    {
        ref var asm = ref _myMachineRef.Get();

        pickerMenus.UpdateJoystickInput(false);

        // Select the item in the recipe menu
        if (FlowManager.instance.useController && InputHandler.instance.UISubmit)
        {
            // Process action before updating selection info.
            pickerMenus.RefreshAll();
            PickerSelectCallback(selectedPickerRecipe);
        }
    }

    /// <summary>
    /// Progress and prompts refresh only while open. The selection check and the output-full
    /// indicator run on every call.
    /// </summary>
    public override void SoftRefresh()
    {
        ref var asm = ref _myMachineRef.Get();
        if (isOpen)
        {
            UpdateProgressBars();
            Refresh();
        }

        if (selectedIndex != prevSelectedIndex || currentInventoryIndex != prevInventoryUI)
        {
            // Update custom menu hi-lights
            if (assemblerMenuMode == AssemblerMenuMode.Picker)
            {
                SetPicker();
            }
            else
            {
                SetStatus();
            }

            Refresh();
        }

        if (outputFullIndicatorCG != null)
        {
            // Lit when a craft has finished (0.99999 allows float rounding short of 1) but there
            // is no space for its output.
            var fullOutput = asm.isCrafting && asm.progress >= 0.99999f && !asm.HasSpaceToCraftOutput();
            ToggleAlpha(outputFullIndicatorCG, fullOutput);
        }

        // Stored after the comparison so the next call sees this call's selection.
        prevSelectedIndex = selectedIndex;
        prevInventoryUI = currentInventoryIndex;
    }

    /// <summary>
    /// Refreshes both the picker and status panels so each holds valid data whichever mode is shown
    /// first.
    /// </summary>
    public override void OnOpen()
    {
        base.OnOpen();
        inventoryMenus.RefreshAll(true);
        Refresh(true);
        SetPicker();
        SetStatus();
    }

    /// <summary>
    /// The recipe picker is closed here too, since the base close is not shown closing it.
    /// </summary>
    public override void OnClose(bool closeCarouselUI = true)
    {
        base.OnClose(closeCarouselUI);
        // Also close recipePickerUI.
        UIManager.instance.recipePickerUI.Close();
    }

    #endregion
}
