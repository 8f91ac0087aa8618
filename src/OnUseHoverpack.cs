/// <summary>
/// Inventory condition that is true only while PlayerQuestSystem flags that the hoverpack was used
/// this frame.
/// </summary>
[System.Serializable]
[ConditionCategory("Inventory")]
public class OnUseHoverpack : SimpleIfCondition {
	public override string name
	{
		get
		{
			return "On Use Hoverpack";
		}
	}

	public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
        => PlayerQuestSystem.instance.DidUseHoverpackThisFrame;
}
