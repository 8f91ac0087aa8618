/*
 * Tells whether machines of a given type hold resources. Fourteen listed types answer true and the
 * other listed types answer false. NONE is in neither group, so it takes the error path along with
 * any other unlisted value.
 */
using UnityEngine;
using System.Runtime.CompilerServices;

public static partial class EXTENSIONS_ForMachineTypeEnum
{

	/// <summary>
	/// Container and takeable differ: PowerGenerator, ProductionTerminal, RepairableElevator and
	/// ResourceGate hold resources but are not takeable, while Inserter is takeable but not a
	/// container.
	/// </summary>
	public static bool IsResourceContainer(this MachineTypeEnum me)
	{
		switch (me)
		{
			case MachineTypeEnum.Assembler:
			case MachineTypeEnum.BlastSmelter:
			case MachineTypeEnum.Chest:
			case MachineTypeEnum.Conveyor:
			case MachineTypeEnum.Drill:
			case MachineTypeEnum.MemoryTree:
			case MachineTypeEnum.Planter:
			case MachineTypeEnum.PowerGenerator:
			case MachineTypeEnum.ProductionTerminal:
			case MachineTypeEnum.Smelter:
			case MachineTypeEnum.Thresher:
			case MachineTypeEnum.TransitDepot:
			case MachineTypeEnum.RepairableElevator:
			case MachineTypeEnum.ResourceGate:
				return true;
			case MachineTypeEnum.Beacon:
			case MachineTypeEnum.Floor:
			case MachineTypeEnum.Inserter:
			case MachineTypeEnum.LightningRod:
			case MachineTypeEnum.LightSticks:
			case MachineTypeEnum.ResearchCore:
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
			case MachineTypeEnum.Structure:
			case MachineTypeEnum.Nexus:
				return false;
		}
		
		// After logging it answers false, the same default as CanRotate.
		Debug.LogError($"IsResourceContainer not defined for {me}");
		return false;
	}
}
