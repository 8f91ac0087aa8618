/*
 * Reports whether the machine linked to a gated door configuration has reached a configured
 * interaction state. On the first successful evaluation it finds the machine through the game
 * state's gate lookup by the config's unique id and keeps that reference. Progress is
 * all-or-nothing: it is 1 when Evaluate passes and 0 otherwise.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
[ConditionCategory("FADs")]
public class OnGateReachedRepairLevel : ProgressionCondition
{
    public override string name => "Gate Reached Repair Level";

    [SerializeField] private GatedDoorConfiguration doorConfig;
    [Tooltip("Number of times repaired, 0 is for inspecting the machine")]
    [SerializeField] private int repairLevel;

    /// <summary>
    /// This field is not serialized, so each loaded instance starts invalid. Once it resolves to a
    /// valid reference, it is reused with no further lookup.
    /// </summary>
    [System.NonSerialized] private GenericMachineInstanceRef machineRef = GenericMachineInstanceRef.INVALID_REFERENCE;

	/// <summary>
	/// Check the specified condition. Return true if the condition is allowed.
	/// </summary>
	/// <returns><c>true</c>, if specified condition is good, <c>false</c> otherwise.</returns>
	public override bool Evaluate(List<ProgressionCondition> otherConditions)
    {
        // The lookup runs only while the cached reference is invalid. A null config, a missing
        // lookup entry or an invalid result makes this call return false, and the lookup is tried
        // again on the next evaluation.
        if (!machineRef.IsValid() &&
            (doorConfig == null ||
             !GameState.instance.resourceGateLookupByConfigType.TryGetValue(doorConfig.uniqueId, out machineRef) ||
             !machineRef.IsValid()))
        {
            return false;
        }

        // For an unsupported machine type the value stays at -10, so any repairLevel of 0 or more
        // fails. For example, with repairLevel 0 and a gate whose state is 0, the condition
        // passes.
        int level = -10;
        if (machineRef.typeIndex == MachineTypeEnum.ResourceGate)
        {
            level = machineRef.Get<ResourceGateInstance>().interactionState;
        }
        else if (machineRef.typeIndex == MachineTypeEnum.RepairableElevator)
        {
            level = machineRef.Get<RepairableElevatorInstance>().interactionState;
        }
        else if (machineRef.typeIndex == MachineTypeEnum.ProductionTerminal)
        {
            level = machineRef.Get<ProductionTerminalInstance>().interactionState;
        }
        else
        {
            Debug.LogError($"Invalid type {machineRef} for checking unlock configuration");
        }

        return level >= repairLevel;
	}

    public override bool showProgressBar => false;

    public override float Progress(List<ProgressionCondition> otherConditions)
    {
        return Evaluate(otherConditions) ? 1 : 0;
    }
}
