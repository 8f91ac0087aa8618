/// <summary>
/// Research condition that is true only in a frame in which PlayerQuestSystem reports the
/// technology Unlock was activated.
/// </summary>
[ConditionCategory("Research")]
public class OnActivateTechnology : SimpleIfCondition {
	[UnityEngine.SerializeField]
	private Unlock technology;

	public override string name
	{
		get
		{
			return "On Activate Technology";
		}
	}

	public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
		=> PlayerQuestSystem.instance.HasActivatedTechThisFrame(technology);
}
