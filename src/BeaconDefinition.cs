/*
 * Definition for beacons. It registers each built beacon with the WaypointManager and removes it
 * again on deconstruction. When streamed in, it turns on all baked particles.
 */
using UnityEngine;

public class BeaconDefinition : MachineDefinition<BeaconInstance, BeaconDefinition>
{
  public override MachineTypeEnum GetInstanceType() => MachineTypeEnum.Beacon;

  public override void InitInstance(ref BeaconInstance newInstance)
  {
    base.InitInstance(ref newInstance);
  }

  public override void OnBuild(MachineInstanceRef<BeaconInstance> instRef, in SaveState.BuildableSaveData saveData)
  {
    base.OnBuild(instRef, in saveData);
    WaypointManager.instance.OnAddBeacon(instRef);
  }

  public override void OnDeconstruct(ref BeaconInstance erasedInstance)
  {
    base.OnDeconstruct(ref erasedInstance);
    // A ref is made from the erased instance so the WaypointManager can find the beacon it
    // registered in OnBuild.
    WaypointManager.instance.OnRemoveBeacon(erasedInstance.CreateRef());
  }

  public override void OnStreamIn(ref StreamedMachineData<BeaconInstance, BeaconDefinition> streamedData, ref BeaconInstance inst)
  {
    // Turns on every particle system in the baked particle data.
    streamedData.commonData.ToggleAllParticles(true, streamedData.type.bakedData.particleData.Length);
  }
}
