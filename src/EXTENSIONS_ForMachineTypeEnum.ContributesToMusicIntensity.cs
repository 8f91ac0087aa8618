/*
 * Tells whether machines of a given type count toward music intensity. Ten types answer true,
 * among them Assembler, Drill, Smelter and Nexus, and all other listed types, including NONE,
 * answer false. A value listed in neither group logs an error and gets the same false answer.
 */
using UnityEngine;

public static partial class EXTENSIONS_ForMachineTypeEnum
{

    /// <summary>
    /// The true group is close to the resource-takeable set but not the same: WaterWheel and Nexus
    /// count here but are not takeable, while Chest, Conveyor and Inserter are takeable but do not
    /// count.
    /// </summary>
    public static bool ContributesToMusicIntensity(this MachineTypeEnum me)
    {
        switch (me)
        {
            case MachineTypeEnum.Assembler:
            case MachineTypeEnum.Drill:
            case MachineTypeEnum.Planter:
            case MachineTypeEnum.Smelter:
            case MachineTypeEnum.BlastSmelter:
            case MachineTypeEnum.Thresher:
            case MachineTypeEnum.TransitDepot:
            case MachineTypeEnum.WaterWheel:
            case MachineTypeEnum.MemoryTree:
            case MachineTypeEnum.Nexus:
            return true;
            case MachineTypeEnum.NONE:
            case MachineTypeEnum.Beacon:
            case MachineTypeEnum.Chest:
            case MachineTypeEnum.Conveyor:
            case MachineTypeEnum.Floor:
            case MachineTypeEnum.Inserter:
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
            case MachineTypeEnum.Accumulator:
            case MachineTypeEnum.HighVoltageCable:
            case MachineTypeEnum.VoltageStepper:
            case MachineTypeEnum.Explosive:
            case MachineTypeEnum.ResourceGate:
            case MachineTypeEnum.RepairableElevator:
            case MachineTypeEnum.Structure:
                return false;
        }
        
        Debug.LogError($"ContributesToMusicIntensity not defined for {me}");
        return false;
    }
}
