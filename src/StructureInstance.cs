/*
 * Holds the per-instance state of a structure: grid placement, power data, common machine data and
 * the definition it belongs to. Behaviour that varies by type is reached through the definition's
 * function container, exposed as funcStruct. The ref accessors hand generic code a reference into
 * the nested structs so they can be changed in place. Per-tick simulation does nothing, and
 * copying goes through CommonMachineInfo.CopyBasicInfoFrom.
 */
using System;

[Serializable]
public struct StructureInstance :
	IMachineInstance<StructureInstance, StructureDefinition>
{
	public GridInfo gridInfo;
	public PowerInfo powerInfo;
	public CommonMachineInfo commonInfo;
	public StructureDefinition _myDef;
	public StructureDefinition myDef
	{
		get => _myDef;
		set => _myDef = value;
	}

	public FunctionContainerForMachineInstance<StructureInstance> funcStruct => _myDef.funcContainer;

	/// <summary>
	/// The three ref accessors return a reference into the instance passed in, not into this one,
	/// so callers must pass the instance they mean to change.
	/// </summary>
	public ref CommonMachineInfo GetCommonInfoRef(ref StructureInstance inst)
	{
		return ref inst.commonInfo;
	}

	public ref GridInfo GetGridInfoRef(ref StructureInstance inst)
	{
		return ref inst.gridInfo;
	}

	public ref PowerInfo GetPowerInfoRef(ref StructureInstance inst)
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
	/// Calls the definition's efficiency delegate with a reference to this struct, so _myDef must
	/// be set before it is read.
	/// </summary>
	public float curEfficiency => funcStruct.getCurEfficiency.Invoke(ref this);

	public void SetGameObjReference(UnityEngine.GameObject obj)
	{
		commonInfo.refGameObj = obj;
	}

	public void SimUpdate(float dt)
	{
		//Nothing to sim atm
	}

	public void CopyFrom(in StructureInstance src)
	{
		CommonMachineInfo.CopyBasicInfoFrom(ref _myDef, ref commonInfo, ref gridInfo, ref powerInfo, src._myDef, src.commonInfo,
			src.gridInfo, src.powerInfo);
	}

	void IMachineInstance<StructureInstance>.CopyFrom(in StructureInstance src)
	{
		CopyFrom(in src);
	}
}
