using System;
using System.Collections.Generic;

/// <summary>
/// A set of voxel indices within one chunk, stored as sorted, non-overlapping, non-touching ranges.
/// Each range packs its first index above bit 15 and its count in the low 15 bits, and the count is
/// inclusive: (start &lt;&lt; 15) | count covers start..start+count, so count 0 is one index.
/// </summary>
[Serializable]
public class VoxelRangeSet
{
    private const int COUNT_BITS = 15;
    private const uint COUNT_MASK = (1u << COUNT_BITS) - 1;

    public List<uint> ranges = new List<uint>();

    private static uint Pack(int start, int last) => ((uint)start << COUNT_BITS) | (uint)(last - start);
    private static int GetStart(uint range) => (int)(range >> COUNT_BITS);
    private static int GetLast(uint range) => (int)(range >> COUNT_BITS) + (int)(range & COUNT_MASK);

    public void Clear()
    {
        ranges.Clear();
    }

    /// <summary>
    /// Index of the last range starting at or before index, or -1 when every range starts after it.
    /// </summary>
    private int FindRangeAtOrBefore(int index)
    {
        int lo = 0, hi = ranges.Count - 1, found = -1;
        while (lo <= hi)
        {
            int mid = (lo + hi) >> 1;
            if (GetStart(ranges[mid]) <= index)
            {
                found = mid;
                lo = mid + 1;
            }
            else
            {
                hi = mid - 1;
            }
        }
        return found;
    }

    public bool Contains(int index)
    {
        int i = FindRangeAtOrBefore(index);
        return i >= 0 && GetLast(ranges[i]) >= index;
    }

    /// <summary>
    /// Adds one index, growing or joining the neighbouring ranges it touches. Returns false when
    /// it was already in the set.
    /// </summary>
    public bool Add(int index)
    {
        int i = FindRangeAtOrBefore(index);
        if (i >= 0 && GetLast(ranges[i]) >= index)
        {
            return false;
        }
        bool joinsPrev = i >= 0 && GetLast(ranges[i]) == index - 1 && GetLast(ranges[i]) - GetStart(ranges[i]) < COUNT_MASK;
        int next = i + 1;
        bool joinsNext = next < ranges.Count && GetStart(ranges[next]) == index + 1 && GetLast(ranges[next]) - GetStart(ranges[next]) < COUNT_MASK;
        if (joinsPrev && joinsNext && GetLast(ranges[next]) - GetStart(ranges[i]) <= COUNT_MASK)
        {
            ranges[i] = Pack(GetStart(ranges[i]), GetLast(ranges[next]));
            ranges.RemoveAt(next);
        }
        else if (joinsPrev)
        {
            ranges[i] = Pack(GetStart(ranges[i]), index);
        }
        else if (joinsNext)
        {
            ranges[next] = Pack(index, GetLast(ranges[next]));
        }
        else
        {
            ranges.Insert(next, Pack(index, index));
        }
        return true;
    }

    /// <summary>
    /// Removes one index, splitting its range in two when it sat in the middle. Returns false when
    /// it was not in the set.
    /// </summary>
    public bool Remove(int index)
    {
        int i = FindRangeAtOrBefore(index);
        if (i < 0 || GetLast(ranges[i]) < index)
        {
            return false;
        }
        int start = GetStart(ranges[i]);
        int last = GetLast(ranges[i]);
        if (start == last)
        {
            ranges.RemoveAt(i);
        }
        else if (index == start)
        {
            ranges[i] = Pack(start + 1, last);
        }
        else if (index == last)
        {
            ranges[i] = Pack(start, last - 1);
        }
        else
        {
            ranges[i] = Pack(start, index - 1);
            ranges.Insert(i + 1, Pack(index + 1, last));
        }
        return true;
    }

    /// <summary>
    /// Writes value into every index of the set that lies inside the array.
    /// </summary>
    public void ApplyToArray(byte value, ref byte[] array)
    {
        if (array == null)
        {
            return;
        }
        for (int r = 0; r < ranges.Count; r++)
        {
            int start = Math.Max(GetStart(ranges[r]), 0);
            int last = Math.Min(GetLast(ranges[r]), array.Length - 1);
            for (int i = start; i <= last; i++)
            {
                array[i] = value;
            }
        }
    }
}
