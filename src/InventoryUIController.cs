/// <summary>
/// Layout of the player's inventory as the inventory screens show it: a fixed number of columns
/// and, for a new inventory, a starting number of rows (more rows are added as it fills).
/// </summary>
public static class InventoryUIController
{
    /// <summary>
    /// Columns of the player inventory; the same as the fewest columns a resource grid lays out.
    /// </summary>
    public const int SLOTS_WIDE = BaseResourceGridUI.SlotsSetup.MIN_COLUMNS;

    /// <summary>
    /// Rows of a new player inventory: 10 rows of 8 give 80 slots, the default number of slots the
    /// player can fill before becoming encumbered (GameDefines.baseEncumbranceSlotCount).
    /// </summary>
    public const int PLAYER_NUM_ROWS_DEFAULT = 10;
}
