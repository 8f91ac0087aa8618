/*
 * Category in a tree linked through parent references. Entry totals propagate upward, and collapse
 * state is a non-serialized toggle. The unlocked percentage counts discovered entries whose
 * category chain tops out at this object, divided by this category's total.
 */
using NaughtyAttributes;
using System;
using UnityEngine;

public class DatabankCategoryData : UniqueIdScriptableObject
{
    [NonSerialized] public string title;
    public string titleHash;
    public DatabankCategoryData parent;

    [ReadOnly]
    public int totalEntriesInCategory;

    public bool topCategory => parent == null;

    bool _collapseChildren;
    public bool collapseChildren => _collapseChildren;
    /// <summary>
    /// True when any ancestor has collapsed its children, found by recursing up the parent chain.
    /// </summary>
    public bool collapseMe => !topCategory && (parent.collapseChildren || parent.collapseMe);

    public void ToggleCollapse()
    {
        _collapseChildren = !collapseChildren;
    }

    public int percentUnlocked
    {
        get
        {
            // A zero total divides by 1 to avoid dividing by zero; e.g. 3 discovered of 8 is 37.5
            // percent, which RoundToInt turns into 38.
            float total = totalEntriesInCategory == 0 ? 1f : totalEntriesInCategory;
            return Mathf.RoundToInt(Mathf.Clamp01(NumDiscoveredEntries() / total) * 100f);
        }
    }

    public void IncrementTotalEntries()
    {
        totalEntriesInCategory++;
        // Recursing through the parents makes every ancestor's total include its descendants'
        // entries.
        parent?.IncrementTotalEntries();
    }

    private bool TopCategoryFilter(DatabankCategoryData cat)
    {
        // Climbs the chain from the given category to its top category and compares that one with
        // this object.
        if (cat.topCategory)
            return cat == this;
        else
            return TopCategoryFilter(cat.parent);
    }

    private int NumDiscoveredEntries()
    {
        var result = 0;
        foreach (var discovered in GameState.instance.discoveredDatabankEntries)
        {
            if (TopCategoryFilter(discovered.category))
                result++;
        }

        return result;
    }
}
