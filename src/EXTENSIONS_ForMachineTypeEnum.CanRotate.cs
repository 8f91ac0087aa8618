/*
 * Answers, for each machine type, whether a placed machine of that type may be rotated. The switch
 * sorts the known types into a false group and a true group, and any value in neither group logs
 * an error and is treated as not rotatable.
 */
using UnityEngine;

public static partial class EXTENSIONS_ForMachineTypeEnum
{
	public static bool CanRotate(this MachineTypeEnum me)
	{
        switch (me)
        {
			case MachineTypeEnum.NONE:
			case MachineTypeEnum.Floor:
			case MachineTypeEnum.ResearchCore:
			case MachineTypeEnum.ProductionTerminal:
			case MachineTypeEnum.TransitCable:
			case MachineTypeEnum.TransitPole:
			case MachineTypeEnum.WaterWheel:
			case MachineTypeEnum.HighVoltageCable:
			case MachineTypeEnum.Explosive:
			case MachineTypeEnum.ResourceGate:
			case MachineTypeEnum.RepairableElevator:
			case MachineTypeEnum.MemoryTree:
				return false;

			case MachineTypeEnum.Assembler:
			case MachineTypeEnum.Beacon:
			case MachineTypeEnum.Chest:
			case MachineTypeEnum.Conveyor:
			case MachineTypeEnum.Drill:
			case MachineTypeEnum.Inserter:
			case MachineTypeEnum.LightSticks:
			case MachineTypeEnum.LightningRod:
			case MachineTypeEnum.Planter:
			case MachineTypeEnum.PowerGenerator:
			case MachineTypeEnum.SolarPanel:
			case MachineTypeEnum.SonarScanner:
			case MachineTypeEnum.Smelter:
			case MachineTypeEnum.Stairs:
			case MachineTypeEnum.TeleporterPad:
			case MachineTypeEnum.Thresher:
			case MachineTypeEnum.TransitDepot:
			case MachineTypeEnum.Accumulator:
			case MachineTypeEnum.VoltageStepper:
			case MachineTypeEnum.Structure:
			case MachineTypeEnum.BlastSmelter:
			case MachineTypeEnum.Nexus:
				return true;
        }

		// Reached only by a value listed in neither group, so a new machine type has to be added
		// to one of them. Logging instead of throwing lets callers carry on with false.
		Debug.LogError($"CanRotate not defined for {me}");
		return false;
    }
}
