using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A scene object that edits the level's voxels when the level is prepared (carving, filling,
/// flattening by its colliders). VoxelManager finds every one, sorts them into scene hierarchy order
/// (parents before children, siblings top to bottom), so later ones overwrite what earlier ones
/// wrote, then runs PerformAction and Cleanup on each.
/// </summary>
public abstract class VoxelActionComponent : MonoBehaviour, IComparable<VoxelActionComponent>
{
    /// <summary>
    /// Writes this component's voxel edits; forcePrep redoes any cached preparation.
    /// </summary>
    public abstract void PerformAction(bool forcePrep);

    /// <summary>
    /// Undoes what PerformAction needed only while it ran.
    /// </summary>
    public abstract void Cleanup();

    /// <summary>
    /// Grows min/max by the voxel bounds this component touches; isEmpty is true until the first
    /// bounds are taken.
    /// </summary>
    public abstract void GetBounds(ref bool isEmpty, ref Vector3Int min, ref Vector3Int max);

    private static void GetHierarchyPath(Transform xfm, List<int> path)
    {
        path.Clear();
        for (Transform t = xfm; t != null; t = t.parent)
        {
            path.Add(t.GetSiblingIndex());
        }
        path.Reverse();
    }

    public int CompareTo(VoxelActionComponent other)
    {
        if (ReferenceEquals(this, other))
        {
            return 0;
        }
        if (ReferenceEquals(other, null))
        {
            return 1;
        }
        List<int> mine = new List<int>();
        List<int> theirs = new List<int>();
        GetHierarchyPath(transform, mine);
        GetHierarchyPath(other.transform, theirs);
        int shared = Math.Min(mine.Count, theirs.Count);
        for (int i = 0; i < shared; i++)
        {
            if (mine[i] != theirs[i])
            {
                return mine[i].CompareTo(theirs[i]);
            }
        }
        if (mine.Count != theirs.Count)
        {
            return mine.Count.CompareTo(theirs.Count);
        }
        // Same place in different roots or on one object: creation order.
        return GetInstanceID().CompareTo(other.GetInstanceID());
    }
}
