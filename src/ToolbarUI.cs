/*
 * Draws two rows of toolbar slots, primary and secondary, that mirror the state held in
 * Player.instance.toolbar. Init builds both rows and must run once Player.instance exists, because
 * it reads the toolbar capacity. After that, callers push contents in through Set and SetBar and
 * selection changes through UpdateSelection, and Refresh redraws the slots and the lock icons.
 * Each frame, Update rewrites the hotbar edit mode prompts and masks from the toolbar state.
 * ToggleHotbarEditMode switches between mouse controls (clear row buttons and slot mouse mode) and
 * the controller mask that Update shows.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ToolbarUI : MonoBehaviour
{
    [SerializeField]
    private CanvasGroup mainCG;

    [SerializeField]
    private ToolbarSlotUI toolbarSlotPrefab;

    [Space(10f)]
    [SerializeField]
    private MouseInteraction toolbarHoverIndication;

    /// <summary>
    /// Set and cleared by the hover callbacks that Init registers; it is read through toolbarHover.
    /// </summary>
    private bool _toolbarHover;

    [Header("Primary Toolbar")]
    [SerializeField]
    private Transform primaryContainerXFM;
    [SerializeField]
    private ToolbarIndexUI primaryToolbarIndexUI;
    [SerializeField]
    private ToolbarLockUI primaryLockUI;

    [Space(10f)]
    [SerializeField]
    private Button primaryClearRowButton;
    public bool toolbarHover => _toolbarHover;


    [Header("Secondary Toolbar")]
    [SerializeField]
    private Transform secondaryContainerXFM;
    [SerializeField]
    private ToolbarIndexUI secondaryToolbarIndexUI;
    [SerializeField]
    private ToolbarLockUI secondaryLockUI;

    [Space(10f)]
    [SerializeField]
    private Button secondaryClearRowButton;

    [Space(10f)]
    [SerializeField]
    private CanvasGroup buildbarMask;

    [Space(10f)]
    [SerializeField]
    private ButtonPromptUI unhidePrompt;
    [Space(10f)]
    [SerializeField]
    private CanvasGroup hotbarEditModeMask;
    [SerializeField]
    private ButtonPromptUI clearRowPrompt;
    [SerializeField]
    private ButtonPromptUI clearShortcutPrompt;
    [SerializeField]
    private ButtonPromptUI swapWithBufferPrompt;
    [SerializeField]
    private ButtonPromptUI lockUnlockPrompt;

    /// <summary>
    /// Primary row slots; the list position equals the toolbar index passed to each slot.
    /// </summary>
    private List<ToolbarSlotUI> toolbarSlots = new List<ToolbarSlotUI>();
    public int selectedIndex => Player.instance.toolbar.selectedIndex;
    public int selectedToolbar => Player.instance.toolbar.selectedToolbar;
    public bool primarySelected => Player.instance.toolbar.primaryToolbarSelected;

    /// <summary>
    /// Null when no unhidePrompt is assigned; Update tests it with Unity's object truth check
    /// before use.
    /// </summary>
    private CanvasGroup unhideSuggestionMask => unhidePrompt != null ? unhidePrompt.canvasGroup : null;

    /// <summary>
    /// Secondary row slots, kept parallel to toolbarSlots so that index i means the same slot
    /// position in both rows.
    /// </summary>
    private List<ToolbarSlotUI> secondarySlots = new List<ToolbarSlotUI>();

    public void Init()
    {
        // The first callback sets the hover flag and the second clears it; the other four callback
        // slots are left null.
        toolbarHoverIndication.SetCallbacks(() =>
        {
            _toolbarHover = true;
        }, () =>
        {
            _toolbarHover = false;
        }, null, null, null, null);

        // Each pass adds one primary and one secondary slot, so both lists end with the same
        // length. For example, a capacity of 10 gives 10 slots per row, each starting empty with
        // variation -1.
        for (int i = 0; i < Player.instance.toolbar.toolbarCapacity; i++)
        {
            var capsule = UnityEngine.Object.Instantiate(toolbarSlotPrefab, primaryContainerXFM);
            toolbarSlots.Add(capsule);
            capsule.Set(null, i, true, -1);

            var SecondaryCapsule = UnityEngine.Object.Instantiate(toolbarSlotPrefab, secondaryContainerXFM);
            secondarySlots.Add(SecondaryCapsule);
            SecondaryCapsule.Set(null, i, false, -1);
        }

        // Only the third callback acts, and only in hotbar edit mode, where it toggles the primary
        // lock (the true argument); the secondary lock below passes false.
        primaryLockUI.SetCallbacks(() =>
        {
            // Nothing for mouse down
        }, () =>
        {
            // Nothing for mouse over
        }, () =>
        {
            if (Player.instance.toolbar.hotbarEditMode == true)
            {
                Player.instance.toolbar.ToggleToolbarLock(true);
            }
        }, null, null, null);

        // Moves the lock widget to the end of its parent's sibling order. Doing this after the
        // loop keeps it after any slots just added to that same parent.
        primaryLockUI.transform.SetAsLastSibling();

        secondaryLockUI.SetCallbacks(() =>
        {
            // Nothing for mouse down
        }, () =>
        {
            // Nothing for mouse over
        }, () =>
        {
            if (Player.instance.toolbar.hotbarEditMode == true)
            {
                Player.instance.toolbar.ToggleToolbarLock(false);
            }
        }, null, null, null);

        secondaryLockUI.transform.SetAsLastSibling();

        // Starts with index 0 selected.
        Player.instance.toolbar.Select(0, false, -1);

        // The mask starts hidden and edit mode starts off, which hides the clear row buttons and
        // takes the slots out of mouse mode.
        WELVEREL_Utils.ToggleAlpha(hotbarEditModeMask, false);
        ToggleHotbarEditMode(false);
    }

    public void ToggleVisible(bool isVisible)
    {
        // Don't allow anything to make the toolbar visible while transitioning
        WELVEREL_Utils.ToggleEverything(mainCG, isVisible && !FlowManager.isTransitioning);
    }

    private void OnEnable()
    {
        // Registers this instance with UIManager each time it is enabled, and starts it hidden.
        UIManager.instance.toolbarUI = this;
        ToggleVisible(false);
    }

    private void Update()
    {
        // Nothing is updated until the player exists, because every value below is read from it.
        if (Player.instance != null)
        {
            bool isHotbarEditMode = Player.instance.toolbar.hotbarEditMode;

            if (isHotbarEditMode)
            {
                // The row number shown is 1-based: an activeToolbarIndex of 0 shows "Clear Row 1".
                // The format string is translated before the number is inserted.
                clearRowPrompt.SetPromptText(string.Format(LocsUtility.TranslateString("(Hold) Clear Row {0}", null), Player.instance.toolbar.activeToolbarIndex + 1));
                bool isValidSelectedInfo = Player.instance.toolbar.selectedInfo != null;
                clearShortcutPrompt.SetResourceImage(isValidSelectedInfo ? Player.instance.toolbar.selectedInfo.rawSprite : null);
                // With nothing selected, the prompt has no image and is faded to 0.1 alpha.
                clearShortcutPrompt.SetAlpha(isValidSelectedInfo ? 1 : .1f);

                bool isValidBuffer = Player.instance.toolbar.buffer != null;
                // Shows the buffer's sprite, or no image when the buffer is empty; the alpha is
                // not changed here.
                swapWithBufferPrompt.SetResourceImage(isValidBuffer ? Player.instance.toolbar.buffer.rawSprite : null);

                // The lock prompt follows the selected row and that row's current lock state,
                // which gives four possible texts.
                if (primarySelected)
                {
                    if (Player.instance.toolbar.primaryLocked)
                    {
                        lockUnlockPrompt.SetPromptText(LocsUtility.TranslateString("(Hold) Unlock primary toolbar"));
                    }
                    else
                    {
                        lockUnlockPrompt.SetPromptText(LocsUtility.TranslateString("(Hold) Lock primary toolbar"));
                    }
                }
                else
                {
                    if (Player.instance.toolbar.secondaryLocked)
                    {
                        lockUnlockPrompt.SetPromptText(LocsUtility.TranslateString("(Hold) Unlock secondary toolbar"));
                    }
                    else
                    {
                        lockUnlockPrompt.SetPromptText(LocsUtility.TranslateString("(Hold) Lock secondary toolbar"));
                    }
                }
            }

            if (unhideSuggestionMask)
            {
                // The unhide suggestion shows only while the toolbar is hidden and the take
                // resources box is not in use.
                unhideSuggestionMask.gameObject.SetActive(Player.instance.toolbar.IsToolbarHidden && !Player.instance.interaction.usingTakeResourcesBox);
            }

            UIManager.instance.hud.RefreshButtonMappingVisibility();

            // A hidden toolbar is dimmed to 0.1 alpha rather than removed.
            buildbarMask.alpha = Player.instance.toolbar.IsToolbarHidden ? .1f : 1;

            // The edit mode mask appears only with a controller; in mouse mode,
            // ToggleHotbarEditMode shows buttons instead.
            WELVEREL_Utils.ToggleAlpha(hotbarEditModeMask, isHotbarEditMode && FlowManager.instance.useController);
        }
    }

    /// <summary>
    /// Updates both row index labels, highlights the slot at selectedIndex in the selected row, and
    /// points the builder cursor at that slot's resource. A temporary building selected on the
    /// inventory page takes over the cursor.
    /// </summary>
    public void UpdateSelection(bool showArrow = false)
    {
        primaryToolbarIndexUI.Set(Player.instance.toolbar.selectedToolbar, primarySelected);
        secondaryToolbarIndexUI.Set(Player.instance.toolbar.secondaryToolbar, !primarySelected);

        bool primary = primarySelected;

        for (int i = 0; i < toolbarSlots.Count; i++)
        {
            // While a temporary building is selected, no slot takes this branch, so every slot in
            // both rows is unhighlighted.
            if (i == selectedIndex && UIManager.instance.inventoryCraftingMenu.inventoryPage.tempSelectedBuilding == null)
            {
                if (primary)
                {
                    toolbarSlots[i].Highlight();
                    secondarySlots[i].Unhighlight();
                }
                else
                {
                    toolbarSlots[i].Unhighlight();
                    secondarySlots[i].Highlight();
                }

                // The resource is read from the slot of the active row, so it reflects whatever
                // Set or SetBar last pushed.
                ResourceInfo curInfo = primary ? toolbarSlots[i].setResource : secondarySlots[i].setResource;

                // A building gives a cursor only when it is buildable; otherwise the cursor is
                // cleared.
                if (curInfo != null && curInfo is BuilderInfo)
                {
                    BuilderInfo curSetBuilding = curInfo as BuilderInfo;

                    if (curSetBuilding.buildable)
                    {
                        Player.instance.builder.CursorUI.Set(curSetBuilding, false);
                    }
                    else
                    {
                        Player.instance.builder.CursorUI.Set(null, false);
                    }
                }
                else if (curInfo != null && curInfo.equippable)
                {
                    // Of the equippable items, only consumable ones give a cursor.
                    EquippableResourceInfo curSetEquippable = curInfo as EquippableResourceInfo;

                    if (curSetEquippable.consumable)
                    {
                        Player.instance.builder.CursorUI.Set(curSetEquippable, false);
                    }
                    else
                    {
                        Player.instance.builder.CursorUI.Set(null, false);
                    }
                }
                else
                {
                    Player.instance.builder.CursorUI.Set(null, false);
                }
            }
            else
            {
                toolbarSlots[i].Unhighlight();
                secondarySlots[i].Unhighlight();
            }
        }

        // In this case the loop set no cursor, so this is the only cursor set in this call.
        if (UIManager.instance.inventoryCraftingMenu.inventoryPage.tempSelectedBuilding != null)
        {
            Player.instance.builder.CursorUI.Set(UIManager.instance.inventoryCraftingMenu.inventoryPage.tempSelectedBuilding, false);
        }

        // Refresh then redraws every slot and both lock icons.
        Refresh();
    }

    /// <summary>
    /// An index outside 0 to Count-1 is ignored without any message; for example, index 10 with 10
    /// slots does nothing.
    /// </summary>
    public void Set(bool isPrimary, int index, ResourceInfo info, int variationIndex)
    {
        if (isPrimary)
        {
            if (index < toolbarSlots.Count && index >= 0)
                toolbarSlots[index].Set(info, index, true, variationIndex);
        }
        else
        {
            if (index < secondarySlots.Count && index >= 0)
                secondarySlots[index].Set(info, index, false, variationIndex);
        }
    }

    /// <summary>
    /// Replaces a whole row. infoList must match the slot count, or an error is logged and nothing
    /// changes. infoVariations is indexed in step with it, so it needs at least as many entries.
    /// num goes to the row's index label, marked active when that row is selected.
    /// </summary>
    public void SetBar(List<ResourceInfo> infoList, List<int> infoVariations, int num, bool primary = true)
    {
        if (primary)
        {
            if (infoList.Count != toolbarSlots.Count)
            {
                Debug.LogError("Trying to set primary toolbar with a list of the wrong size");
                return;
            }

            for (int i = 0; i < toolbarSlots.Count; i++)
                toolbarSlots[i].Set(infoList[i], i, true, infoVariations[i]);

            primaryToolbarIndexUI.Set(num, primarySelected);
        }
        else
        {
            if (infoList.Count != secondarySlots.Count)
            {
                Debug.LogError("Trying to set secondary toolbar with a list of the wrong size");
                return;
            }

            for (int i = 0; i < secondarySlots.Count; i++)
                secondarySlots[i].Set(infoList[i], i, false, infoVariations[i]);

            secondaryToolbarIndexUI.Set(num, !primarySelected);
        }
    }

    public void Refresh()
    {
        foreach (var slot in toolbarSlots)
        {
            slot.Refresh();
        }

        foreach (var slot in secondarySlots)
        {
            slot.Refresh();
        }

        if (unhidePrompt != null)
        {
            unhidePrompt.UpdatePrompt();
        }

        // The lock icons are read again from the toolbar on each refresh.
        primaryLockUI.Set(Player.instance.toolbar.primaryLocked);
        secondaryLockUI.Set(Player.instance.toolbar.secondaryLocked);
    }

    public void ToggleHotbarEditMode(bool on)
    {
        // Mouse controls appear only when edit mode is on and no controller is in use; for
        // example, on=true with a controller gives false, and the buttons stay hidden.
        bool shouldAllow = (on && !FlowManager.instance.useController);

        primaryClearRowButton.gameObject.SetActive(shouldAllow);
        secondaryClearRowButton.gameObject.SetActive(shouldAllow);

        foreach (var slot in toolbarSlots)
        {
            slot.SetHotbarMouseMode(shouldAllow);
        }

        foreach (var slot in secondarySlots)
        {
            slot.SetHotbarMouseMode(shouldAllow);
        }
    }

    public void OnClearButtonPrimary()
    {
        // A locked row is not cleared; an error sound plays instead.
        if (Player.instance.toolbar.primaryLocked == false)
        {
            Player.instance.toolbar.ClearRow(true);
        }
        else
        {
            Player.instance.audio.error.PlayRandomClip(true);
        }
    }

    public void OnClearButtonSecondary()
    {
        if (Player.instance.toolbar.secondaryLocked == false)
        {
            Player.instance.toolbar.ClearRow(false);
        }
        else
        {
            Player.instance.audio.error.PlayRandomClip(true);
        }
    }
}
