using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

[BurstCompile]
public struct RemoveInvalidIndicesJob : IJob
{
    [ReadOnly] public NativeArray<int> IndexToVisualDataIndex;
    [ReadOnly] public NativeArray<bool> IsActive;

    public NativeList<int> IndicesToUpdateList;
    public int VisualsListLength;

    /// <summary>
    /// Compacts IndicesToUpdateList in place, keeping only indices that are active and whose visual
    /// slot lies in range; order is kept and dropped entries are logged.
    /// </summary>
    public void Execute()
    {
        // shifting all valid indices to beginning of list, invalid are the indices that are inactive
        int updateListOffset = 0;
        for (int updateIndex = 0; updateIndex < IndicesToUpdateList.Length; updateIndex++)
        {
            int index = IndicesToUpdateList[updateIndex];
            
            if (index < 0 || index >= IsActive.Length || !IsActive[index])
            {
                // index is out of range or no longer active
                Debug.LogError($"Trying to update visuals for inactive index, simulation index: {index}");
                continue;
            }
            // Stored visual indices are one-based, so 0 means no visual slot and becomes -1 here.
            int visualsIndex = IndexToVisualDataIndex[index] - 1;
            if (visualsIndex < 0 || visualsIndex >= VisualsListLength)
            {
                // index is valid, but the calculated index to visual array is wrong
                if (visualsIndex < 0)
                {
                    Debug.LogError("Data Index is less than 0!");
                }
                else
                {
                    Debug.LogError($"Visuals index {visualsIndex} is out of range, max length: {VisualsListLength}");
                }
                continue;
            }
            
            IndicesToUpdateList[updateListOffset] = index;
            updateListOffset++;
        }
        
        // Trimming the length drops the stale tail left behind by the compaction.
        IndicesToUpdateList.Length = updateListOffset;
    }
}
