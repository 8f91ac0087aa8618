/*
 * Counts every RectTransform that Unity has loaded, grouped by the topmost ancestor of each one,
 * and logs the roots from largest to smallest count. The NaughtyAttributes Button lets RunAudit be
 * started from the inspector.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class ArtAssetAudit : MonoBehaviour
{
    [NaughtyAttributes.Button()]
    public void RunAudit()
    {
        Debug.Log("Running art asset audit");
        RunUIObjectReport();
    }

    private void RunUIObjectReport()
    {
        // Maps each root transform to the number of RectTransforms found beneath it, the root
        // itself included.
        Dictionary<Transform, int> rootHierarchies = new Dictionary<Transform, int>();
        // FindObjectsOfTypeAll also returns inactive objects and loaded assets that are not in a
        // scene, such as prefabs, so these count too.
        var objects = Resources.FindObjectsOfTypeAll<RectTransform>();

        foreach (var obj in objects)
        {
            Transform current = obj;

            while (current.parent != null)
            {
                current = current.parent;
            }

            if (!rootHierarchies.ContainsKey(current))
            {
                rootHierarchies.Add(current, 0);
            }

            rootHierarchies[current]++;
        }

        StringBuilder sb = new StringBuilder();
        sb.Append("UI Object Report:");
        sb.Append($"\nTotal objects: {objects.Length}");

        List<KeyValuePair<Transform, int>> sortedList = new List<KeyValuePair<Transform, int>>(rootHierarchies);

        // Compares y against x, so the order is descending; for example, roots with 12, 40 and 3
        // objects print as 40, 12, 3.
        sortedList.Sort((x, y) => y.Value.CompareTo(x.Value));

        foreach (var item in sortedList)
        {
            sb.Append($"\n{item.Key.name}: {item.Value}");
        }

        Debug.Log(sb);
    }

    /// <summary>
    /// Sorts in place and then drops everything after the first maxCount entries; a list no longer
    /// than maxCount is only sorted.
    /// </summary>
    private static void SortAndTrim<T>(List<T> list, System.Comparison<T> comparer, int maxCount)
    {
        list.Sort(comparer);
        if (list.Count > maxCount)
        {
            list.RemoveRange(maxCount, list.Count - maxCount);
        }
    }
}
