/*
 * Shows a memory tree's queued input as one slot per resource type. Stacks of the same id are
 * summed, the types are ordered by ascending total, and they fill the queued slots in that order;
 * slots beyond the number of types are cleared and types beyond the number of slots are not shown.
 */
using System.Collections.Generic;
using UnityEngine;

public class MemoryTreeInspectorItem : InspectorItem
{
    [SerializeField] private Vector2 _inspectorSize = new Vector2(250f, 40f);
    public override Vector2 inspectorSize
    {
        get { return _inspectorSize; }
    }
    public InventoryResourceSlotUI[] queued;
    public MachineStats machineStats;
    /// <summary>
    /// Both caches are reused between calls and are cleared at the start of each Set, so stale
    /// totals never carry over.
    /// </summary>
    private readonly List<int> _cachedResList = new List<int>();
    private readonly Dictionary<int, int> _cachedResCount = new Dictionary<int, int>();

    public void Set(MemoryTreeInstance tree)
    {
        _cachedResList.Clear();
        _cachedResCount.Clear();
        foreach (var resStack in tree.GetInputInventory().myStacks)
        {
            if (!resStack.isEmpty)
            {
                if (_cachedResCount.ContainsKey(resStack.id))
                {
                    _cachedResCount[resStack.id] += resStack.count;
                }
                else
                {
                    _cachedResCount[resStack.id] = resStack.count;
                    _cachedResList.Add(resStack.id);
                }
            }
        }

        // Ascending order by total: stacks (A,5), (B,3), (A,4) give A=9 and B=3, so B fills the
        // first slot. Equal totals have no guaranteed order, since List.Sort is not stable.
        _cachedResList.Sort((int a, int b) => _cachedResCount[a].CompareTo(_cachedResCount[b]));
        for (int i = 0; i < queued.Length; i++)
        {
            if (i >= _cachedResList.Count)
            {
                queued[i].Clear();
            }
            else
            {
                queued[i]
                    .Set(SaveState.GetResInfoFromId(_cachedResList[i]), _cachedResCount[_cachedResList[i]]);
            }
        }
    }
}
