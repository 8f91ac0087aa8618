/*
 * Adds up the distance of every active high-voltage cable and compares the total with a configured
 * threshold. Evaluate stops walking the cables once the running total reaches the threshold.
 * Progress always sums every cable and reports the fraction, clamped to 0..1.
 */
using UnityEngine;

[System.Serializable]
[ConditionCategory("Energy")]
public class OnHvcDistance : ProgressionCondition
{
    public override string name => "On HVC Distance";

    [Tooltip("The distance of cable")]
    [SerializeField] private float distanceAmount = 0;

 	/// <summary>
	/// Check the specified condition. Return true if the condition is allowed.
	/// </summary>
	/// <returns><c>true</c>, if specified condition is good, <c>false</c> otherwise.</returns>
	public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
		float totalDistance = 0;
		MachineInstanceList<HighVoltageCableInstance, HighVoltageCableDefinition> listing = MachineManager.instance.GetMachineList<HighVoltageCableInstance, HighVoltageCableDefinition>(MachineTypeEnum.HighVoltageCable);
		if (listing != null)
		{
			// The early-out fires on the first cable that brings the total up to the threshold.
			// For example, with a threshold of 100 and cables of 60, 50 and 30, the walk stops
			// after the second cable at a total of 110.
			listing.RunFunctionOnAllActive((ref HighVoltageCableInstance activeInstance, out bool earlyOut) =>
			{
				earlyOut = false;
				totalDistance += activeInstance.distance;
				if (totalDistance >= distanceAmount)
				{
					earlyOut = true;
				}
			});
		}
		// If the list is null the total stays 0, so a threshold of 0 or less still returns true.
		return totalDistance >= distanceAmount;
	}

    public override bool showProgressBar => true;
	/// <summary>
	/// The progress bar maximum is the threshold rounded to an int, while Progress itself uses the
	/// unrounded float.
	/// </summary>
	public override int progressMax => distanceAmount.RoundToInt();

    public override float Progress(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        float totalDistance = 0;
        var listing = MachineManager.instance.GetMachineList<HighVoltageCableInstance, HighVoltageCableDefinition>(MachineTypeEnum.HighVoltageCable);
        if (listing != null)
        {
            listing.RunFunctionOnAllActive((ref HighVoltageCableInstance activeInstance) =>
                {
                    totalDistance += activeInstance.distance;
                }
            );
        }
        return Mathf.Clamp01(totalDistance / distanceAmount);
    }
}
