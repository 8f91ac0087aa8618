/*
 * Minimal machine instance carrying grid, power and common info. SimUpdate is empty, so a beacon
 * has no per-tick behaviour. CopyFrom copies only the shared basic info and definition, since no
 * other state exists.
 */
using UnityEngine;
using System;

[Serializable]
public struct BeaconInstance : IMachineInstance<BeaconInstance, BeaconDefinition>
{
  public GridInfo gridInfo;
  public PowerInfo powerInfo;
  public CommonMachineInfo commonInfo;

  public BeaconDefinition _myDef;
  public BeaconDefinition myDef { get => _myDef; set => _myDef = value; }
  public FunctionContainerForMachineInstance<BeaconInstance> funcStruct => _myDef.funcContainer;
  public ref CommonMachineInfo GetCommonInfoRef(ref BeaconInstance inst) => ref inst.commonInfo;
  public ref GridInfo GetGridInfoRef(ref BeaconInstance inst) => ref inst.gridInfo;
  public ref PowerInfo GetPowerInfoRef(ref BeaconInstance inst) => ref inst.powerInfo;

  public GridInfo GetMyGridInfo() => gridInfo;
  public void SetMyGridInfo(GridInfo newGridInfo) => gridInfo = newGridInfo;
  public int numInventories => commonInfo.inventories.Length;
  public float curEfficiency => funcStruct.getCurEfficiency(ref this);

  public void SetGameObjReference(GameObject obj)
  {
    commonInfo.refGameObj = obj;
  }

  /// <summary>
  /// Beacons do nothing per tick; their effect comes from WaypointManager registration.
  /// </summary>
  public void SimUpdate(float dt)
  {
  }
  /// <summary>
  /// Copies only the definition and the shared grid, power and common info.
  /// </summary>
  public void CopyFrom(in BeaconInstance src)
  {
    CommonMachineInfo.CopyBasicInfoFrom(ref _myDef, ref commonInfo, ref gridInfo, ref powerInfo, in src._myDef, in src.commonInfo, in src.gridInfo, in src.powerInfo);
  }
  void IMachineInstance<BeaconInstance>.CopyFrom(in BeaconInstance src)
  {
    CopyFrom(in src);
  }
}
