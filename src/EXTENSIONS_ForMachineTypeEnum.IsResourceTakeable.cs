/*
 * Tells whether resources can be taken out of machines of a given type. Eleven types answer true,
 * among them Chest, Conveyor, Inserter and the processing machines, and the rest of the listed
 * types, including NONE, answer false.
 */
using UnityEngine;

public static partial class EXTENSIONS_ForMachineTypeEnum
{
	public static bool IsResourceTakeable(this MachineTypeEnum me)
	{
        switch (me)
        {
			case MachineTypeEnum.NONE:
			case MachineTypeEnum.Beacon:
			case MachineTypeEnum.Floor:
			case MachineTypeEnum.LightSticks:
			case MachineTypeEnum.LightningRod:
			case MachineTypeEnum.PowerGenerator:
			case MachineTypeEnum.ResearchCore:
			case MachineTypeEnum.ProductionTerminal:
			case MachineTypeEnum.SolarPanel:
			case MachineTypeEnum.SonarScanner:
			case MachineTypeEnum.Stairs:
			case MachineTypeEnum.TeleporterPad:
			case MachineTypeEnum.TransitCable:
			case MachineTypeEnum.TransitPole:
			case MachineTypeEnum.WaterWheel:
			case MachineTypeEnum.Accumulator:
			case MachineTypeEnum.HighVoltageCable:
			case MachineTypeEnum.VoltageStepper:
			case MachineTypeEnum.Explosive:
			case MachineTypeEnum.ResourceGate:
			case MachineTypeEnum.RepairableElevator:
			case MachineTypeEnum.Structure:
			case MachineTypeEnum.Nexus:
				return false;

			case MachineTypeEnum.Assembler:
			case MachineTypeEnum.Chest:
			case MachineTypeEnum.Conveyor:
			case MachineTypeEnum.Drill:
			case MachineTypeEnum.Inserter:
			case MachineTypeEnum.Planter:
			case MachineTypeEnum.Smelter:
			case MachineTypeEnum.BlastSmelter:
			case MachineTypeEnum.Thresher:
			case MachineTypeEnum.TransitDepot:
			case MachineTypeEnum.MemoryTree:
				return true;
        }

		Debug.LogError($"IsResourceTakeable not defined for {me}");
		// Unlike the other predicates in this class, an unlisted type answers true after the error
		// is logged, so a caller would treat an unknown type as takeable.
		return true;
	}

}
