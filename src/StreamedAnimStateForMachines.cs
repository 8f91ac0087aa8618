/*
 * Per-machine animation state. Init copies the prefab's light proxies and, when the prefab has an
 * anim component, lets it size floatData and boolData. StreamedMachineData.RunAnims consumes
 * pendingAnimTime and wasOn.
 */
#nullable disable

#nullable disable
[System.Serializable]
public struct StreamedAnimStateForMachines
{
  public float[] floatData;
  public bool[] boolData;
  public MachineLightProxy[] lightProxies;
  public float pendingAnimTime;
  public bool wasOn;

  public void Init(in MachineBasedLogisticsObject logObjPrefab)
  {
    this.pendingAnimTime = 0.0f;
    this.wasOn = false;
    WELVEREL_Utils.CopySimpleStructArray<MachineLightProxy>(ref this.lightProxies, in logObjPrefab.lightProxies);
    if ((object) logObjPrefab.anims == null)
      return;
    logObjPrefab.anims.InitData(ref this.floatData, ref this.boolData);
  }
}
