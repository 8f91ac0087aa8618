/*
 * Holds from/to string pairs built from two format patterns and uses them to rewrite, strip or
 * detect text. The serialized list is the stored form, and a dictionary copy is filled from it on
 * first access; Add and Clear update both so they agree.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "StringPatternDefines", menuName = "Defines/String Pattern Defines")]
public class StringPatternDefines : ScriptableObject
{
    public string fromPattern;
    public string toPattern;
    public List<FromTo> patterns = new List<FromTo>();
    /// <summary>
    /// Not serialized, so it is empty after loading until patternLookup refills it from the list.
    /// </summary>
    private Dictionary<string, string> _patternLookup = new Dictionary<string, string>();

    [System.Serializable]
    public struct FromTo
    {
        public string from;
        public string to;

        public FromTo(string from, string to)
        {
            this.from = from;
            this.to = to;
        }
    }

    public Dictionary<string, string> patternLookup
    {
        get
        {
            // Refills only when empty and the list has entries; a from value repeated in the list
            // makes Dictionary.Add throw.
            if (_patternLookup.Count == 0 && patterns.Count != 0)
            {
                foreach (var fromTo in patterns)
                {
                    _patternLookup.Add(fromTo.from, fromTo.to);
                }
            }
            return _patternLookup;
        }
    }

    public void Add(string fromItem, string toItem = "")
    {
        // With fromPattern "<{0}>" and fromItem "x" the key becomes "<x>"; an empty toItem keeps
        // toPattern unformatted.
        var from = string.Format(fromPattern, fromItem);
        var to = toPattern;
        if (!string.IsNullOrEmpty(toItem))
            to = string.Format(toPattern, toItem);
        // An existing key is ignored, so neither collection gains a duplicate.
        if (!patternLookup.ContainsKey(from))
        {
            patternLookup.Add(from, to);
            patterns.Add(new FromTo(from, to));
        }
    }

    public void Clear()
    {
        patterns.Clear();
        patternLookup.Clear();
    }

    public string Replace(string toReplace)
    {
        // Each pair works on the output of the previous one, so a replacement can itself be
        // rewritten by a later key.
        foreach (var patternPair in patternLookup)
        {
            toReplace = toReplace.Replace(patternPair.Key, patternPair.Value);
        }
        return toReplace;
    }

    public string Remove(string toRemovePatternFrom)
    {
        foreach (var patternPair in patternLookup)
        {
            toRemovePatternFrom = toRemovePatternFrom.Replace(patternPair.Key, "");
            // Empty values are skipped because string.Replace throws on an empty search string.
            if (!string.IsNullOrEmpty(patternPair.Value))
                toRemovePatternFrom = toRemovePatternFrom.Replace(patternPair.Value, "");
        }
        return toRemovePatternFrom;
    }

    public bool HasPattern(string toCheck, out FromTo patternConversion)
    {
        // Scans the list rather than the dictionary, so the earliest added matching key wins; on a
        // miss the out value has null fields.
        for (int i = 0; i < patterns.Count; i++)
        {
            FromTo fromTo = patterns[i];
            if (toCheck.Contains(fromTo.from))
            {
                patternConversion = fromTo;
                return true;
            }
        }
        patternConversion = new FromTo();
        return false;
    }
}
