/*
 * Condition on a gated machine looked up from doorConfig, which may be a resource gate, repairable
 * elevator or production terminal. It lazily resolves and caches the machine reference through
 * GameState's gate lookup, takes the target from doorConfig.energyReqInMJ, and compares the
 * machine's current figure against it. At or above the repair level the figure equals the target,
 * more than one level below it is 0, and exactly one level below it is available energy divided by
 * 1000.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
[ConditionCategory("FADs")]
public class OnEnergyAvailableForGateMachine : ProgressionCondition
{
    [SerializeField]
    private GatedDoorConfiguration doorConfig;

    [System.NonSerialized]
    private float targetCount = 1f;

    [System.NonSerialized]
    private GenericMachineInstanceRef machineRef = GenericMachineInstanceRef.INVALID_REFERENCE;

    public override string name
    {
        get
        {
            return "Energy Available For Gate Machine";
        }
    }

    public override bool Evaluate(List<ProgressionCondition> otherConditions)
    {
        if (!machineRef.IsValid())
        {
            // The lookup fails if doorConfig is unset or nothing is registered under its uniqueId.
            // The reference then stays invalid and the next call retries.
            if (doorConfig == null || !GameState.instance.resourceGateLookupByConfigType.TryGetValue(doorConfig.uniqueId, out machineRef) || !machineRef.IsValid())
                return false;
            targetCount = doorConfig.energyReqInMJ;
        }

        return GetCurrentCount() >= targetCount;
    }

    /// <summary>
    /// Repeats the lookup so Progress works even before Evaluate has run; while the reference is
    /// unresolved it resets targetCount to 1.
    /// </summary>
    private float GetCurrentCount()
    {
        if (!machineRef.IsValid())
        {
            targetCount = 1f;
            if (doorConfig == null || !GameState.instance.resourceGateLookupByConfigType.TryGetValue(doorConfig.uniqueId, out machineRef) || !machineRef.IsValid())
                return 0f;
            else
                targetCount = doorConfig.energyReqInMJ;
        }

        int interactionState = -10;
        float mostEnergyAvailable = 0f;
        if (machineRef.typeIndex == MachineTypeEnum.ResourceGate)
            interactionState = machineRef.Get<ResourceGateInstance>().interactionState;
        else if (machineRef.typeIndex == MachineTypeEnum.RepairableElevator)
        {
            ref var instance = ref machineRef.Get<RepairableElevatorInstance>();
            interactionState = instance.interactionState;
            mostEnergyAvailable = instance.mostEnergyAvailable;
        }
        else if (machineRef.typeIndex == MachineTypeEnum.ProductionTerminal)
        {
            ref var instance = ref machineRef.Get<ProductionTerminalInstance>();
            interactionState = instance.interactionState;
            mostEnergyAvailable = instance.mostEnergyAvailable;
        }
        else
            Debug.LogError($"Invalid type {machineRef} for checking unlock configuration");

        // With repairLevel 3, state 3 or more returns targetCount, state 1 or lower returns 0, and
        // state 2 returns mostEnergyAvailable/1000, so 4500 gives 4.5.
        if (interactionState >= doorConfig.repairLevel)
            return targetCount;
        else if (interactionState < (doorConfig.repairLevel - 1))
            return 0f;

        return (mostEnergyAvailable / 1000f);
    }

    public override bool showProgressBar => true;

    public override int progressMax => WELVEREL_Utils.RoundToInt(targetCount);

    public override float Progress(List<ProgressionCondition> otherConditions)
    {
        float currentCount = GetCurrentCount();
        // Avoids dividing by a zero or negative energyReqInMJ; the ratio below is not clamped.
        if (targetCount <= 0f)
            return 0f;

        return (currentCount / targetCount);
    }
}
