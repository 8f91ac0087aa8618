using UnityEngine;

[System.Serializable]
[ConditionCategory("Mining")]
public class OnMassTransitSystem : SimpleIfCondition
{
	public override string name => "On Mass Transit System";

	/// <summary>
	/// Check the specified condition. Return true if the condition is allowed.
	/// </summary>
	/// <returns><c>true</c>, if specified condition is good, <c>false</c> otherwise.</returns>
	public override bool Evaluate(System.Collections.Generic.List<ProgressionCondition> otherConditions)
    {
		bool massTransitSystemOperational = false;
		MachineInstanceList<TransitDepotInstance, TransitDepotDefinition> listing = MachineManager.instance.GetMachineList<TransitDepotInstance, TransitDepotDefinition>(MachineTypeEnum.TransitDepot);
		if (listing != null)
		{
			// Any one active depot that has a pair is enough, so the loop stops at the first one
			// found.
			listing.RunFunctionOnAllActive((ref TransitDepotInstance activeInstance, out bool earlyOut) =>
			{
				earlyOut = false;
				if (!massTransitSystemOperational && activeInstance.hasPair)
				{
					massTransitSystemOperational = true;
					earlyOut = true;
				}
			});
		}
		return massTransitSystemOperational;
	}
}
