using UnityEngine;

/// <summary>
/// Inventory view of the shortcut menu: a plain table of shortcut-menu slots, each also showing
/// the toolbar key its item is bound to, if any.
/// </summary>
public class ShortcutMenuInventoryUI : InventoryUI
{
    /// <summary>
    /// Row-major: with 8 columns, coordinates (3, 2) give 2 * 8 + 3 = 19.
    /// </summary>
    public int GetIndex(Vector2Int coords)
    {
        return coords.y * tableDimensions.x + coords.x;
    }

    public InventoryResourceSlotUI_ShortcutMenu GetShortcutSlot(int index)
    {
        return GetSlot(index) as InventoryResourceSlotUI_ShortcutMenu;
    }

    protected override void SetSlotContents(InventoryResourceSlotUI slot, ResourceInfo info, int quantity, bool grayedOut)
    {
        if (slot is InventoryResourceSlotUI_ShortcutMenu shortcutSlot)
        {
            shortcutSlot.Set(info, quantity, grayedOut, GetToolbarIndex(info));
        }
        else
        {
            base.SetSlotContents(slot, info, quantity, grayedOut);
        }
    }

    /// <summary>
    /// The toolbar slot holding this item, or -1 when it is on no toolbar.
    /// </summary>
    private static int GetToolbarIndex(ResourceInfo info)
    {
        if (Player.instance == null || Player.instance.toolbar == null)
        {
            return -1;
        }
        return Player.instance.toolbar.GetInfoSetIndex(info);
    }
}
