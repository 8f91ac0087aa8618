using UnityEngine;

[System.Serializable]
public partial struct HighVoltageCableInstance
 : IMachineInstance<HighVoltageCableInstance, HighVoltageCableDefinition>, IMachineInstance<HighVoltageCableInstance>, IUntypedMachineInstance
{
	public GridInfo gridInfo;
	public PowerInfo powerInfo;
	public CommonMachineInfo commonInfo;
	public HighVoltageCableDefinition _myDef;
	public float distance;

	public HVCPortConnection startConn;
	public HVCPortConnection endConn;

	public bool hasStartSplitter;
	public HvcSplitterData startSplitter;

	public bool hasEndSplitter;
	public HvcSplitterData endSplitter;

	#region INTERFACE
	public HighVoltageCableDefinition myDef
	{
		get
		{
			return _myDef;
		}
		set
		{
			_myDef = value;
		}
	}
	public FunctionContainerForMachineInstance<HighVoltageCableInstance> funcStruct
	{
		get{ return myDef.funcContainer; }
	}
	
	public ref CommonMachineInfo GetCommonInfoRef(ref HighVoltageCableInstance inst)
	{
		return ref inst.commonInfo;
	}
	
	public ref GridInfo GetGridInfoRef(ref HighVoltageCableInstance inst)
	{
		return ref inst.gridInfo;
	}

	public ref PowerInfo GetPowerInfoRef(ref HighVoltageCableInstance inst)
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

	#region SOMEWHAT TYPED
	public int numInventories
	{
		get
		{
			unsafe
			{
				return commonInfo.inventories.Length;
			}
		}
	}

	public float curEfficiency { get { return funcStruct.getCurEfficiency(ref this); } }
	#endregion
	
	#region OBJECT REFS
	public void SetGameObjReference(GameObject obj)
	{
		commonInfo.refGameObj = obj;
	}
	#endregion
	/// <summary>
	/// On when any voltage stepper in its network is on, or any accumulator is over half satisfied;
	/// false with no network.
	/// </summary>
	public bool isOn
	{
		get
		{
			var curNetwork = HighVoltageNetwork.GetNetwork(powerInfo.hvNetwork);
			if (curNetwork != null)
			{
				if (curNetwork.voltageSteppers.Count > 0)
				{
					for(int i=0; i<curNetwork.voltageSteppers.Count; i++)
					{
						if (curNetwork.voltageSteppers[i].Get().isOn)
						{
							return true;
						}
					}
				}

				if (curNetwork.accumulators.Count > 0)
				{
					for (int i = 0; i < curNetwork.accumulators.Count; i++)
					{
						if (curNetwork.accumulators[i].PowerSatisfaction > 0.5f)
						{
							return true;
						}
					}
				}
			}
			return false;
		}
	}
	#endregion


	public void CopyFrom(in HighVoltageCableInstance src)
	{
		CommonMachineInfo.CopyBasicInfoFrom(ref _myDef, ref commonInfo, ref gridInfo, ref powerInfo,
		                              in src._myDef, in src.commonInfo, in src.gridInfo, in src.powerInfo);
		startConn = src.startConn;
		endConn = src.endConn;
		hasStartSplitter = src.hasStartSplitter;
		hasEndSplitter = src.hasEndSplitter;
		startSplitter.CopyFrom(in src.startSplitter, src.hasStartSplitter);
		endSplitter.CopyFrom(in src.endSplitter, src.hasEndSplitter);
		distance = src.distance;
	}

	public void SimUpdate(float dt)
	{
		
	}

	/// <summary>
	/// For each end, a needed junction box is added when connecting to a port fails, and dropped
	/// once a port connection succeeds.
	/// </summary>
	public void RefreshConnections()
	{
		if (startConn.status == HVCPortStatus.InUse)
		{
			if (hasStartSplitter)
			{
				
					hasStartSplitter = !TryConnectToPort(isStart:true);
			}
			//its valid + doesn't have a splitter and doesn't need one
			else if (CheckConnectionStillValid(isStart:true))
			{
					
			}
			//its no longer valid + we don't have a splitter
			else
			{
					hasStartSplitter = !TryConnectToPort(isStart:true);
					if (hasStartSplitter)
					{
						AddSplitterData(isStart:true);
					}
			}
		}
		else
		{
			if (!hasStartSplitter)
			{
					hasStartSplitter = !TryConnectToPort(isStart:true);
					if (hasStartSplitter)
					{
						AddSplitterData(isStart:true);
					}
			}
			else
			{
					hasStartSplitter = !TryConnectToPort(isStart:true);
			}
		}

		if (endConn.status == HVCPortStatus.InUse)
		{
			if (hasEndSplitter)
			{
					hasEndSplitter = !TryConnectToPort(isStart:false);
			}
			//its valid + doesn't have a splitter and doesn't need one
			else if (CheckConnectionStillValid(isStart:false))
			{
				
			}
			//its no longer valid + we don't have a splitter
			else
			{
					hasEndSplitter = !TryConnectToPort(isStart:false);
					if (hasEndSplitter)
					{
						AddSplitterData(isStart:false);
					}
			}
		}
		else
		{
			if (!hasEndSplitter)
			{
					hasEndSplitter = !TryConnectToPort(isStart:false);
					if (hasEndSplitter)
					{
						AddSplitterData(isStart:false);
					}
			}
			else
			{
					hasEndSplitter = !TryConnectToPort(isStart:false);
			}
		}

		PowerState.instance.HandleNewHvcConnection(ref this);
	}

	/// <summary>
	/// True when this end still sits on a machine's port that holds this cable: the owner exists, is
	/// not this cable's own junction box, and its port at portIndex is in use by this cable at the
	/// same attach position.
	/// </summary>
	public bool CheckConnectionStillValid(bool isStart)
	{
		ref var conn = ref (isStart ? ref startConn : ref endConn);
		if (!TryGetOwnerPort(in conn, out var ownerPort))
		{
			return false;
		}

		return ownerPort.status == HVCPortStatus.InUse &&
		       ownerPort.connectedCable.instanceId == commonInfo.instanceId &&
		       ownerPort.cableAttachPos == conn.cableAttachPos;
	}

	/// <summary>
	/// Connects this end to the port it was placed on: the owner's port at portIndex, which must
	/// still be at the same attach position and facing, and be free or already hold this cable.
	/// The end then takes the port's data and both sides are marked in use. Returns false, changing
	/// nothing, when there is no such port (a free end, a missing owner, or this cable's own box).
	/// </summary>
	public bool TryConnectToPort(bool isStart)
	{
		ref var conn = ref (isStart ? ref startConn : ref endConn);
		if (!TryGetOwnerPort(in conn, out var ownerPort))
		{
			return false;
		}

		if (ownerPort.cableAttachPos != conn.cableAttachPos || ownerPort.rotation != conn.rotation)
		{
			return false;
		}

		if (ownerPort.status == HVCPortStatus.Disabled ||
		    (ownerPort.status == HVCPortStatus.InUse && ownerPort.connectedCable.instanceId != commonInfo.instanceId))
		{
			return false;
		}

		conn = ownerPort;
		conn.ConnectCableToPort(this.CreateRef<HighVoltageCableInstance>(), isStart, true);
		return true;
	}

	/// <summary>
	/// Reads the port record that the given end names on its owner; false when the owner is unset,
	/// gone, this cable itself, or has no port at that index.
	/// </summary>
	private bool TryGetOwnerPort(in HVCPortConnection conn, out HVCPortConnection ownerPort)
	{
		ownerPort = default;
		if (!conn.owner.IsValid() || conn.owner.instanceId == commonInfo.instanceId || !conn.owner.Verify())
		{
			return false;
		}

		var ownerPorts = conn.owner.GetGridInfo().hvcPorts;
		if (ownerPorts == null || conn.portIndex < 0 || conn.portIndex >= ownerPorts.Length)
		{
			return false;
		}

		ownerPort = ownerPorts[conn.portIndex];
		return true;
	}
	
	[System.NonSerialized]
	static System.Collections.Generic.List<Vector3Int> _cachedCoordList = new ();
	[System.NonSerialized]
	static System.Collections.Generic.List<int> _cachedConnsList = new ();

	/// <summary>
	/// Only sets data; the two flags are not read here, so callers must refresh connections and
	/// footprints themselves.
	/// </summary>
	public void ConfigureFromBuildInfo(ref HvcBuildInfo buildInfo, bool tryConnectCables = true, bool resetConnectorCubes = true)
	{
		startConn.SetFrom(buildInfo.startConnection);
		endConn.SetFrom(buildInfo.endConnection);
		var genRef = this.CreateGenericRef<HighVoltageCableInstance>();
		startSplitter.Configure(buildInfo.startConnection.minSplitterPos, isStartSplitter: true, genRef);
		endSplitter.Configure(buildInfo.endConnection.minSplitterPos, isStartSplitter: false, genRef);
		this.distance = WELVEREL_Utils.Distance(buildInfo.startConnection.cableAttachPos, buildInfo.endConnection.cableAttachPos);
	}

	public void ClearPortConnections()
	{
		startConn.ClearConnForInst(commonInfo.instanceId);
		endConn.ClearConnForInst(commonInfo.instanceId);
	}

	/// <summary>
	/// Fills extra grid cells: 2x2x2 at the end connection always, plus 2x2x2 for each junction box
	/// present.
	/// </summary>
	public void ResetConnectorCubeFootprints()
	{
		_cachedCoordList.Clear();
		var c = endConn.minPos;
        var posRef = c;
        for (int ii = 0; ii < 2; ++ii)
        {
	        posRef.x = c.x + ii;
	        for (int jj = 0; jj < 2; ++jj)
	        {
		        posRef.y = c.y + jj;
		        for (int kk = 0; kk < 2; ++kk)
		        {
			        posRef.z = c.z + kk;
			        _cachedCoordList.Add(posRef);
		        }
	        }
        }

        if (hasStartSplitter)
        {
	        c = startConn.minSplitterPos;
	        for (int ii = 0; ii < 2; ++ii)
	        {
		        posRef.x = c.x + ii;
		        for (int jj = 0; jj < 2; ++jj)
		        {
			        posRef.y = c.y + jj;
			        for (int kk = 0; kk < 2; ++kk)
			        {
				        posRef.z = c.z + kk;
				        _cachedCoordList.Add(posRef);
			        }
		        }
	        }
        }
        if (hasEndSplitter)
        {
	        c = endConn.minSplitterPos;
	        for (int ii = 0; ii < 2; ++ii)
	        {
		        posRef.x = c.x + ii;
		        for (int jj = 0; jj < 2; ++jj)
		        {
			        posRef.y = c.y + jj;
			        for (int kk = 0; kk < 2; ++kk)
			        {
				        posRef.z = c.z + kk;
				        _cachedCoordList.Add(posRef);
			        }
		        }
	        }
        }
        
        GridManager.instance.UpdateExtraCoords(this.CreateGenericRef<HighVoltageCableInstance>(), in _cachedCoordList);

        
	}

	/// <summary>
	/// Mirrors junction box ports into gridInfo slots 0-3 and 4-7, enabled only when that junction
	/// box exists, then marks collision for rebuild.
	/// </summary>
	public void RefreshSplitterGridInfo()
	{
		for (int i = 0; i < 4; ++i)
		{
			startSplitter.portConns[i].isSplitterConnection = hasStartSplitter;
			startSplitter.portConns[i].SetEnabled(hasStartSplitter);
			gridInfo.hvcPorts[i] = startSplitter.portConns[i];
		}
		for (int i = 0; i < 4; ++i)
		{
			endSplitter.portConns[i].isSplitterConnection = hasEndSplitter;
			endSplitter.portConns[i].SetEnabled(hasEndSplitter);
			gridInfo.hvcPorts[4 + i] = endSplitter.portConns[i];
		}
		
		_myDef.myMachineList.MarkCollisionForRebuild(commonInfo.index);
	}

	public void AddSplitterData(bool isStart)
	{
		if (isStart)
		{
			hasStartSplitter = true;

			startConn.owner = this.CreateGenericRef<HighVoltageCableInstance>();
			// Port index follows rotation in 90-degree steps, e.g. 180 gives port 2; end ports are
			// offset by 4.
			startConn.portIndex = startConn.rotation / 90;

			startConn.ConnectCableToPort(this.CreateRef<HighVoltageCableInstance>(), isStart, true);
		}
		else
		{
			hasEndSplitter = true;

			endConn.owner = this.CreateGenericRef<HighVoltageCableInstance>();
			endConn.portIndex = 4 + (endConn.rotation / 90);
			
			endConn.ConnectCableToPort(this.CreateRef<HighVoltageCableInstance>(), false, true);
		}
		RefreshSplitterGridInfo();
		ResetConnectorCubeFootprints();
	}

	/// <summary>
	/// Hands the junction box to the other cable with the lowest instance id on its ports and
	/// returns that cable; with none, the junction box is removed and INVALID_REFERENCE is
	/// returned.
	/// </summary>
	public GenericMachineInstanceRef ClearSplitterData(bool isStart)
	{
		GenericMachineInstanceRef toReturn = GenericMachineInstanceRef.INVALID_REFERENCE;
		if (isStart && !hasStartSplitter)
			return toReturn;
		else if (!isStart && !hasEndSplitter)
			return toReturn;

		_cachedConnsList.Clear();
		int cPortIndex = -1;
		uint lowestInst = 0;
        //takes into account OTHER HVCABLEs && PORTS
        int start = isStart ? 0 : 4;
        int limit = isStart ? 4 : 8;
		for (int i = start; i < limit; ++i)
		{
			ref var portConn = ref gridInfo.hvcPorts[i];
			if (portConn.status != HVCPortStatus.InUse || portConn.connectedCable.instanceId == commonInfo.instanceId)
			{
				continue;
			}
			//always going to pick the lowest port and the lowest instance id.
			//prioritize the lowest port that isn't us, then pick the instance with the lowest id
			if (lowestInst == 0 || lowestInst > portConn.connectedCable.instanceId)
			{
				// Invalid cables are logged and skipped so they are never chosen.
				if (!portConn.connectedCable.IsValid())
				{
                    Debug.LogError($"Invalid Cable attached {portConn.connectedCable.instanceId} on port {portConn.portIndex} while deleting {commonInfo.instanceId}, is start {isStart}");
                    continue;
				}

				lowestInst = portConn.connectedCable.instanceId;
				cPortIndex = i;
			}

			_cachedConnsList.Add(i);
		}

		if (cPortIndex >= 0)
		{
			//indexOf == portIndex
			ref var targetPourConn = ref gridInfo.hvcPorts[cPortIndex];
			toReturn = targetPourConn.connectedCable.AsGeneric();
			ref var otherHvcInst = ref targetPourConn.connectedCable.Get();
			TransferSplitterData(ref targetPourConn, ref this, ref otherHvcInst);
		}
		else
		{
			if (isStart)
			{
				hasStartSplitter = false;
			}
			else
			{
				hasEndSplitter = false;
			}
			RefreshSplitterGridInfo();
		}

		return toReturn;
	}

	/// <summary>
	/// Hands the junction box that portConn belongs to (ports 0-3 the start box, 4-7 the end box)
	/// from one cable to the cable attached at that port: every other cable on the box is moved to
	/// the same slot of the receiving cable's box at that end and re-pointed at it, the receiving
	/// cable takes the box over, and the giving cable drops it. The networks of the cables left on
	/// the box are joined, since the box links them again.
	/// </summary>
	private static void TransferSplitterData(ref HVCPortConnection portConn, ref HighVoltageCableInstance from, ref HighVoltageCableInstance to)
	{
		bool fromStart = portConn.portIndex < 4;
		bool toStart = portConn.attachedToCableStart;
		ref var fromBox = ref (fromStart ? ref from.startSplitter : ref from.endSplitter);
		ref var toBox = ref (toStart ? ref to.startSplitter : ref to.endSplitter);
		var toGenericRef = to.CreateGenericRef<HighVoltageCableInstance>();
		int toNetwork = to.powerInfo.hvNetwork;

		for (int i = 0; i < fromBox.portConns.Length && i < toBox.portConns.Length; ++i)
		{
			ref var fromPort = ref fromBox.portConns[i];
			var otherCable = fromPort.connectedCable;
			if (fromPort.status != HVCPortStatus.InUse || !otherCable.Verify() ||
			    otherCable.instanceId == from.commonInfo.instanceId || otherCable.instanceId == to.commonInfo.instanceId)
			{
				continue;
			}

			ref var otherInst = ref otherCable.Get();
			ref var otherEnd = ref (fromPort.attachedToCableStart ? ref otherInst.startConn : ref otherInst.endConn);
			otherEnd.owner = toGenericRef;
			otherEnd.isSplitterConnection = true;
			otherEnd.splitterIndex = i;
			otherEnd.portIndex = i + (toStart ? 0 : 4);
			toBox.portConns[i].ConnectCableToPort(otherCable, fromPort.attachedToCableStart, false);

			int otherNetwork = otherInst.powerInfo.hvNetwork;
			if (toNetwork >= 0 && otherNetwork >= 0 && otherNetwork != toNetwork)
			{
				var powerState = PowerState.instance;
				var joined = new System.Collections.Generic.List<GenericMachineInstanceRef>(powerState.hvNetworks[otherNetwork].machines);
				powerState.MarkHighVoltageNetworkEmpty(otherNetwork);
				foreach (var machine in joined)
				{
					powerState.hvNetworks[toNetwork].Register(ref machine.GetPowerInfo(), machine);
				}
			}
		}

		to.AddSplitterData(toStart);

		if (fromStart)
		{
			from.hasStartSplitter = false;
		}
		else
		{
			from.hasEndSplitter = false;
		}
		from.RefreshSplitterGridInfo();
	}

	//If a neighboring machine gets deconstructed, we need to update the splitter state as it was removed
	public void HandleConnectedMachineDeconstruction(uint connInstanceId)
	{
		if (startConn.owner.instanceId == connInstanceId)
		{
			AddSplitterData(true);
		}
		if (endConn.owner.instanceId == connInstanceId)
		{
			AddSplitterData(false);
		}
	}
}
