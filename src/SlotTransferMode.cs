/// <summary>
/// Slot transfer amounts: None, Single, Half, All or AllTypeForInventory.
/// </summary>
public enum SlotTransferMode
{
    None, 
    Single, 
    Half, 
    All,
    AllTypeForInventory
};
