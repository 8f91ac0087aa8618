/*
 * Compares the fraction of a scan group that the player has scanned with a configured threshold.
 * The player's scan count and the group's maximum are fetched from the quest system on every read.
 */
using UnityEngine;

[System.Serializable]
[ConditionCategory("Scanning")]
public class OnScannedObjectGroup : ProgressionCondition
{
    public override string name => "On Scanned Object Group";

    [Tooltip("Percentage of scanned objects in group needed.\n1.0 = 100%, TRUE when ALL objects in the group have been scanned.")]
    [SerializeField] private float scanPercentage = 1.0f;
    [Tooltip("Which group to check")]
    [SerializeField] private ScanTargetGroup scanGroup;

    public override bool showProgressBar => true;

    /// <summary>
    /// An empty group returns 0 instead of dividing by zero, so it never meets a positive
    /// threshold. For example, 3 of 4 scanned gives 0.75, which falls short of the default 1.0.
    /// </summary>
    private float percentPlayerScanned
    {
        get
        {
            int maxScansInGroup = PlayerQuestSystem.instance.GetScanGroupMaxScans(scanGroup);
            if (maxScansInGroup == 0)
            {
                return 0;
            }
            else
            {
                return PlayerQuestSystem.instance.GetScanGroupPlayerScans(scanGroup) / (float)maxScansInGroup;
            }
        }
    }

    /// <summary>
    /// Check the specified condition. Return true if the condition is allowed.
    /// </summary>
    /// <returns><c>true</c>, if specified condition is good, <c>false</c> otherwise.</returns>
    public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        return percentPlayerScanned >= scanPercentage;
    }

    public override float Progress(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        // Progress is the scanned fraction divided by the threshold and is not clamped. For
        // example, 0.75 scanned against a threshold of 0.5 gives 1.5.
        return percentPlayerScanned / scanPercentage;
    }
}
