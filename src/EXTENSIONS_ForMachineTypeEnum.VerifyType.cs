/*
 * Checks that a generic instance type T is the instance struct that belongs to a given machine
 * kind. Each kind has one case that compares typeof(T) against a single instance type, so the
 * answer is an exact type match with no inheritance or interface test. The pairs match those in
 * GenerateReference, so the two switches have to change together.
 */
using UnityEngine;

public static partial class EXTENSIONS_ForMachineTypeEnum
{
    
	/// <summary>
	/// T must implement IUntypedMachineInstance, but passing that interface or any type other than
	/// the paired one still yields false. Example: Conveyor with T = ConveyorInstance gives true,
	/// Conveyor with T = ChestInstance gives false, and so does BlastSmelter with T =
	/// SmelterInstance.
	/// </summary>
	public static bool VerifyType<T>(this MachineTypeEnum me) where T:IUntypedMachineInstance 
	{
		// The cases are in a different order from GenerateReference but cover the same kinds, and
		// neither switch has a case for NONE or Floor.
		switch (me)
		{
			case MachineTypeEnum.Accumulator:
				return typeof(T).Equals(typeof(AccumulatorInstance));
			case MachineTypeEnum.Assembler:
				return typeof(T).Equals(typeof(AssemblerInstance));
			case MachineTypeEnum.Beacon:
				return typeof(T).Equals(typeof(BeaconInstance));
			case MachineTypeEnum.Chest:
				return typeof(T).Equals(typeof(ChestInstance));
			case MachineTypeEnum.Conveyor:
				return typeof(T).Equals(typeof(ConveyorInstance));
			case MachineTypeEnum.Drill:
				return typeof(T).Equals(typeof(DrillInstance));
			case MachineTypeEnum.Inserter:
				return typeof(T).Equals(typeof(InserterInstance));
			case MachineTypeEnum.HighVoltageCable:
				return typeof(T).Equals(typeof(HighVoltageCableInstance));
			case MachineTypeEnum.LightSticks:
				return typeof(T).Equals(typeof(LightStickInstance));
			case MachineTypeEnum.LightningRod:
				return typeof(T).Equals(typeof(LightningRodInstance));
			case MachineTypeEnum.Planter:
				return typeof(T).Equals(typeof(PlanterInstance));
			case MachineTypeEnum.PowerGenerator:
				return typeof(T).Equals(typeof(PowerGeneratorInstance));
			case MachineTypeEnum.RepairableElevator:
				return typeof(T).Equals(typeof(RepairableElevatorInstance));
			case MachineTypeEnum.ResearchCore:
				return typeof(T).Equals(typeof(ResearchCoreInstance));
			case MachineTypeEnum.ResourceGate:
				return typeof(T).Equals(typeof(ResourceGateInstance));
			case MachineTypeEnum.ProductionTerminal:
				return typeof(T).Equals(typeof(ProductionTerminalInstance));
			case MachineTypeEnum.Smelter:
				return typeof(T).Equals(typeof(SmelterInstance));
			case MachineTypeEnum.BlastSmelter:
				return typeof(T).Equals(typeof(BlastSmelterInstance));
			case MachineTypeEnum.SolarPanel:
				return typeof(T).Equals(typeof(SolarPanelInstance));
			case MachineTypeEnum.SonarScanner:
				return typeof(T).Equals(typeof(SonarScannerInstance));
			case MachineTypeEnum.Stairs:
				return typeof(T).Equals(typeof(StairsInstance));
			case MachineTypeEnum.TeleporterPad:
				return typeof(T).Equals(typeof(TeleporterPadInstance));
			case MachineTypeEnum.Thresher:
				return typeof(T).Equals(typeof(ThresherInstance));
			case MachineTypeEnum.TransitCable:
				return typeof(T).Equals(typeof(TransitCableInstance));
			case MachineTypeEnum.TransitDepot:
				return typeof(T).Equals(typeof(TransitDepotInstance));
			case MachineTypeEnum.TransitPole:
				return typeof(T).Equals(typeof(TransitPoleInstance));
			case MachineTypeEnum.WaterWheel:
				return typeof(T).Equals(typeof(WaterWheelInstance));
			case MachineTypeEnum.VoltageStepper:
				return typeof(T).Equals(typeof(VoltageStepperInstance));
			case MachineTypeEnum.Explosive:
				return typeof(T).Equals(typeof(ExplosiveInstance));
			case MachineTypeEnum.MemoryTree:
				return typeof(T).Equals(typeof(MemoryTreeInstance));
			case MachineTypeEnum.Structure:
				return typeof(T).Equals(typeof(StructureInstance));
			case MachineTypeEnum.Nexus:
				return typeof(T).Equals(typeof(NexusInstance));
		}

		
		// Reached for NONE, Floor or an unlisted value. Answering false makes the check fail, not
		// pass, for an unknown kind.
		Debug.LogError($"Unhandled machine type: {me}");
		return false;
	}
    
}
