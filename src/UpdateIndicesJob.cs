/*
 * Turns the per-instance visibility flags into an ascending list of visible indices and compares
 * it with the previous run's list to produce the added and removed indices. The current list is
 * then stored as the previous one for the next run. Result lists are appended to and not cleared,
 * so they are expected to start empty.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;

/// <summary>
/// Updates the visible, added and removed index lists.
/// </summary>
[BurstCompile]
public struct UpdateIndicesJob : IJob
{
    [ReadOnly] public NativeArray<bool> IsActive;
    [ReadOnly] public NativeArray<bool> IsCurrentlyVisible;
    
    public NativeList<int> PreviouslyVisibleIndices;
    public NativeList<int> CurrentlyVisibleIndices;
    
    public NativeList<int> AddedIndices;
    public NativeList<int> RemovedIndices;


    public void Execute()
    {
        // calculate visible indices
        for (int index = 0; index < IsCurrentlyVisible.Length; index++)
        {
            // Scanning in index order keeps this list ascending, which the merge below relies on.
            if (IsCurrentlyVisible[index])
            {
                CurrentlyVisibleIndices.Add(index);
            }
        }


        int currentlyVisibleListIndex = 0;
        int previouslyVisibleListIndex = 0;

        // walk both sorted lists to find added and removed indices
        while (currentlyVisibleListIndex < CurrentlyVisibleIndices.Length &&
               previouslyVisibleListIndex < PreviouslyVisibleIndices.Length)
        {
            // Both lists are ascending, so the smaller head is missing from the other list. E.g.
            // previous [1,3,5] and current [1,4,5] yield removed 3 and added 4.
            if (CurrentlyVisibleIndices[currentlyVisibleListIndex] ==
                PreviouslyVisibleIndices[previouslyVisibleListIndex])
            {
                currentlyVisibleListIndex++;
                previouslyVisibleListIndex++;

                continue;
            }

            if (CurrentlyVisibleIndices[currentlyVisibleListIndex] < PreviouslyVisibleIndices[previouslyVisibleListIndex])
            {
                AddedIndices.Add(CurrentlyVisibleIndices[currentlyVisibleListIndex]);

                currentlyVisibleListIndex++;
            }
            else
            {
                RemovedIndices.Add(PreviouslyVisibleIndices[previouslyVisibleListIndex]);

                previouslyVisibleListIndex++;
            }
        }

        // Whatever is left in either list after the other runs out is wholly added or wholly
        // removed.
        AddedIndices.AddRange(CurrentlyVisibleIndices.AsArray().GetSubArray(currentlyVisibleListIndex,
                                                                            CurrentlyVisibleIndices.Length -
                                                                            currentlyVisibleListIndex));
        RemovedIndices.AddRange(PreviouslyVisibleIndices.AsArray().GetSubArray(previouslyVisibleListIndex,
                                                                               PreviouslyVisibleIndices.Length -
                                                                               previouslyVisibleListIndex));

        // instances can be destroyed while visible, so removing all entries from the removed list that are inactive
        for (int removedIndex = 0; removedIndex < RemovedIndices.Length;)
        {
            int instanceIndex = RemovedIndices[removedIndex];
            if (!IsActive[instanceIndex])
            {
                // The last entry is swapped into this slot, so the index is not advanced and the
                // swapped-in entry is checked next. The removed list is no longer sorted
                // afterwards.
                RemovedIndices.RemoveAtSwapBack(removedIndex);
                continue;
            }

            removedIndex++;
        }

        PreviouslyVisibleIndices.Clear();
        // Copying the current list keeps the previous list ascending for the next run's merge.
        PreviouslyVisibleIndices.AddRange(CurrentlyVisibleIndices.AsArray());
    }
}
