/// <summary>
/// Inventory condition that is true only while PlayerQuestSystem flags that the railrunner was used
/// this frame.
/// </summary>
[System.Serializable]
[ConditionCategory("Inventory")]
public class OnUseRailrunner : SimpleIfCondition {
	public override string name
	{
		get
		{
			return "On Use Railrunner";
		}
	}

	public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
        => PlayerQuestSystem.instance.DidUseRailrunnerThisFrame;
}
