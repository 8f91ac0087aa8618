/// <summary>
/// Used to denote the action that should be send to the server for the item being right clicked
/// </summary>
public enum InteractableType
{
    /// <summary>
    /// None = 0, so an unset field requests no action.
    /// </summary>
    None,
    GenericInteraction,
    InventoryInteraction,
    MachineMenuInteraction,
    ExplosiveInteraction,
}
