using UnityEngine;

[System.Serializable]
[ConditionCategory("Research")]
public class OnCoreBalanceNegative : SimpleIfCondition
{
	public override string name => "On Core Balance Negative";

	/// <summary>
	/// Check the specified condition. Return true if the condition is allowed.
	/// </summary>
	/// <returns><c>true</c>, if specified condition is good, <c>false</c> otherwise.</returns>
	public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
        // Each core colour is checked on its own; one negative balance is enough. A new core type
        // must be added here by hand.
        return TechTreeState.instance.NumCoresAvailable(ResearchCoreDefinition.CoreType.Blue) < 0 ||
               TechTreeState.instance.NumCoresAvailable(ResearchCoreDefinition.CoreType.Green) < 0 ||
               TechTreeState.instance.NumCoresAvailable(ResearchCoreDefinition.CoreType.Lemon) < 0 ||
               TechTreeState.instance.NumCoresAvailable(ResearchCoreDefinition.CoreType.Magenta) < 0 ||
               TechTreeState.instance.NumCoresAvailable(ResearchCoreDefinition.CoreType.Red) < 0 ||
               TechTreeState.instance.NumCoresAvailable(ResearchCoreDefinition.CoreType.Ultraviolet) < 0;
	}
}
