/// <summary>
/// Six voxel edit actions: Dig, Soft_Replace, Fill, Hard_Set, DigWithBorder and Flatten.
/// </summary>
public enum VoxelActionType
{
    Dig, Soft_Replace, Fill, Hard_Set, 
    DigWithBorder, Flatten
}
