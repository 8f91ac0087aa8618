/*
 * Simulates one inserter arm that carries a single item, or a stack of up to maxStackSize, from
 * the grid cell on one side of the machine to the cell on the other. RegisterForConnections and
 * RefreshConnections turn the two cells into container references and inserter ports. SimUpdate
 * then scales time by power satisfaction and drives the UpdateArmState state machine, which calls
 * Take and Give and, for burner arms, may divert a held fuel stack into the arm's own fuel
 * inventory. Arm progress is kept in animState, which UpdateAnimStateForVisData maps onto the
 * visual clip, and queuedSound records the sound cue crossed during a swing.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Pool;

[StructLayout(LayoutKind.Sequential)]
[Serializable]
public struct InserterInstance : IMachineInstance<InserterInstance, InserterDefinition>
{
	/// <summary>
	/// Points on the 0 to 1 swing progress at which CheckForSound queues the rotate and extend
	/// cues; separate instances are kept for the swing toward the give side and the swing toward
	/// the take side.
	/// </summary>
	[Serializable]
	public class InserterSoundTiming
	{
		public float rotateSoundTime = 0.24311183f;

		public float extendSoundTime = 0.7844408f;
	}

	/// <summary>
	/// The cycle runs WaitingToTake, SwingingToGive, WaitingToGive, SwingingToTake. In the swinging
	/// states animState runs from 0 to 1, and in WaitingToTake it doubles as the stack wait timer.
	/// </summary>
	public enum ArmState
	{
		WaitingToGive,
		SwingingToTake,
		WaitingToTake,
		SwingingToGive
	}

	public enum InserterSound
	{
		None,
		Retract,
		Rotate,
		Extend
	}

	public GridInfo gridInfo;

	public PowerInfo powerInfo;

	public CommonMachineInfo commonInfo;

	public InserterDefinition _myDef;

	public bool isStack;

	public bool isFilter;

	public int armLength;

	public float cyclesPerMinute;

	public bool isBurner;

	public bool isInfinite;

	public InserterSoundTiming rotateToGiveSoundTiming;

	public InserterSoundTiming rotateToTakeSoundTiming;

	public float fuelLeft;

	public bool hasTakeObj;

	public bool takeObjIsConveyor;

	public IMachineInstanceRef takeResourceContainer;

	public int takePortNumber;

	public bool hasGiveObj;

	public bool giveObjIsConveyor;

	public IMachineInstanceRef giveResourceContainer;

	public GenericMachineInstanceRef DEBUG_giveResourceContainer;

	public int givePortNumber;

	public ResourceInfo currentFuelInfo;

	public bool hasFuel;

	/// <summary>
	/// Index 0 is the give cell and index 1 the take cell, both set by RegisterForConnections on
	/// opposite sides of minPos.
	/// </summary>
	public Vector3Int[] connectionSpots;

	public bool hasRegisteredConnections;

	/// <summary>
	/// -1 means the arm is empty; isHoldingResource and ClearHeldItem rely on this value.
	/// </summary>
	public int currentHeldResType;

	public int currentHeldStackCount;

	public float animState;

	public ArmState armState;

	public InserterSound queuedSound;

	/// <summary>
	/// -1 means no filter; SimUpdate puts it back to -1 when the chosen resource is not among the
	/// tech tree's known resources.
	/// </summary>
	public int filterType;

	public bool needRefreshConnections;

	/// <summary>
	/// Hold the resource id of the last successful Give and the last successful Take respectively.
	/// </summary>
	public int resourceGivenThisFrame;

	public int resourceTakenThisFrame;

	public const int DEFAULT_STACK_SIZE = 3;

	public InserterDefinition myDef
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

	public FunctionContainerForMachineInstance<InserterInstance> funcStruct => _myDef.funcContainer;

	public ref CommonMachineInfo GetCommonInfoRef(ref InserterInstance inst)
	{
		return ref inst.commonInfo;
	}

	public ref GridInfo GetGridInfoRef(ref InserterInstance inst)
	{
		return ref inst.gridInfo;
	}

	public ref PowerInfo GetPowerInfoRef(ref InserterInstance inst)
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

	public float curEfficiency => funcStruct.getCurEfficiency(ref this);

	public void SetGameObjReference(GameObject obj)
	{
		commonInfo.refGameObj = obj;
	}

	public bool isHoldingResource => currentHeldResType >= 0;

	/// <summary>
	/// Stack arms use the global stackInserterSize plus the definition's additionalStackSize,
	/// floored at 0. For example, 4 plus -5 gives 0, so a stack arm that already holds an item has
	/// no room left. Other arms hold 1.
	/// </summary>
	public int maxStackSize
	{
		get
		{
			if (isStack)
			{
				return Mathf.Max(GameState.instance.stackInserterSize + _myDef.runtimeSettings.additionalStackSize, 0);
			}
			return 1;
		}
	}

	void IMachineInstance<InserterInstance>.CopyFrom(in InserterInstance src)
	{
		CopyFrom(src);
	}

	/// <summary>
	/// Shared machine fields go through CopyBasicInfoFrom and connectionSpots goes through
	/// CopySimpleStructArray. The rest are assigned one by one, so a new field needs its own line
	/// here to be carried over.
	/// </summary>
	public void CopyFrom(in InserterInstance src)
	{
		CommonMachineInfo.CopyBasicInfoFrom(ref _myDef, ref commonInfo, ref gridInfo, ref powerInfo, in src._myDef, in src.commonInfo, in src.gridInfo, in src.powerInfo);
		isStack = src.isStack;
		isFilter = src.isFilter;
		armLength = src.armLength;
		cyclesPerMinute = src.cyclesPerMinute;
		isBurner = src.isBurner;
		rotateToGiveSoundTiming = src.rotateToGiveSoundTiming;
		rotateToTakeSoundTiming = src.rotateToTakeSoundTiming;
		fuelLeft = src.fuelLeft;
		hasTakeObj = src.hasTakeObj;
		takeObjIsConveyor = src.takeObjIsConveyor;
		takeResourceContainer = src.takeResourceContainer;
		takePortNumber = src.takePortNumber;
		hasGiveObj = src.hasGiveObj;
		giveObjIsConveyor = src.giveObjIsConveyor;
		giveResourceContainer = src.giveResourceContainer;
		givePortNumber = src.givePortNumber;
		currentFuelInfo = src.currentFuelInfo;
		hasFuel = src.hasFuel;
		WELVEREL_Utils.CopySimpleStructArray(ref connectionSpots, in src.connectionSpots);
		hasRegisteredConnections = src.hasRegisteredConnections;
		currentHeldResType = src.currentHeldResType;
		currentHeldStackCount = src.currentHeldStackCount;
		animState = src.animState;
		armState = src.armState;
		queuedSound = src.queuedSound;
		filterType = src.filterType;
		needRefreshConnections = src.needRefreshConnections;
		resourceGivenThisFrame = src.resourceGivenThisFrame;
		resourceTakenThisFrame = src.resourceTakenThisFrame;
	}

	/// <summary>
	/// Inventory 0 serves as the fuel slot. It is returned by ref, so FeedSelf modifies the stored
	/// inventory in place.
	/// </summary>
	public ref Inventory GetFuelInventory()
	{
		return ref commonInfo.inventories[0];
	}

	public void SimUpdate(float dt)
	{
		// A filter on a resource that is not yet known in the tech tree is dropped back to -1.
		if (filterType != -1 && !TechTreeState.instance.knownResources.Contains(SaveState.GetResInfoFromId(filterType)))
		{
			filterType = -1;
		}
		// At half power satisfaction every timer below advances at half speed; at zero the arm
		// freezes.
		dt *= powerInfo.powerSatisfaction;
		if (needRefreshConnections)
		{
			RefreshConnections();
		}
		if (!isBurner)
		{
			if (powerInfo.shouldRefreshPowerNetwork)
			{
				powerInfo.RefreshPowerNetwork(gridInfo.neighbors, this.CreateRef());
			}
			// Draw is reported as active only while swinging, so an arm waiting at either end
			// counts as idle.
			powerInfo.UpdateSimplePowerUsage(armState != ArmState.WaitingToTake && armState != ArmState.WaitingToGive);
		}
		// ConsumeFuel returns 1 for non-burner arms and 0 for burners. Example: 60 cycles per
		// minute and dt 0.5 give 1 * 60 * 0.5 / 30 = 1, one full swing, so a take-and-give cycle
		// of two swings lasts one second.
		float swingCoef = ConsumeFuel(dt) * cyclesPerMinute * dt / 30f;
		UpdateArmState(swingCoef);
		if (isBurner)
		{
			RefreshHasFuel();
		}
	}

	/// <summary>
	/// Maps the arm state to a time on the looping clip. Swinging to give runs from timeForTaking
	/// to timeForGiving. Swinging to take runs from timeForGiving past the clip's end to
	/// timeForTaking, which the while loop wraps. With taking 0.2, giving 0.6 and length 1.0,
	/// animState 0.5 maps to 0.4 when giving and to 0.6 + 0.5 * 0.6 = 0.9 when taking; animState 1
	/// while taking gives 1.2, which wraps to 0.2.
	/// </summary>
	public float UpdateAnimStateForVisData(ref StreamedMachineData<InserterInstance, InserterDefinition> visData, InserterVisuals visualsPrefab, Span<Matrix4x4> localDynamicMatrices)
	{
		float num = 0f;
		float timeForTaking = visualsPrefab.timeForTaking;
		float timeForGiving = visualsPrefab.timeForGiving;
		float fullAnimLength = visualsPrefab.fullAnimLength;
		switch (armState)
		{
		case ArmState.SwingingToGive:
			num = timeForTaking + animState * (timeForGiving - timeForTaking);
			break;
		case ArmState.SwingingToTake:
			num = timeForGiving + animState * (fullAnimLength + timeForTaking - timeForGiving);
			break;
		case ArmState.WaitingToGive:
			num = timeForGiving;
			break;
		case ArmState.WaitingToTake:
			num = timeForTaking;
			break;
		}
		while (num > fullAnimLength)
		{
			num -= fullAnimLength;
		}
		visualsPrefab.animData.SetToTime(localDynamicMatrices, ref visData.animState.lightProxies, num);
		return num;
	}

	private float ConsumeFuel(float deltaTime)
	{
		if (!isBurner)
		{
			return 1f;
		}
		return 0f;
	}

	/// <summary>
	/// Burner arms count as fuelled while fuelLeft is positive or inventory 0 holds anything; other
	/// arms always count as fuelled.
	/// </summary>
	private void RefreshHasFuel()
	{
		if (isBurner)
		{
			Inventory fuelInventory = GetFuelInventory();
			hasFuel = fuelLeft > 0f || !fuelInventory.isEmpty;
		}
		else
		{
			hasFuel = true;
		}
	}

	/// <summary>
	/// Only filter arms accept a resource id, but any arm may be set to -1, which clears the
	/// filter.
	/// </summary>
	public void SetFilter(int filterResourceId)
	{
		if (isFilter || filterResourceId == -1)
		{
			filterType = filterResourceId;
		}
	}

	/// <summary>
	/// Detaches from both target ports, then unregisters this arm from the grid at both connection
	/// cells. Does nothing when no connections are registered.
	/// </summary>
	public void ClearConnections()
	{
		if (hasRegisteredConnections)
		{
			MachineInstanceRef<InserterInstance> thisRef = this.CreateRef();
			ClearPortReference(null, -1, ref giveResourceContainer, ref givePortNumber);
			ClearPortReference(null, -1, ref takeResourceContainer, ref takePortNumber);
			DEBUG_giveResourceContainer = GenericMachineInstanceRef.INVALID_REFERENCE;
			GridManager gridManager = GridManager.instance;
			for (int i = 0; i < connectionSpots.Length; i++)
			{
				gridManager.UnregisterInserter(thisRef, connectionSpots[i]);
			}
			hasRegisteredConnections = false;
		}
	}

	/// <summary>
	/// Always re-registers from scratch. The two cells lie armLength away from minPos on opposite
	/// sides, along a local z offset turned by RotateXZ with yawRot. The trailing
	/// RefreshConnections takes its normal path because hasRegisteredConnections is already true by
	/// then.
	/// </summary>
	public void RegisterForConnections()
	{
		ClearConnections();
		MachineInstanceRef<InserterInstance> thisRef = this.CreateRef();
		connectionSpots = new Vector3Int[2];
		int x = 0;
		int z = armLength;
		WELVEREL_Utils.RotateXZ(gridInfo.yawRot, ref x, ref z);
		Vector3Int vector3Int = new Vector3Int(x, 0, z);
		connectionSpots[0] = gridInfo.minPos + vector3Int;
		connectionSpots[1] = gridInfo.minPos - vector3Int;
		GridManager gridManager = GridManager.instance;
		gridManager.RegisterInserter(thisRef, connectionSpots[0]);
		gridManager.RegisterInserter(thisRef, connectionSpots[1]);
		hasRegisteredConnections = true;
		RefreshConnections();
	}

	/// <summary>
	/// Acts only when the new target differs from the stored one in container or port number. It
	/// first releases this arm's link on the old machine's port, skipping conveyors, dead
	/// references and out-of-range port numbers, then stores the new target. Passing null and -1
	/// just detaches.
	/// </summary>
	private void ClearPortReference(IMachineInstanceRef newContainerRef, int newPortNum, ref IMachineInstanceRef containerRef, ref int portNum)
	{
		if ((newContainerRef == null ? containerRef != null : !newContainerRef.Equals(containerRef)) || portNum != newPortNum)
		{
			if (containerRef != null && containerRef.Verify() && containerRef.typeIndex != MachineTypeEnum.Conveyor)
			{
				ref GridInfo reference = ref containerRef.GetGridInfo();
				if (reference.inserterPorts.Length > portNum)
				{
					reference.inserterPorts[portNum].ClearConn(commonInfo.instanceId);
				}
			}
			containerRef = newContainerRef;
			portNum = newPortNum;
		}
	}

	/// <summary>
	/// The give side at index 0 is matched against yawRot + 180 and the take side against yawRot;
	/// for example, yawRot 270 checks give ports at 90. An unregistered arm registers first, and
	/// registering calls back into this method.
	/// </summary>
	public void RefreshConnections()
	{
		if (!hasRegisteredConnections)
		{
			RegisterForConnections();
			return;
		}
		CheckConnectionState(0, (gridInfo.yawRot + 180) % 360, ref giveObjIsConveyor, ref hasGiveObj, ref giveResourceContainer, ref givePortNumber);
		CheckConnectionState(1, gridInfo.yawRot, ref takeObjIsConveyor, ref hasTakeObj, ref takeResourceContainer, ref takePortNumber);
		DEBUG_giveResourceContainer = ((giveResourceContainer == null) ? GenericMachineInstanceRef.INVALID_REFERENCE : giveResourceContainer.AsGeneric());
		needRefreshConnections = false;
	}

	/// <summary>
	/// A side counts as connected when the machine in its cell is a resource container and yields a
	/// port. Non-ramp conveyors use port 0 and ramps yield none. Other machines look up an inserter
	/// port by cell and rotation, and that port is marked Input and linked to this arm. Any failure
	/// leaves portID at -1 and detaches the side.
	/// </summary>
	private void CheckConnectionState(int connIndex, int connRot, ref bool targetObjIsConveyor, ref bool hasTargetObj, ref IMachineInstanceRef targetMachineRef, ref int targetPortNumber)
	{
		GridManager gridManager = GridManager.instance;
		int portID = -1;
		if (gridManager.TryGetMachine(in connectionSpots[connIndex], out var inst) && inst.IsResourceContainer)
		{
			targetObjIsConveyor = inst._typeIndex == MachineTypeEnum.Conveyor;
			if (targetObjIsConveyor)
			{
				MachineInstanceRef<ConveyorInstance> machineInstanceRef = inst.Cast<ConveyorInstance>();
				ref ConveyorInstance reference = ref machineInstanceRef.Get();
				targetObjIsConveyor = !reference.isRamp;
				if (targetObjIsConveyor)
				{
					portID = 0;
				}
			}
			else
			{
				ref GridInfo reference2 = ref inst.GetGridInfo();
				portID = reference2.GetInserterPort(connectionSpots[connIndex], connRot);
				if (portID >= 0)
				{
					reference2.inserterPorts[portID].status = PortStatus.Input;
					ref PortConnection reference3 = ref reference2.inserterPorts[portID];
					reference3.conn = this.CreateRef<InserterInstance>().AsGeneric();
				}
			}
			if (portID >= 0)
			{
				ClearPortReference(inst.CastToInterface(), portID, ref targetMachineRef, ref targetPortNumber);
				hasTargetObj = true;
			}
		}
		if (portID < 0)
		{
			ClearPortReference(null, -1, ref targetMachineRef, ref targetPortNumber);
			hasTargetObj = false;
			targetObjIsConveyor = false;
		}
	}

	private Vector3Int GetCurrentGivePosition()
	{
		return connectionSpots[0];
	}

	private Vector3Int GetCurrentTakePosition()
	{
		return connectionSpots[1];
	}

	/// <summary>
	/// True when the arm holds something and the give target exists, but none of the target's
	/// inventories passes the inserter compatibility check. The loop stops at the first compatible
	/// inventory, and a target with no inventories yields true.
	/// </summary>
	public bool HasInvalidResource()
	{
		if (!isHoldingResource || giveResourceContainer == null)
		{
			return false;
		}
		int num = giveResourceContainer.GetInventoriesList().Length;
		bool result = true;
		for (int i = 0; result && i < num; i++)
		{
			result = !giveResourceContainer.ValidateAddResources(currentHeldResType, i, out var numAdded, AddResourceValidationType.InserterResTypeCompatibility);
		}
		return result;
	}

	/// <summary>
	/// Advances the arm by deltaState and, after a state change, recurses with any leftover, so one
	/// tick can cross several transitions.
	/// </summary>
	private void UpdateArmState(float deltaState)
	{
		switch (armState)
		{
		case ArmState.WaitingToGive:
			// When a non-conveyor container refuses the item, the arm retracts: switching to
			// SwingingToGive at 1 and recursing reaches the 0.65 hold below, which pulls the arm
			// back. Toward a conveyor the arm simply waits.
			if (isHoldingResource && giveResourceContainer != null && powerInfo.isPowered)
			{
				Vector3Int currentGivePosition = GetCurrentGivePosition();
				if (giveResourceContainer.CanAcceptResourceFromInserter(currentHeldResType, in currentGivePosition))
				{
					Give(in currentGivePosition);
				}
				else if (!giveObjIsConveyor)
				{
					armState = ArmState.SwingingToGive;
					animState = 1f;
					UpdateArmState(deltaState);
				}
			}
			break;
		case ArmState.WaitingToTake:
		{
			// Stack count before Take; it is 0 when the arm is empty, so an empty arm never times
			// out.
			int num = ((currentHeldResType < 0) ? 0 : currentHeldStackCount);
			if (CanGrabAdditionalResources() && takeResourceContainer != null)
			{
				Vector3Int currentTakePosition = GetCurrentTakePosition();
				Take(in currentTakePosition);
			}
			// While a partial stack receives no more items, animState counts the wait, and the arm
			// leaves once it passes the limit; any item taken resets the count. If Take filled the
			// stack, it has already switched to SwingingToGive, and the reset keeps animState at
			// 0.
			if (num > 0)
			{
				if (num == currentHeldStackCount)
				{
					animState += deltaState;
					if (animState > GameDefines.instance.stackInserterWaitTimeInCycles * 60f / cyclesPerMinute)
					{
						armState = ArmState.SwingingToGive;
						animState = 0f;
						queuedSound = InserterSound.Retract;
					}
				}
				else
				{
					animState = 0f;
				}
			}
			break;
		}
		case ArmState.SwingingToGive:
		case ArmState.SwingingToTake:
		{
			// Previous progress, used to detect crossing the 0.5 feed point and the sound
			// thresholds.
			float animStateChange = animState;
			animState += deltaState;
			if (armState == ArmState.SwingingToGive)
			{
				// At the midpoint a burner arm can divert a held fuel stack into itself. FeedSelf
				// switches to SwingingToTake, and the overshoot past 0.5 continues from 0.5 on the
				// way back.
				if (animState >= 0.5f && animStateChange < 0.5f && isBurner && CanFeedSelf())
				{
					deltaState = animState - 0.5f;
					FeedSelf();
					animState = 0.5f;
					UpdateArmState(deltaState);
					break;
				}
				// Past 0.65 the arm will not move on toward a non-conveyor target that refuses the
				// item. The advance is undone and the arm steps back once more, but not below
				// 0.65. For example, with deltaState 0.1 an arm at 0.9 moves to 0.8, while an arm
				// at 0.7 is held at 0.65.
				if (!giveObjIsConveyor && animState >= 0.65f && isHoldingResource && giveResourceContainer != null)
				{
					IMachineInstanceRef machineInstanceRef = giveResourceContainer;
					int num2 = currentHeldResType;
					Vector3Int currentGivePosition2 = GetCurrentGivePosition();
					if (!machineInstanceRef.CanAcceptResourceFromInserter(num2, in currentGivePosition2))
					{
						animState -= deltaState;
						if (animState - deltaState < 0.65f)
						{
							animState = 0.65f;
							break;
						}
						animState -= deltaState;
						break;
					}
				}
			}
			CheckForSound(animStateChange, animState);
			// The overshoot past 1 carries into the waiting state, so a Give or Take can happen in
			// the same tick.
			if (animState >= 1f)
			{
				deltaState = animState - 1f;
				animState = 0f;
				if (armState == ArmState.SwingingToGive)
				{
					armState = ArmState.WaitingToGive;
				}
				else
				{
					armState = ArmState.WaitingToTake;
				}
				UpdateArmState(deltaState);
			}
			break;
		}
		}
	}

	private bool CanGrabAdditionalResources()
	{
		if (!isHoldingResource)
		{
			return true;
		}
		return isStack && maxStackSize > currentHeldStackCount;
	}

	/// <summary>
	/// Only one cue is queued per call; when a large step crosses both thresholds, Extend wins over
	/// Rotate.
	/// </summary>
	private void CheckForSound(float prevState, float newState)
	{
		InserterSoundTiming inserterSoundTiming = ((armState != ArmState.SwingingToGive) ? rotateToTakeSoundTiming : rotateToGiveSoundTiming);
		if (prevState <= inserterSoundTiming.extendSoundTime && newState > inserterSoundTiming.extendSoundTime)
		{
			queuedSound = InserterSound.Extend;
		}
		else if (prevState <= inserterSoundTiming.rotateSoundTime && newState > inserterSoundTiming.rotateSoundTime)
		{
			queuedSound = InserterSound.Rotate;
		}
	}

	/// <summary>
	/// Requests only what is still missing: a stack arm with room for 3 that holds 1 asks for 2,
	/// and other arms ask for 1. The type is the held one, otherwise filterType, and a filter arm
	/// without a filter takes nothing. The arm leaves only when the full amount arrives; after a
	/// partial take it keeps waiting.
	/// </summary>
	private void Take(in Vector3Int takePos)
	{
		if (armState != ArmState.WaitingToTake || !CanGrabAdditionalResources() || takeResourceContainer == null)
		{
			return;
		}
		int num = (isStack ? maxStackSize : 1) - currentHeldStackCount;
		int num2 = ((currentHeldResType >= 0) ? currentHeldResType : filterType);
		if (!isFilter || num2 >= 0)
		{
			ResourceStack resourceStack;
			bool num3 = takeResourceContainer.TakeAvailableResAtPosition(out resourceStack, in takePos, num2, num);
			if (num3)
			{
				resourceTakenThisFrame = resourceStack.id;
				SetHeldItem(resourceStack.info);
				bool flag = resourceStack.count >= num;
				currentHeldStackCount += resourceStack.count;
				if (flag)
				{
					armState = ArmState.SwingingToGive;
					animState = 0f;
					queuedSound = InserterSound.Retract;
				}
			}
		}
	}

	/// <summary>
	/// AddResourcesAtPosition reports how much did not fit. The arm swings back only once that
	/// reaches 0; otherwise it stays to deliver the rest.
	/// </summary>
	private void Give(in Vector3Int givePos)
	{
		if (armState == ArmState.WaitingToGive && isHoldingResource && giveResourceContainer != null && giveResourceContainer.CanAcceptResourceFromInserter(currentHeldResType, in givePos) && giveResourceContainer.AddResourcesAtPosition(currentHeldResType, out var numStillInStack, in givePos, currentHeldStackCount))
		{
			resourceGivenThisFrame = currentHeldResType;
			currentHeldStackCount = numStillInStack;
			if (numStillInStack <= 0)
			{
				ClearHeldItem();
				armState = ArmState.SwingingToTake;
				animState = 0f;
				queuedSound = InserterSound.Retract;
			}
		}
	}

	private void ClearHeldItem()
	{
		currentHeldResType = -1;
		currentHeldStackCount = 0;
	}

	/// <summary>
	/// Switching to a different type while holding something logs an error and discards the held
	/// count before the new type is set. The caller adds the count afterwards.
	/// </summary>
	public void SetHeldItem(ResourceInfo info)
	{
		if (currentHeldResType != info.uniqueId)
		{
			if (currentHeldResType != -1)
			{
				Debug.LogError(string.Format("Clearing held item for {0} holding {1} of {2}", this.CreateRef(), currentHeldStackCount, SaveState.GetResInfoFromId(currentHeldResType)));
				ClearHeldItem();
			}
			currentHeldResType = info.uniqueId;
		}
	}

	/// <summary>
	/// An empty fuel slot accepts any fuel resource. A non-empty slot accepts only more of the same
	/// id, and nothing once it has reached inserterFuelLimit.
	/// </summary>
	private bool CanFeedSelf()
	{
		if (currentHeldStackCount <= 0)
		{
			return false;
		}
		ResourceStack firstResource = GetFuelInventory().GetFirstResource();
		if (firstResource.isEmpty)
		{
			return GameDefines.IsResIdFuel(currentHeldResType);
		}
		if (firstResource.count >= GameDefines.instance.inserterFuelLimit)
		{
			return false;
		}
		return firstResource.id == currentHeldResType;
	}

	/// <summary>
	/// Moves the whole held stack into the fuel slot and turns the arm back toward the take side.
	/// </summary>
	private void FeedSelf()
	{
		GetFuelInventory().AddResources(currentHeldResType, currentHeldStackCount, autoEquip: true);
		ClearHeldItem();
		armState = ArmState.SwingingToTake;
	}

	public static List<ResourceStack> TakeAll(ref InserterInstance me)
	{
		return me.TakeAll();
	}

	/// <summary>
	/// Removes and returns the held stack. An arm at the give side, or heading to it, turns back,
	/// and a swing in progress keeps its fraction: 0.7 of the way to give becomes 0.3 of the way to
	/// take.
	/// </summary>
	public List<ResourceStack> TakeAll()
	{
		if (isHoldingResource)
		{
			List<ResourceStack> list = new List<ResourceStack>();
			list.Add(ResourceStack.CreateSimpleStack(currentHeldResType, currentHeldStackCount));
			ClearHeldItem();
			switch (armState)
			{
			case ArmState.WaitingToGive:
				armState = ArmState.SwingingToTake;
				animState = 0f;
				break;
			case ArmState.SwingingToGive:
				armState = ArmState.SwingingToTake;
				animState = 1f - animState;
				break;
			}
			return list;
		}
		return new List<ResourceStack>();
	}

	public static List<ResourceStack> PeekResourcesToTake(ref InserterInstance me)
	{
		return me.PeekResourcesToTake();
	}

	public List<ResourceStack> PeekResourcesToTake()
	{
		if (isHoldingResource)
		{
			return new List<ResourceStack> { ResourceStack.CreateSimpleStack(currentHeldResType, currentHeldStackCount) };
		}
		return new List<ResourceStack>();
	}

	/// <summary>
	/// Lists one unit of the machine's own resource, every inventory stack and any held stack,
	/// without changing the instance.
	/// </summary>
	public static List<ResourceStack> GetAllResourcesOnDeconstruct(ref InserterInstance me)
	{
		List<ResourceStack> list = new List<ResourceStack>();
		list.Add(ResourceStack.CreateSimpleStack(me.GetCommonInfo().resId, 1));
		for (int i = 0; i < me.numInventories; i++)
		{
			list.AddRange(me.GetInventory(i).myStacks);
		}
		if (me.currentHeldResType >= 0)
		{
			list.Add(ResourceStack.CreateSimpleStack(me.currentHeldResType, me.currentHeldStackCount));
		}
		return list;
	}
}
