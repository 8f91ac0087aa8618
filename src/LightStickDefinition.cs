using System.Runtime.CompilerServices;

using UnityEngine;
using UnityEngine.Rendering;

#if TIMING_DEBUG
using StopwatchExtended;
#endif
[System.Serializable]
public class LightStickDefinition : MachineDefinition<LightStickInstance, LightStickDefinition>
{
    [Tooltip("Used to expand the footprint we use to test for culling this object")]
    public int lightRadius = 3;

    public override MachineTypeEnum GetInstanceType()
    {
        return MachineTypeEnum.LightSticks;
    }
    public override void InitInstance(ref LightStickInstance newInstance)
    {
        base.InitInstance(ref newInstance);
    }

    public override void OnBuild(MachineInstanceRef<LightStickInstance> instRef, in SaveState.BuildableSaveData saveData)
    {
        base.OnBuild(instRef, in saveData);

        ref var gridInfo = ref instRef.GetGridInfo();
        Vector3Int min = gridInfo.minPos;
        Vector3Int max = gridInfo.MaxInt;

        min.x -= lightRadius;
        min.z -= lightRadius;
        max.x += lightRadius;
        max.z += lightRadius;
        gridInfo.GenerateChunksListForRange(in min, in max, instRef.GetMachineList().InstancesBoundsProperty, instRef.index);
    }
}
