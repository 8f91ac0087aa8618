using UnityEngine;

/// <summary>
/// A built water wheel: its axle connector, and shown as on while a chain draws on its torque.
/// </summary>
[System.Serializable]
public struct WaterWheelInstance : IMachineInstance<WaterWheelInstance, WaterWheelDefinition>
{
	public GridInfo gridInfo;
	public PowerInfo powerInfo;
	public CommonMachineInfo commonInfo;
	public WaterWheelDefinition _myDef;
	public AxleConnector axleConnector;

	public WaterWheelDefinition myDef
	{
		get { return _myDef; }
		set { _myDef = value; }
	}
	public FunctionContainerForMachineInstance<WaterWheelInstance> funcStruct => _myDef.funcContainer;
	/// <summary>
	/// These take the instance by ref, so the caller edits the stored struct rather than a copy of
	/// it.
	/// </summary>
	public ref CommonMachineInfo GetCommonInfoRef(ref WaterWheelInstance inst) => ref inst.commonInfo;
	public ref GridInfo GetGridInfoRef(ref WaterWheelInstance inst) => ref inst.gridInfo;
	public ref PowerInfo GetPowerInfoRef(ref WaterWheelInstance inst) => ref inst.powerInfo;
	public GridInfo GetMyGridInfo() => gridInfo;
	public void SetMyGridInfo(GridInfo newGridInfo) => gridInfo = newGridInfo;
	public int numInventories => commonInfo.inventories.Length;
	public float curEfficiency => funcStruct.getCurEfficiency(ref this);
	public void SetGameObjReference(GameObject obj) => commonInfo.refGameObj = obj;

	public void CopyFrom(in WaterWheelInstance src)
	{
		CommonMachineInfo.CopyBasicInfoFrom<WaterWheelDefinition>(ref _myDef, ref commonInfo, ref gridInfo, ref powerInfo, in src._myDef, in src.commonInfo, in src.gridInfo, in src.powerInfo);
		// Copied by plain assignment, apart from the basic info that CopyBasicInfoFrom handles.
		axleConnector = src.axleConnector;
	}

	public void SimUpdate(float dt)
	{
		// With no connector attached, showAsOn keeps its last value.
		if (axleConnector == null)
		{
			return;
		}
		axleConnector.SimUpdate();
		// Recomputed on every SimUpdate, so the wheel shows as on only while its connection group
		// has at least one power converter.
		commonInfo.showAsOn = axleConnector.connectionGroup.numberOfPowerConverters > 0;
	}

	/// <summary>
	/// The interface's CopyFrom forwards here, so both copy paths also copy the connector.
	/// </summary>
	void IMachineInstance<WaterWheelInstance>.CopyFrom(in WaterWheelInstance src) => this.CopyFrom(in src);
}
