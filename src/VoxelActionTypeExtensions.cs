/// <summary>
/// What each voxel action does to the voxels inside its mesh: whether it writes the fill material
/// (else it clears them or, when flattening, levels them), whether it also sets border voxels
/// around the mesh, and which voxels it may overwrite: empty ones, filled ones or both.
/// </summary>
public static class VoxelActionTypeExtensions
{
    public static bool HasBorder(this VoxelActionType action)
    {
        return action == VoxelActionType.DigWithBorder;
    }

    public static bool UsesFillValue(this VoxelActionType action)
    {
        return action == VoxelActionType.Fill || action == VoxelActionType.Soft_Replace || action == VoxelActionType.Hard_Set;
    }

    /// <summary>
    /// Fill, Hard_Set and Flatten write into empty voxels; digging and Soft_Replace leave air alone.
    /// </summary>
    public static bool ReplacesEmpty(this VoxelActionType action)
    {
        return action == VoxelActionType.Fill || action == VoxelActionType.Hard_Set || action == VoxelActionType.Flatten;
    }

    /// <summary>
    /// Everything but Fill may overwrite solid voxels; Fill only fills the gaps.
    /// </summary>
    public static bool ReplacesFilled(this VoxelActionType action)
    {
        return action != VoxelActionType.Fill;
    }

    public static bool CanReplace(this VoxelActionType action, byte currentVoxel)
    {
        return currentVoxel == Voxeland5.Data.emptyByte ? action.ReplacesEmpty() : action.ReplacesFilled();
    }
}
