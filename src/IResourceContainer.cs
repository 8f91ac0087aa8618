/// <summary>
/// A "container" that has an inventory and can take resources 
/// from inserters
/// </summary>
public interface IResourceContainer
{
    public bool CanAcceptResourceFromInserter(int resId, in UnityEngine.Vector3Int position);
    /// <summary>
    /// With the defaults, filterType is -1 and at most one item is requested.
    /// </summary>
    public bool TakeAvailableResAtPosition(out ResourceStack stack, in UnityEngine.Vector3Int position, int filterType = -1, int maxCount = 1);
    /// <summary>
    /// count defaults to 1, so bulk adds must pass count explicitly.
    /// </summary>
    public bool AddResources(int resId, out int remainder, int count = 1);
    public bool AddResourcesAtPosition(int resId, out int remainder, in UnityEngine.Vector3Int position, int count = 1);
    public bool ValidateAddResources(int resId, int inventoryIndex, out int slotNum, AddResourceValidationType validationType);

}
/// <summary>
/// Contains a method to take all the resources a machine holds
/// </summary>
public interface IResourceTakeable
{ 
    System.Collections.Generic.List<ResourceStack> TakeAll();
    System.Collections.Generic.List<ResourceStack> PeekResourcesToTake();
}
