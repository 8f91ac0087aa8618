using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;


/// <summary>
/// Goes through both lists of indices at the same time and marks valid indices as active.
/// An index is valid if it is present in the indicesOnMap list and the activeIndices list.
/// On-Map list and active list are sorted, so we can do one pass.
/// </summary>
[BurstCompile]
public struct MarkActiveIndicesJob : IJob
{
    [ReadOnly] public NativeArray<int> ActiveIndices;
    [ReadOnly] public NativeArray<int> IndicesOnMap;
    public NativeArray<bool> IsActive;

    /// <summary>
    /// Both arrays must be sorted ascending. IsActive is written by position in IndicesOnMap, not
    /// by the index value itself.
    /// </summary>
    public void Execute()
    {
        int activeArrayIndex = 0;
        int indicesArrayIndex = 0;

        // since both are sorted, we can do a simple pass where we go through all indices, while we only increase the index into the second list, when the indices do not match
        while (indicesArrayIndex < IndicesOnMap.Length && activeArrayIndex < ActiveIndices.Length)
        {
            if (IndicesOnMap[indicesArrayIndex] == ActiveIndices[activeArrayIndex])
            {
                IsActive[indicesArrayIndex] = true;
                activeArrayIndex++;
                indicesArrayIndex++;
                continue;
            }

            if (IndicesOnMap[indicesArrayIndex] > ActiveIndices[activeArrayIndex])
            {
                // this case shouldn't happen in regular use, but can if for example the index just walked of the map.
                // if we don't increase the index here, the job will run forever.
                activeArrayIndex++;
                continue;
            }
            
            // The map entry is not in the active list, so it is skipped and stays false.
            indicesArrayIndex++;
        }
    }
}
