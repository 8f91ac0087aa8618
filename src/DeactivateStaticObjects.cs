/*
 * Hides this object while none of the voxel chunks listed in chunkIDsInRange is visible. Start
 * registers the component with the occlusion manager only when that list is non-empty. On the
 * first UpdateOcclusion after the manager has initialised, the IDs are converted once into unique
 * column indices, and each call then activates the object if any of those columns is visible.
 */
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Assertions;

public class DeactivateStaticObjects : MonoBehaviour, IVoxelChunkOccludable
{
    public enum CheatSubscription
    {
        Facilities,
        ProductionTerminal,
        Water
    }

    public CheatSubscription cheatSubscription;
    [ReadOnly]
    public int[] chunkIDsInRange;
    private int[] chunkIndicesInRange;
    private bool currentlyVisible = true;

    private bool convertedToColumnIndices;

    // Start is called before the first frame update
    void Start()
    {
        if (chunkIDsInRange.Length > 0)
            VoxelChunkOcclusionManager.instance.RegisterOccludable(this);
    }

    public void UpdateOcclusion()
    {
        if(VoxelChunkOcclusionManager.instance != null)
        {
            if(VoxelChunkOcclusionManager.instance.hasInit)
            {
                if(!convertedToColumnIndices)
                {
                    ConvertIDsToChunkColumnIndices();
                }

                bool shouldBeVisible = false;

                // Stops at the first visible column; an empty index list leaves shouldBeVisible
                // false.
                for (int i = 0; i < chunkIndicesInRange.Length; i++)
                {
                    if(VoxelChunkOcclusionManager.instance.GetChunkVisibilityFromIndex(chunkIndicesInRange[i]))
                    {
                        shouldBeVisible = true;
                        break;
                    }
                }

                // SetActive runs only on a change, and currentlyVisible starts as true to match an
                // active object.
                if(currentlyVisible != shouldBeVisible)
                {
                    gameObject.SetActive(shouldBeVisible);
                    currentlyVisible = shouldBeVisible;
                }
            }
        }
    }

    void ConvertIDsToChunkColumnIndices()
    {
        // for each chunk, see how we setup the chunk id, convert it to chunk coords, then chunk column indices, as we'll use the column index internally to speed things up

        System.Collections.Generic.List<int> chunkArrayIndices = new System.Collections.Generic.List<int>();

        for (int i = 0; i < chunkIDsInRange.Length; i++)
        {
            chunkArrayIndices.Add(VoxelManager.ConvertChunkIdToColumnArrayIndex(chunkIDsInRange[i]));
        }

        // The HashSet keeps each column index once when several IDs convert to the same one; the
        // set's iteration order, not the listed order, decides the final array.
        HashSet<int> hashSet = new HashSet<int>(chunkArrayIndices);
        chunkArrayIndices.Clear();

        foreach (var element in hashSet)
        {
            chunkArrayIndices.Add(element);
        }

        chunkIndicesInRange = chunkArrayIndices.ToArray();

        convertedToColumnIndices = true;
    }
}
