/*
 * Defines research cores as a machine type: which list holds them and what a new instance starts
 * with. It adds a core type per colour and a cluster divisor for free upgrades.
 */
using NaughtyAttributes;
using UnityEngine;

public class ResearchCoreDefinition : MachineDefinition<ResearchCoreInstance, ResearchCoreDefinition>
{
    [Tooltip("Used for the free cluster upgrades. Cluster amount = Free Cores divided by this value.\nIf lower than one, each core can potentially provide more than one cluster.\nFor example setting this value to 0.1 means each single core gives 10 clusters.\nThe code simply divides the number of free cores by this number.")]
    public float clusterSize = 1f;
    
    public CoreType coreType = CoreType.Red;

    public override MachineTypeEnum GetInstanceType()
    {
        return MachineTypeEnum.ResearchCore;
    }

    public override MachineInstanceList<ResearchCoreInstance, ResearchCoreDefinition> GenerateMachineList()
    {
        ResearchCoreMachineList output = new ResearchCoreMachineList();
        output.Init(this);
        return output;
    }

    /// <summary>
    /// New cores draw power all-or-nothing, copy the definition's core type, take their point count
    /// from the game-mode setting, and start unpowered.
    /// </summary>
    public override void InitInstance(ref ResearchCoreInstance newInstance)
    {
        base.InitInstance(ref newInstance);
        newInstance.powerInfo.isAllOrNothing = true;
        newInstance.coreType = coreType;
        newInstance.maxNumProvided = GameState.instance.gameModeSettings.GetIntValue(EGameModeSettingType.Machines_ResearchCoresPoints);
        newInstance.isFullyPowered = false;
    }
    
    public enum CoreType
    {
        Red,
        Blue,
        Green,
        Magenta,	// Pink
        Lemon,		// Yellow
        Ultraviolet,
    }
}
