/*
 * Adds a joystick-navigable set of inventory grids to a machine menu. When playerInventoryRefXfm
 * is set, the grids include the shared player inventory grid. Init puts the player grid at the
 * front of the list, hands the shared deposited-resources set to every grid, builds the navigation
 * map and installs the mouse callbacks. Open applies the player inventory filter, OnOpen resets
 * the cursor and shows the player inventory at the reference transform, and OnClose hides it again
 * after the base cleanup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class MachineMenuWithInventoryUI<T> : MachineMenuUI<T> where T : struct, IMachineInstance<T>
{
    public const int INVENTORY_MENUS_NO_SELECTION = -2;
    public const int INVENTORY_MENUS_PLAYER = -1;
    [SerializeField] protected bool playerInventoryShouldCycle = true;
    [SerializeField] protected JoystickNavContainer inventoryMenus;
    [SerializeField] protected MouseInteraction menuBackdrop;
    [SerializeField] protected MouseInteraction outsideMenuHitbox;
    [SerializeField] protected RectTransform playerInventoryRefXfm;//will be null if the UI shouldn't include the player's inventory

    protected Action _backdropHoverEnterAction;
    protected Action _backdropHoverExitAction;
    protected InventoryUI.FilterFunction _playerInvFilter;

    private List<FastLayoutGroup> fastLayoutGroups;

    protected InventoryGridUI currentInventoryUI { get { return inventoryMenus.invs[inventoryMenus.curUiIndex] as InventoryGridUI; } }
    protected virtual int selectedIndex { get { return inventoryMenus.curSlotIndex; } }

    protected bool usesPlayerInventory { get { return playerInventoryRefXfm != null; } }

    protected override void Init()
    {
        base.Init();

        if (usesPlayerInventory)
        {
            // The player grid goes in only while the map lacks the player index, and before
            // inventoryMenus.Init builds the map, so the list positions recorded in the map
            // include it.
            if (!inventoryMenus.invIndexToUiIndexMap.ContainsKey(Inventory.PLAYER_INV_IND))
            {
                inventoryMenus.invs.Insert(0, UIManager.instance.playerInventoryUI.playerInventoryGridUI);
            }
        }

        // Called after the player grid is inserted, so that grid shares the same deposited set
        // too.
        inventoryMenus.SetDepositedResourcesRef(ref depositedResources);
        inventoryMenus.Init();

        // Clicking outside the menu cancels whatever the mouse cursor buffer holds.
        outsideMenuHitbox.SetCallbacks(null, null, MouseCursorBuffer.instance.TryCancel, MouseCursorBuffer.instance.TryCancel, null, null);
        // The method group GetGenericMachineRef is passed rather than its value, so each click
        // reads the machine reference current at that time.
        menuBackdrop.SetCallbacks(_backdropHoverEnterAction, _backdropHoverExitAction, 
            InventoryGridUI.MakeClickBackdropFunction(GetGenericMachineRef, true, false), 
            InventoryGridUI.MakeClickBackdropFunction(GetGenericMachineRef, false, false), null, null);
    }
    protected void UpdateInventoryButtonPromptLayouts(ControllerInventoryButtonPrompts controllerPrompts = null, MKBInventoryButtonPrompts mkbPrompts = null)
    {
        // The layout groups are collected on the first call only; on later calls the arguments are
        // ignored and the cached groups are just refreshed.
        if (fastLayoutGroups == null)
        {
            fastLayoutGroups = new List<FastLayoutGroup>();
            if (controllerPrompts != null)
            {
                fastLayoutGroups.Add(controllerPrompts.GetComponent<FastLayoutGroup>());
            }
            if (mkbPrompts != null)
            {
                fastLayoutGroups.Add(mkbPrompts.GetComponent<FastLayoutGroup>());
            }
        }

        for (int x = 0, cnt = fastLayoutGroups.Count; x < cnt; x++)
        {
            fastLayoutGroups[x].ForceUpdate();
        }
    }
    public override void Open(in MachineInstanceRef<T> newMachine)
    {
        base.Open(newMachine);
        if (usesPlayerInventory && UIManager.instance.playerInventoryUI != null)
        {
            // The player inventory filter is reinstalled on every open, because the player
            // inventory UI is shared among menus.
            UIManager.instance.playerInventoryUI.inventoryUI.gridComponent.myFilterFunc = _playerInvFilter;
        }
    }

    public override void OnOpen()
    {
        if (inventoryMenus != null)
        {
            // Only the slot coordinates go back to (0,0); the selected grid index is left as it
            // was.
            inventoryMenus.selectedCoords = Vector2Int.zero;
        }

        if (usesPlayerInventory)
        {
            UIManager.instance.playerInventoryUI?.Open(playerInventoryRefXfm, playerInventoryShouldCycle);
        }

        base.OnOpen();
    }
    public override void OnClose(bool closeCarouselUI = true)
    {
        base.OnClose(closeCarouselUI);

        if (usesPlayerInventory)
        {
            UIManager.instance.playerInventoryUI?.Close();
        }
    }
}
