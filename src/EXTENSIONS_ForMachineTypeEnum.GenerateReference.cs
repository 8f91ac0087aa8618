/*
 * Turns an untyped machine reference into a reference typed by the machine's instance struct,
 * picking the type from the reference's _typeIndex. Each known kind maps to exactly one
 * MachineInstanceRef<XInstance>, built from the same generic reference, and the result comes back
 * through the IMachineInstanceRef interface. The kind-to-type pairs are the same ones VerifyType
 * checks, so a new machine kind needs a case in both switches.
 */
using UnityEngine;

public static partial class EXTENSIONS_ForMachineTypeEnum
{
	/// <summary>
	/// Wraps a generic reference in the typed reference matching its kind. NONE and Floor
	/// have no case, so they log an error and return null.
	/// </summary>
	public static IMachineInstanceRef GenerateReference(this in GenericMachineInstanceRef genericRef)
	{
		// The argument is an in parameter, so the struct is read through a readonly reference.
		// Only _typeIndex decides the branch, and nothing else in the reference is checked here.
		switch (genericRef._typeIndex)
		{
			// Example: a reference whose _typeIndex is Conveyor returns
			// MachineInstanceRef<ConveyorInstance>, and BlastSmelter gets BlastSmelterInstance
			// rather than the plain SmelterInstance.
			case MachineTypeEnum.Assembler:
				return new MachineInstanceRef<AssemblerInstance>(genericRef);
			case MachineTypeEnum.Beacon:
				return new MachineInstanceRef<BeaconInstance>(genericRef);
			case MachineTypeEnum.Chest:
				return new MachineInstanceRef<ChestInstance>(genericRef);
			case MachineTypeEnum.Conveyor:
				return new MachineInstanceRef<ConveyorInstance>(genericRef);
			case MachineTypeEnum.Drill:
				return new MachineInstanceRef<DrillInstance>(genericRef);
			case MachineTypeEnum.Inserter:
				return new MachineInstanceRef<InserterInstance>(genericRef);
			// The kind name is plural but the instance type is LightStickInstance, the same
			// pairing VerifyType uses.
			case MachineTypeEnum.LightSticks:
				return new MachineInstanceRef<LightStickInstance>(genericRef);
			case MachineTypeEnum.LightningRod:
				return new MachineInstanceRef<LightningRodInstance>(genericRef);
			case MachineTypeEnum.MemoryTree:
				return new MachineInstanceRef<MemoryTreeInstance>(genericRef);
			case MachineTypeEnum.Planter:
				return new MachineInstanceRef<PlanterInstance>(genericRef);
			case MachineTypeEnum.PowerGenerator:
				return new MachineInstanceRef<PowerGeneratorInstance>(genericRef);
			case MachineTypeEnum.RepairableElevator:
				return new MachineInstanceRef<RepairableElevatorInstance>(genericRef);
			case MachineTypeEnum.ResearchCore:
				return new MachineInstanceRef<ResearchCoreInstance>(genericRef);
			case MachineTypeEnum.ResourceGate:
				return new MachineInstanceRef<ResourceGateInstance>(genericRef);
			case MachineTypeEnum.ProductionTerminal:
				return new MachineInstanceRef<ProductionTerminalInstance>(genericRef);
			case MachineTypeEnum.Smelter:
				return new MachineInstanceRef<SmelterInstance>(genericRef);
			case MachineTypeEnum.BlastSmelter:
				return new MachineInstanceRef<BlastSmelterInstance>(genericRef);
			case MachineTypeEnum.SolarPanel:
				return new MachineInstanceRef<SolarPanelInstance>(genericRef);
			case MachineTypeEnum.SonarScanner:
				return new MachineInstanceRef<SonarScannerInstance>(genericRef);
			case MachineTypeEnum.Stairs:
				return new MachineInstanceRef<StairsInstance>(genericRef);
			case MachineTypeEnum.TeleporterPad:
				return new MachineInstanceRef<TeleporterPadInstance>(genericRef);
			case MachineTypeEnum.Thresher:
				return new MachineInstanceRef<ThresherInstance>(genericRef);
			case MachineTypeEnum.TransitCable:
				return new MachineInstanceRef<TransitCableInstance>(genericRef);
			case MachineTypeEnum.TransitDepot:
				return new MachineInstanceRef<TransitDepotInstance>(genericRef);
			case MachineTypeEnum.TransitPole:
				return new MachineInstanceRef<TransitPoleInstance>(genericRef);
			case MachineTypeEnum.WaterWheel:
				return new MachineInstanceRef<WaterWheelInstance>(genericRef);
			case MachineTypeEnum.HighVoltageCable:
				return new MachineInstanceRef<HighVoltageCableInstance>(genericRef);
			case MachineTypeEnum.Accumulator:
				return new MachineInstanceRef<AccumulatorInstance>(genericRef);
			case MachineTypeEnum.VoltageStepper:
				return new MachineInstanceRef<VoltageStepperInstance>(genericRef);
			case MachineTypeEnum.Explosive:
				return new MachineInstanceRef<ExplosiveInstance>(genericRef);
			case MachineTypeEnum.Structure:
				return new MachineInstanceRef<StructureInstance>(genericRef);
			case MachineTypeEnum.Nexus:
				return new MachineInstanceRef<NexusInstance>(genericRef);
		}


		// Logs the whole reference, not only its kind.
		Debug.LogError($"Unhandled machine type: {genericRef}");
		// Callers get null for NONE, Floor or any unlisted kind, so a caller that dereferences the
		// result has to check it first.
		return null;
	}
}
