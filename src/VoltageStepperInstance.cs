/*
 * Holds the grid, power and common machine state for a voltage stepper, which has no per-tick
 * simulation because SimUpdate is empty. Its state comes entirely from power info: it is on above
 * half power satisfaction, and it steps voltage only when it is also assigned to both a
 * high-voltage network and a regular power network.
 */
using System;
using UnityEngine;

[Serializable]
public struct VoltageStepperInstance : IMachineInstance<VoltageStepperInstance, VoltageStepperDefinition>
	{
        public GridInfo gridInfo;
        public PowerInfo powerInfo;
		public CommonMachineInfo commonInfo;
		public VoltageStepperDefinition _myDef;

		public VoltageStepperDefinition myDef
		{
			get { return _myDef; }
			set { _myDef = value; }
		}
		public FunctionContainerForMachineInstance<VoltageStepperInstance> funcStruct => _myDef.funcContainer;
		
		public ref CommonMachineInfo GetCommonInfoRef(ref VoltageStepperInstance inst) => ref inst.commonInfo;
				
		public ref GridInfo GetGridInfoRef(ref VoltageStepperInstance inst) => ref inst.gridInfo;
		
		public ref PowerInfo GetPowerInfoRef(ref VoltageStepperInstance inst) => ref inst.powerInfo;
		
		
		public GridInfo GetMyGridInfo()
		{
			return gridInfo;
		}

		public void SetMyGridInfo(GridInfo newGridInfo)
		{
			gridInfo = newGridInfo;
		}
		public int numInventories => commonInfo.inventories.Length;
		public float curEfficiency => funcStruct.getCurEfficiency(ref this);
		public void SetGameObjReference(GameObject obj)
		{
			commonInfo.refGameObj = obj;
		}

		/// <summary>
		/// Strictly above 0.5, so exactly half satisfaction counts as off.
		/// </summary>
		public bool isOn => powerInfo.powerSatisfaction > 0.5f;
		/// <summary>
		/// A network id of -1 means unassigned, so both networks must be set as well as the machine
		/// being on.
		/// </summary>
		public bool isSteppingVoltage => powerInfo.hvNetwork != -1 && powerInfo.powerNetwork != -1 && isOn;

		public void CopyFrom(in VoltageStepperInstance src)
		{
			CommonMachineInfo.CopyBasicInfoFrom(ref _myDef, ref commonInfo, ref gridInfo, ref powerInfo, in src._myDef, in src.commonInfo, in src.gridInfo, in src.powerInfo);
		}
		
		public void SimUpdate(float dt)
		{
		}

	}
