/*
 * Links a prebuilt machine prefab to the machine instance created for it. `OnValidate` finds the
 * `PreBuiltMachine` on the same object and points its `gateComponent` back here.
 * `SetupGateConfiguration` picks a setup path from the reference's machine type. A resource gate
 * gets the first entry of `configs`, a repairable elevator gets every non-null entry of `configs`,
 * and a production terminal gets `prodTerminalConfig`. Each path ends by reassigning every
 * non-null interaction to the new reference. Any other machine type only logs an error.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Manages and interconnects the many components that make up a resource gate: 
/// PreBuiltMachine, MachineMenuInteractions and ResourceGateInstance
/// </summary>
[RequireComponent(typeof(PreBuiltMachine))]
public class ResourceGatePlacement : MonoBehaviour
{
    public PreBuiltMachine prebuilt;

    public ProdTerminalConfig prodTerminalConfig;
    public List<GatedDoorConfiguration> configs;

    public List<MachineMenuInteraction> interactions;

    protected void OnValidate()
    {
        // automatically configure bidirectional relationship between this and the component it has attached
        if (prebuilt == null)
        {
            // If the object has no `PreBuiltMachine`, validation stops here and the back link is
            // never set.
            prebuilt = GetComponent<PreBuiltMachine>();
            if (prebuilt == null) {
                return;
            }
        }

        // The component is only written when the link differs, so repeated validation leaves an
        // already linked prefab unchanged.
        if (prebuilt.gateComponent != this)
        {
            prebuilt.gateComponent = this;
        }
    }

    /// <summary>
    /// The untyped reference is cast to the instance type that matches its `typeIndex`, so each
    /// setup method can reach its instance by ref.
    /// </summary>
    public void SetupGateConfiguration(in GenericMachineInstanceRef newRef)
    {
        // configure ResourceGateInstance, its associates interaction components, as well as the PreBuiltMachine

        if (newRef.typeIndex == MachineTypeEnum.ResourceGate) {
            SetupResourceGate(newRef.Cast<ResourceGateInstance>());
        }
        else if (newRef.typeIndex == MachineTypeEnum.RepairableElevator) {
            SetupRepairableElevator(newRef.Cast<RepairableElevatorInstance>());
        }
        else if (newRef.typeIndex == MachineTypeEnum.ProductionTerminal) {
            SetupProductionTerminal(newRef.Cast<ProductionTerminalInstance>());
        }
        else {
            Debug.LogError($"Trying to set up gate configuration for {newRef}!");
        }
    }

    private void SetupProductionTerminal(in MachineInstanceRef<ProductionTerminalInstance> newRef)
    {
        // A missing terminal config aborts before the instance or the interactions are touched.
        // The interactions then keep whatever machine they pointed at before.
        if (prodTerminalConfig == null) {

            Debug.LogError($"Found null prod terminal config ref in {WELVEREL_Utils.FullPath(transform)}", this);
            return;
        }

        ref ProductionTerminalInstance instance = ref newRef.Get();

        // Null entries in `configs` are only reported. They are not filtered, because the terminal
        // is configured from `prodTerminalConfig` and not from `configs`.
        bool foundNull = false;
        for (int i = 0; i < configs.Count; i++)
        {
            foundNull |= configs[i] == null;
        }

        if (foundNull)
        {
            Debug.LogError($"Found null gated door config ref in {prodTerminalConfig.name} for machine {WELVEREL_Utils.FullPath(transform)}", prodTerminalConfig);
        }

        instance.SetConfig(prodTerminalConfig);

        for (int i = 0; i < interactions.Count; i++)
        {
            var interaction = interactions[i];
            if (interaction != null) {
                interaction.Reassign(newRef.AsGeneric());
            }
        }

    }

    private void SetupRepairableElevator(in MachineInstanceRef<RepairableElevatorInstance> newRef)
    {
        ref RepairableElevatorInstance instance = ref newRef.Get();

        // `validConfigs` aliases `configs` unless a null entry is found. In that case the non-null
        // entries are copied in order, so [A, null, B] becomes [A, B].
        List<GatedDoorConfiguration> validConfigs = configs;

        bool foundNull = false;
        for (int i = 0; i < configs.Count; i++)
        {
            foundNull |= configs[i] == null;
        }

        if (foundNull) { 

            Debug.LogError($"Found null gated door config ref in {WELVEREL_Utils.FullPath(transform)}", this);

            validConfigs = new List<GatedDoorConfiguration>();
            for (int i = 0; i < configs.Count; i++)
            {
                if (configs[i] != null) {
                    validConfigs.Add(configs[i]);
                }
            }
        }

        // The instance receives a separate array, so later edits to the list do not reach it.
        instance.SetConfigList(validConfigs.ToArray());

        for (int i = 0; i < interactions.Count; i++)
        {
            var interaction = interactions[i];
            if (interaction != null)
            {
                interaction.Reassign(newRef.AsGeneric());
            }
        }

    }

    private void SetupResourceGate(in MachineInstanceRef<ResourceGateInstance> newRef)
    {
        ref ResourceGateInstance instance = ref newRef.Get();

        // Only the first config is used. An empty list leaves the gate's current config as it was,
        // and any extra entries are ignored.
        if (configs.Count > 0)
        {
            instance.SetConfig(configs[0]);
        }

        for (int i = 0; i < interactions.Count; i++)
        {
            var interaction = interactions[i];
            if (interaction != null)
            {
                interaction.Reassign(newRef.AsGeneric());
            }
        }

    }
}
