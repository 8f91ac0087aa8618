/*
 * Combines two pattern sets: text is rewritten with the resource patterns alone but stripped of
 * both sets.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "StringPatternsList", menuName = "Defines/String Patterns List")]
public class StringPatternsList : ScriptableObject
{
    public StringPatternDefines resourcePatterns;
    public StringPatternDefines controllerPatterns;

    public string Replace(string toReplace)
    {
        toReplace = resourcePatterns.Replace(toReplace);
        // A leftover "rsc" means some resource token had no matching key, so it is logged but
        // still returned.
        if (toReplace.Contains("rsc"))
        {
            Debug.LogWarning("Unable to find replacement pattern for " + toReplace);
        }
        return toReplace;
    }

    public string Remove(string toRemovePatternFrom)
    {
        toRemovePatternFrom = resourcePatterns.Remove(toRemovePatternFrom);
        // Controller patterns see text already stripped of resource patterns.
        toRemovePatternFrom = controllerPatterns.Remove(toRemovePatternFrom);
        return toRemovePatternFrom;
    }
}
