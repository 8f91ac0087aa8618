/*
 * Marks an active instance as currently visible when any grid chunk covered by its chunk bounds is
 * visible. It only ever writes true, so IsCurrentlyVisible must already hold false for an instance
 * to read as hidden.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

/// <summary>
/// Calculates per machine instance if it is visible.
/// </summary>
[BurstCompile]
public struct CalculateVisibilityJob : IJobFor
{
    [ReadOnly] public NativeArray<bool> IsActive;
    [ReadOnly] public NativeArray<bool> IsChunkVisible;
    [ReadOnly] public NativeArray<InstanceAABB> InstancesBounds;

    public NativeArray<bool> IsCurrentlyVisible;

    public int VoxelXNum;
    public int VoxelZNum;
    
    public void Execute(int index)
    {
        if (!IsActive[index])
        {
            return;

        }
        if (AreBoundsVisible(index))
        {
            IsCurrentlyVisible[index] = true;
        }
    }
    

    private bool AreBoundsVisible(int index)
    {
        InstanceAABB instanceBounds = InstancesBounds[index];
        
        // The bounds keep the chunk z range in their y component. E.g. with VoxelXNum 8, chunk
        // (3,2) maps to 3 + 2*8 = 19. Indices outside the visibility array are skipped.
        for (int z = instanceBounds.minimumChunkIndex.y; z <= instanceBounds.maximumChunkIndex.y; ++z)
        {
            for (int x = instanceBounds.minimumChunkIndex.x; x <= instanceBounds.maximumChunkIndex.x; ++x)
            {
                int chunkIndex = x + z * VoxelXNum;
                if (chunkIndex >= 0 && chunkIndex < IsChunkVisible.Length)
                {
                    if (IsChunkVisible[chunkIndex])
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }
}
