using System.Runtime.CompilerServices;

using UnityEngine;
using UnityEngine.Rendering;

#if TIMING_DEBUG
using StopwatchExtended;
#endif
[System.Serializable]
public class LightningRodDefinition : MachineDefinition<LightningRodInstance, LightningRodDefinition>
{
    public override MachineTypeEnum GetInstanceType()
    {
        return MachineTypeEnum.LightningRod;
    }
    public override void InitInstance(ref LightningRodInstance newInstance)
    {
        base.InitInstance(ref newInstance);
    }
}
