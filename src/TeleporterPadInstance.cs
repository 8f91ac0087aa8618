/*
 * Holds the per-instance state of a teleporter pad: grid placement, power data, common machine
 * data and its definition. The ref accessors give generic code in-place access to these nested
 * structs. Type-specific behaviour, such as efficiency, is reached through the definition's
 * function container. Per-tick simulation does nothing, and copying delegates to
 * CommonMachineInfo.CopyBasicInfoFrom.
 */
using System;
using UnityEngine;

[Serializable]
public struct TeleporterPadInstance :
	IMachineInstance<TeleporterPadInstance, TeleporterPadDefinition>
{
	public GridInfo gridInfo;
	public PowerInfo powerInfo;
	public CommonMachineInfo commonInfo;
	public TeleporterPadDefinition _myDef;
	public TeleporterPadDefinition myDef
	{
		get => _myDef;
		set => _myDef = value;
	}
	public FunctionContainerForMachineInstance<TeleporterPadInstance> funcStruct => _myDef.funcContainer;

	/// <summary>
	/// Each accessor returns a reference into the instance passed in, not into this one.
	/// </summary>
	public ref CommonMachineInfo GetCommonInfoRef(ref TeleporterPadInstance inst)
	{
		return ref inst.commonInfo;
	}

	public ref GridInfo GetGridInfoRef(ref TeleporterPadInstance inst)
	{
		return ref inst.gridInfo;
	}

	public ref PowerInfo GetPowerInfoRef(ref TeleporterPadInstance inst)
	{
		return ref inst.powerInfo;
	}

	public GridInfo GetMyGridInfo()
	{
		return gridInfo;
	}

	public void SetMyGridInfo(GridInfo newGridInfo)
	{
		gridInfo = newGridInfo;
	}

	public int numInventories => commonInfo.inventories.Length;
	/// <summary>
	/// Reads go through _myDef, so the definition must be assigned first.
	/// </summary>
	public float curEfficiency => funcStruct.getCurEfficiency.Invoke(ref this);

	public void SetGameObjReference(UnityEngine.GameObject obj)
	{
		commonInfo.refGameObj = obj;
	}

	public void CopyFrom(in TeleporterPadInstance src)
	{
		CommonMachineInfo.CopyBasicInfoFrom(ref _myDef, ref commonInfo, ref gridInfo, ref powerInfo, in src._myDef, in src.commonInfo, in src.gridInfo, in src.powerInfo);
	}

	public void SimUpdate(float dt)
	{
	}

	void IMachineInstance<TeleporterPadInstance>.CopyFrom(in TeleporterPadInstance src)
	{
		CopyFrom(in src);
	}
}
