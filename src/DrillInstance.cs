/*
 * Simulates a drill that mines voxels in a box in front of it, one voxel at a time. Each tick,
 * SimUpdate decides whether the drill runs and scales its time step by power or fuel. It then
 * stretches the drill to the depth of the current target and digs, either when progress builds up
 * or when an explosive charge is ready. GetNextCoord and GetCoordAt walk coordIndex through the
 * box, and Dig clears the voxel and sends its ore to the fuel or output inventory. DrillVisuals
 * reads stretchAmount to lengthen the drill shaft and move its head.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public struct DrillInstance : IMachineInstance<DrillInstance, DrillDefinition>
{		
	/// <summary>
	/// Shared by every drill and read only on the fuel/progress path, so explosive drills ignore
	/// it.
	/// </summary>
	public static float miningSpeedMultiplier = 1f;
	/// <summary>
	/// Set by GetNextCoord for the current target; ShouldBeOn keeps the drill off for any value but
	/// ValidTarget.
	/// </summary>
	public enum DrillStatus
	{
		ValidTarget,
		NotPowerfulEnough,
		ProtectedArea
	}


	public GridInfo gridInfo;
	public PowerInfo powerInfo;
	public CommonMachineInfo commonInfo;
	public DrillDefinition _myDef;

	public ResourceInfo targetResource;
	public ResourceInfo currentFuelInfo;
	/// <summary>
	/// Builds up toward 1; each time it reaches 1 one voxel is dug and the excess carries over to
	/// the next dig.
	/// </summary>
	public float progress;
	public bool hasFuel;
	/// <summary>
	/// Fraction of one burned fuel unit still left: set to 1 when a unit is taken from the fuel
	/// slot and lowered by ConsumeFuel.
	/// </summary>
	public float fuelLeft;
	public float digRate;
	/// <summary>
	/// Set to 1 after each blast and lowered by dt / timeBetweenExplosions, so the next blast waits
	/// about timeBetweenExplosions seconds of scaled time.
	/// </summary>
	public float explosiveCooldown;
	public int digPower;
	/// <summary>
	/// Upper bound for coordIndex; GetNextCoord stops moving once coordIndex reaches it.
	/// </summary>
	public int maxCoordIndex;
	public Vector3Int digDimensions;
	public List<Vector3Int> triedCoordinates;
	public List<VoxelMaterial> triedVoxels;
	public bool isOn;
	public DrillStatus invalidVoxelType;
	public Vector3Int currentCoordinate;
	/// <summary>
	/// Packed position in the dig box that GetCoordAt decodes; -1 after a reset means no target has
	/// been chosen yet.
	/// </summary>
	public int coordIndex;
	public int digDepth;
	/// <summary>
	/// Current drill length, moved toward targetDrillLength at drillExtensionSpeed by
	/// UpdateDrillLength.
	/// </summary>
	public float stretchAmount;
	public int lastFuel;
	public int lastOutputResource;
	public int lastOutputAmount;
	public bool queuedBlast;
	public float targetDrillLength;
	public VoxelMaterial voxTypeDiggingNow;

	/// <summary>
	/// Indices into commonInfo.inventories, so that array needs at least two entries.
	/// </summary>
	public const int outputInventorySlot = 0, fuelInventorySlot = 1;


	#region Definition Interface

	public DrillDefinition myDef { get => _myDef; set => _myDef = value; }
	public FunctionContainerForMachineInstance<DrillInstance> funcStruct => _myDef.funcContainer;

	#endregion

	#region Common Info Interface
	public ref CommonMachineInfo GetCommonInfoRef(ref DrillInstance inst) { return ref inst.commonInfo; }
	public ref GridInfo GetGridInfoRef(ref DrillInstance inst) { return ref inst.gridInfo; }
	public ref PowerInfo GetPowerInfoRef(ref DrillInstance inst) { return ref inst.powerInfo; }
	public GridInfo GetMyGridInfo() { return gridInfo; }
	public void SetMyGridInfo(GridInfo newGridInfo) { this.gridInfo = newGridInfo; }
	public int numInventories => commonInfo.inventories.Length;
	#endregion

	#region PowerInterfaceFunctions
	public float curEfficiency => funcStruct.getCurEfficiency(ref this);

	#endregion


	//-----------------

	#region Miner-Specific Interface

	#region Required functions for MachineInstance implementation

	public void SetGameObjReference(GameObject obj) { commonInfo.refGameObj = obj; }
	/// <summary>
	/// Copies the shared machine data through CommonMachineInfo, copies the tried-coordinate lists
	/// with CopySimpleStructArray, and assigns the plain fields one by one.
	/// </summary>
	public void CopyFrom(in DrillInstance src)
	{
		//Machine Info
		CommonMachineInfo.CopyBasicInfoFrom(ref this._myDef, ref this.commonInfo, ref this.gridInfo, ref this.powerInfo, in src._myDef, in src.commonInfo, in src.gridInfo, in src.powerInfo);

		//Custom Info
		targetResource = src.targetResource;
		currentFuelInfo = src.currentFuelInfo;
		progress = src.progress;
		hasFuel = src.hasFuel;
		fuelLeft = src.fuelLeft;
		explosiveCooldown = src.explosiveCooldown;
		digRate = src.digRate;
		digPower = src.digPower;
		maxCoordIndex = src.maxCoordIndex;
		digDimensions = src.digDimensions;
		WELVEREL_Utils.CopySimpleStructArray(ref this.triedCoordinates, in src.triedCoordinates);
		WELVEREL_Utils.CopySimpleStructArray(ref this.triedVoxels, in src.triedVoxels);
		isOn = src.isOn;
		invalidVoxelType = src.invalidVoxelType;
		currentCoordinate = src.currentCoordinate;
		coordIndex = src.coordIndex;
		digDepth = src.digDepth;
		stretchAmount = src.stretchAmount;

		targetDrillLength = src.targetDrillLength;
		voxTypeDiggingNow = src.voxTypeDiggingNow;
	}
	#endregion

	public ref Inventory GetOutputInventory() { return ref commonInfo.inventories[outputInventorySlot]; }
	public ref Inventory GetFuelInventory() { return ref commonInfo.inventories[fuelInventorySlot]; }
	/// <summary>
	/// True while coordIndex has not passed maxCoordIndex.
	/// </summary>
	public bool hasResourcesToDrill => coordIndex <= maxCoordIndex;

	/// <summary>
	/// Starts with fresh history lists and coordIndex -1, so the first GetNextCoord pass records
	/// nothing and moves to index 0.
	/// </summary>
	public void ResetDigProgress()
	{
		triedCoordinates = new List<Vector3Int>();
		triedVoxels = new List<VoxelMaterial>();
		coordIndex = -1;
		GetNextCoord();
	}

	/// <summary>
	/// ShouldBeOn reads hasFuel before RefreshHasFuel runs, so a fuel drill reacts to a change in
	/// its stock one tick late. On power, dt is scaled by satisfaction: at 0.5 satisfaction, a 0.1
	/// s tick counts as 0.05 s.
	/// </summary>
	public void SimUpdate(float dt)
	{
		isOn = ShouldBeOn();
		commonInfo.showAsOn = isOn;

		if (powerInfo.usesPowerSystem)
		{
			powerInfo.UpdateSimplePowerUsage(isOn);
			dt *= powerInfo.powerSatisfaction;
		}
		else
		{
			RefreshHasFuel();
		}

		bool dug = false;

		if (myDef.usesExplosives)
		{
			// Stays at 1 when no charge-upgrade tier matches.
			int chnks = 1;
			if (explosiveCooldown > 0)
			{
				explosiveCooldown -= dt / myDef.runtimeSettings.timeBetweenExplosions;
			}

			if (explosiveCooldown <= 0 && ExplosivesReady())
			{
				// A blast waits until the drill has fully reached the current layer.
				// UpdateDrillLength may use part of dt to finish extending.
				if (UpdateDrillLength(ref dt))
				{
					ConsumeExplosives(out int num);

					// Checks tiers from blastDrillMultiples down to 1 and takes the first whose
					// Charges is at most the number consumed. For example, with 5 consumed, tier 2
					// needing 8 and tier 1 needing 4, tier 1's Chunks is used. Entry 0 is never
					// checked.
					for(int i = GameState.instance.blastDrillMultiples; i >= 1; i--)
					{
						var v = myDef.chargeUpgrades[i];
						if (num >= v.Charges)
						{
							chnks = v.Chunks;
							break;
						}
					}

					dug = true;
					queuedBlast = true;
					// Restarts the cooldown; it then counts down again from the top of the
					// explosive branch on later ticks.
					explosiveCooldown = 1f;
				}
			}

			if (dug)
			{
				Dig(chnks);
			}
		}
		else
		{
			if (isOn && UpdateDrillLength(ref dt))
			{
				// Gain per tick is dt × fuel coverage × digRate × multiplier. For example, 0.1 × 1
				// × 2 × 1 = 0.2, so a voxel is dug every 5 ticks. At most one dig happens per
				// tick, whatever the total.
				progress += dt * ConsumeFuel(dt) * digRate * miningSpeedMultiplier;
				voxTypeDiggingNow = VoxelManager.instance.GetVoxelType(in currentCoordinate);

				if (progress >= 1)
				{
					Dig();
					progress -= 1;
				}
			}
			else
			{ voxTypeDiggingNow = null; }
		}
	}


	/// <summary>
	/// Puts only explosives into an explosive drill and only fuel into other drills, always into
	/// the fuel slot. On a refused type, remainder stays equal to count.
	/// </summary>
	public static bool AddResources(ref DrillInstance me, int resId, out int remainder, int count = 1)
	{
		remainder = count;
		if (me.myDef.usesExplosives)
		{
			if (!((SaveState.GetResInfoFromId(resId)) is ExplosiveDefinition))
			{
				return false;
			}
		}
		else 
		{
			if (!GameDefines.IsResIdFuel(resId))
			{
				return false;
			}
		}

		bool addedAll = me.GetInventory(fuelInventorySlot).AddResources(resId, out remainder, count, true, true);
		count = remainder;

		return addedAll;
	}

	/// <summary>
	/// The fuel slot accepts only the matching resource kind. For inserters it also checks the
	/// first stack: an empty stack accepts anything, an explosive stack accepts while not full, and
	/// a fuel stack needs the same id and a count under inserterFuelLimit. Other slots accept only
	/// inventory transfers.
	/// </summary>
	public static bool ValidateAddResources(ref DrillInstance me, int resId, int inventoryIndex, out int slotNum, AddResourceValidationType validationType)
	{
		int fuelLimit = GameDefines.instance.inserterFuelLimit;
		slotNum = -1;
		if (inventoryIndex == fuelInventorySlot) //if this is the fuel slot
		{
			if (me.myDef.usesExplosives)
			{
				if (!((SaveState.GetResInfoFromId(resId)) is ExplosiveDefinition))
				{
					return false;
				}

			}
			else
			{
				if (!GameDefines.IsResIdFuel(resId))
				{
					return false;
				}
			}

			if (validationType == AddResourceValidationType.InserterReady)
			{
				ResourceStack inventorySnapshot = me.GetInventory(inventoryIndex).myStacks[0];
				if (inventorySnapshot.isEmpty)
				{
					return true;
				}

				if (me.myDef.usesExplosives)
				{
					return !inventorySnapshot.isFull;
				}
				else
				{
					return inventorySnapshot.id == resId && inventorySnapshot.count < fuelLimit && !inventorySnapshot.isFull;
				}
			}
			else
			{
				return true;
			}
		}
		else
		{
			return validationType == AddResourceValidationType.InventoryTransfer;
		}
	}





	#region Power Interface Functions

	#endregion
	#endregion

	private bool UpdateDrillLength(ref float dt)
	{
		// Integer division gives the layer of the current target. For example, a 3×3 face with
		// coordIndex 20 gives layer 2.
		targetDrillLength = coordIndex / (digDimensions.x * digDimensions.y);
		float remProg = targetDrillLength - stretchAmount;
		if (stretchAmount >= targetDrillLength)
		{
			return true;
		}
		// If extending finishes within this tick, only the time spent extending is taken from dt.
		// For example, with speed 2, dt 0.5 and 0.4 left, 0.2 s is used and dt becomes 0.3. That
		// remaining time then goes to digging.
		if (_myDef.drillExtensionSpeed * dt > remProg)
		{
			dt -= (remProg / _myDef.drillExtensionSpeed);
			stretchAmount = targetDrillLength;
			return true;
		}
		
		stretchAmount += dt * _myDef.drillExtensionSpeed;
		return false;
	}

	/// <summary>
	/// Skips empty voxels by moving to the next coordinate. Returns null when the box runs out, the
	/// voxel is protected, it is not ore, or its mining tier is above the machine tier. Explosive
	/// drills get the chunk resource instead of the ore.
	/// </summary>
	public ResourceInfo TargetOre()
	{
		VoxelManager vm = VoxelManager.instance;
		Vector3Int voxCoord = currentCoordinate;
		VoxelMaterial voxelType = vm.GetVoxelType(in voxCoord);
		while (voxelType is null)
		{
			GetNextCoord();
			if (coordIndex >= maxCoordIndex)
			{
				return null;
			}
			voxCoord = currentCoordinate;
			voxelType = vm.GetVoxelType(in voxCoord);
		}

		if (!vm.CanModifyVoxelAt(in voxCoord))
		{ return null; }


		ResourceInfo info = SaveState.GetResInfoFromId(voxelType.oreTypeUniqueId);
		if (voxelType != null && voxelType.isOre && info.miningTierRequired <= myDef.machineTier)
		{
			if (myDef.usesExplosives)
			{
				return SaveState.GetResInfoFromId(voxelType.chunkTypeUniqueId);
			}

			return info;
		}
		else
		{
			return null;
		}
	}

	/// <summary>
	/// Skips empty voxels the same way TargetOre does. A successful TryDig rebuilds modified
	/// chunks, records the dig in the save, clears the voxel and moves to the next target.
	/// </summary>
	private void Dig(int numberOfChunksOverride = 0)
	{
		VoxelManager vm = VoxelManager.instance;
		//Check if voxel is still valid, if not, update position to valid one, if none found then stop & return
		Vector3Int voxCoord = currentCoordinate;
		VoxelMaterial voxelType = vm.GetVoxelType(in voxCoord);
		while (voxelType is null)
		{
			GetNextCoord();
			if (coordIndex >= maxCoordIndex)
			{
				return;
			}
			voxCoord = currentCoordinate;
			voxelType = vm.GetVoxelType(in voxCoord);
		}


		if (!vm.CanModifyVoxelAt(in voxCoord))
		{ return; }

		ResourceInfo drillTargetInfo = null;

		if (voxelType != null)
		{
			if (myDef.usesExplosives)
			{
				drillTargetInfo = SaveState.GetResInfoFromId(voxelType.chunkTypeUniqueId);
			}
			else
			{
				drillTargetInfo = SaveState.GetResInfoFromId(voxelType.oreTypeUniqueId);
			}
		}

		if (PendingVoxelChanges.instance.TryDig(in voxCoord, digPower, myDef.machineTier, out int orePerDig, myDef.usesExplosives))
		{
			// rebuild any chunks that need to be rebuilt
			vm.occlusionData.RebuildAllModifiedChunks();
			SaveState.instance.AddDigAction(voxCoord);
			vm.ModifyVoxelAt(voxCoord, null);
			GetNextCoord();
			if (drillTargetInfo != null)
			{
				if (voxelType.isOre)
				{
					PlayerQuestSystem.instance.OnVeinDepleted(drillTargetInfo);
				}
			}
		}


		if (drillTargetInfo != null && voxelType.isOre)
		{
			// Quest credit for drilling is given only when the machine has no protection status.
			if (commonInfo.protectionStatus == ProtectionStatus.None)
			{
				PlayerQuestSystem.instance.OnDrillSuccess(drillTargetInfo);
			}

			// The output amount comes from the definition's orePerDig. Explosive blasts replace it
			// with the chunk count from the upgrade tier.
			orePerDig = _myDef.runtimeSettings.orePerDig;
			if (myDef.usesExplosives && numberOfChunksOverride > 0)
			{
				orePerDig = numberOfChunksOverride;
			}

			lastOutputAmount = orePerDig;
			lastOutputResource = drillTargetInfo.uniqueId;
			ref Inventory outputInventory = ref GetOutputInventory();
			// A fuel-burning drill that mines a fuel ore puts it into its own fuel slot before its
			// output.
			if (!powerInfo.usesPowerSystem && drillTargetInfo.fuelAmount > 0)//then we want to fill up the fuel reserves of the machine first
			{
				ref Inventory fuelInventory = ref GetFuelInventory();
				var list = fuelInventory.GetResourceStacks(drillTargetInfo.uniqueId);
				if (list.Count > 0)
				{
					// Only the first matching fuel stack decides where this dig's ore goes, so
					// each dig makes a single deposit.
					foreach(var rs in list)
					{
						// Goes to fuel only while the matching stack holds fewer than 10. For
						// example, 9 goes to fuel and 10 goes to output.
						if((10 - rs.count) >= 1)
						{
							fuelInventory.AddResources(drillTargetInfo, orePerDig);
						}
						else
						{
							outputInventory.AddResources(drillTargetInfo, orePerDig);
						}
						break;
					}
				}
				else
				{
					// With no matching fuel stack, an empty fuel slot takes the ore; otherwise it
					// goes to output.
					if (fuelInventory.HasEmptySlot())
					{
						fuelInventory.AddResources(drillTargetInfo, orePerDig);
						return;
					}
					else
					{
						outputInventory.AddResources(drillTargetInfo, orePerDig);
						return;
					}
				}
			}
			else
			{
				outputInventory.AddResources(drillTargetInfo, orePerDig);
			}
		}
	}

	/// <summary>
	/// Ready when any fuel-inventory slot holds something.
	/// </summary>
	private bool ExplosivesReady()
	{
		ref Inventory fuelInv = ref GetFuelInventory();
		return GetFuelInventory().GetFirstNonEmptySlot() > -1;
	}
	/// <summary>
	/// Removes up to 999 from the first non-empty slot, which in effect takes the whole stack. The
	/// count removed then sets the blast's upgrade tier.
	/// </summary>
	private bool ConsumeExplosives(out int explosivesConsumed)
	{
		ref Inventory fuelInv = ref GetFuelInventory();

		explosivesConsumed = 0;
		int slotIndex = fuelInv.GetFirstNonEmptySlot();
		if (slotIndex > -1)
		{
			fuelInv.RemoveResourcesFromSlot(out ResourceStack resourceRemoved, slotIndex, out _, 999, true);
			if (resourceRemoved.count > 0)
			{
				explosivesConsumed = resourceRemoved.count;
				currentFuelInfo = resourceRemoved.info;
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Returns the fraction of deltaTime that fuel can cover, from 0 to 1. For example, with
	/// fuelAmount 10, multiplier 1, fuelLeft 1 and consumption rate 1, there are 10 s usable; a 0.1
	/// s tick lowers fuelLeft to 0.99 and returns 1.
	/// </summary>
	private float ConsumeFuel(float deltaTime)
	{
		if (!_myDef.runtimeSettings.usesFuel)
		{
			return 1f;
		}

		ref Inventory fuelInv = ref GetFuelInventory();

		if (currentFuelInfo == null)
		{
			int slotIndex = fuelInv.GetFirstNonEmptySlot();
			if (slotIndex < 0)
			{
				fuelLeft = 0;
				return 0f;
			}

			// Takes one new unit only when nothing is burning. That unit's info drives the burn
			// until fuelLeft runs out.
			ResourceStack resourceRemoved = fuelInv.RemoveResourcesFromSlot(slotIndex);
			if (resourceRemoved.count > 0)
			{
				currentFuelInfo = resourceRemoved.info;
				fuelLeft = 1;
			}
			else
			{
				fuelLeft = 0;
				return 0f;
			}
		}

		// Per-resource multiplier from the game state, indexed by the fuel's uniqueId.
		float multiplier = GameState.instance.fuelMultipliers[currentFuelInfo.uniqueId];
		float fuelUsable = currentFuelInfo.fuelAmount * multiplier * fuelLeft / _myDef.runtimeSettings.fuelConsumptionRate;

		if (fuelUsable >= deltaTime)
		{
			fuelLeft = fuelLeft - (deltaTime * _myDef.runtimeSettings.fuelConsumptionRate / (currentFuelInfo.fuelAmount * multiplier));
			if (fuelLeft == 0)
			{
				currentFuelInfo = null;
			}
			return 1f;
		}
		else
		{
			currentFuelInfo = null;
			fuelLeft = 0f;
			// A partly covered tick uses up the current unit and asks for the rest of the time
			// from the next unit. For example, 0.04 s usable out of 0.1 s gives 0.4, plus 0.6 ×
			// the coverage for the remaining 0.06 s. With no fuel left the result is 0.4.
			float fuelCoeff = fuelUsable / deltaTime;
			return fuelCoeff + (1 - fuelCoeff) * ConsumeFuel(deltaTime - fuelUsable);
		}
	}

	/// <summary>
	/// Gets the first spot at the middle of the forward face for this drill.
	/// (returns the middle of the front face at the current minPos)
	/// </summary>
	public Vector3Int GetForwardCenterPos()
	{
		Vector3Int firstPos = gridInfo.MinInt;
		// Only yaw values 0, 90, 180 and 270 move the position; any other value returns MinInt
		// unchanged.
		switch (gridInfo.yawRot)
		{
			case 0:
				firstPos.x += gridInfo.dims.x / 2;
				firstPos.z += gridInfo.dims.z;
				break;
			case 90:
				firstPos.x += gridInfo.dims.z;
				firstPos.z += gridInfo.dims.x / 2;
				break;
			case 180:
				firstPos.x += gridInfo.dims.x / 2;
				firstPos.z -= 1;
				break;
			case 270:
				firstPos.x -= 1;
				firstPos.z += gridInfo.dims.x / 2;
				break;
		}
		return firstPos;
	}

	/// <summary>
	/// Decodes the index with x changing fastest, then y, then depth z, and centers x on the face.
	/// For example, with dims (3,2), index 7 gives x 0, y 0 and z 1. x and z are then rotated to
	/// the drill's yaw.
	/// </summary>
	private Vector3Int GetCoordAt(int index)
	{
		Vector3Int coordinatesToCheck = GetForwardCenterPos();

		int x = (index % digDimensions.x) - (digDimensions.x / 2); //zero-centered x coordinate
		index /= digDimensions.x;
		int y = index % digDimensions.y; //y coordinate
		index /= digDimensions.y;

		//now rotate the toTry vector
		//x axis is already aligned with x, which we want to rotate around so do nothing to z
		int z = index; //z coordinate
		WELVEREL_Utils.RotateXZ(gridInfo.yawRot, ref x, ref z);


		coordinatesToCheck.x += x;
		coordinatesToCheck.y += y;
		coordinatesToCheck.z += z;

		return coordinatesToCheck;
	}

	/// <summary>
	/// Records the old target and its voxel, then steps forward until CheckVoxel accepts a
	/// coordinate. It returns early, with the status unchanged, once maxCoordIndex is reached.
	/// After that it sets the status, and a protected area overrides a power check.
	/// </summary>
	private void GetNextCoord()
	{

		VoxelManager vm = VoxelManager.instance;
		do
		{
			if (coordIndex >= maxCoordIndex)
			{ return; }

			if (coordIndex >= 0)
			{
				triedCoordinates.Add(currentCoordinate);
				triedVoxels.Add(vm.GetVoxelType(in currentCoordinate));
			}

			currentCoordinate = GetCoordAt(++coordIndex); //increment this past the end of the tried coordinates since we're trying another one
		} while (!vm.CheckVoxel(in currentCoordinate));


		invalidVoxelType = vm.CanBreakVoxel(in currentCoordinate, digPower, myDef.machineTier) ? DrillStatus.ValidTarget : DrillStatus.NotPowerfulEnough;

		if (!vm.CanModifyVoxelAt(in currentCoordinate))
		{
			invalidVoxelType = DrillStatus.ProtectedArea;
		}

		if (invalidVoxelType == DrillStatus.NotPowerfulEnough)
		{
			VoxelMaterial tarOre = vm.GetVoxelType(in currentCoordinate);

			PlayerQuestSystem.instance.OnFailToDrillMaterial(tarOre);

		}
	}

	/// <summary>
	/// Turns on only when the target is valid, power satisfaction is at least 0.25 (or the drill
	/// has fuel), the output is not full and coordinates remain.
	/// </summary>
	private bool ShouldBeOn()
	{
		if (invalidVoxelType != DrillStatus.ValidTarget)
		{
			return false;
		}
		else if (powerInfo.usesPowerSystem && powerInfo.powerSatisfaction < 0.25)
		{
			return false;
		}
		else if (!powerInfo.usesPowerSystem && !hasFuel)
		{
			return false;
		}
		else
		{
			ref Inventory oInven = ref GetOutputInventory();
			if (!oInven.IsFull() && (coordIndex < maxCoordIndex))
			{
				return true;
			}
			else
			{
				return false;
			}
		}
	}

	/// <summary>
	/// A fuel drill counts as fuelled with a partly burned unit or any stock, and lastFuel records
	/// the first stocked resource. Drills that use no fuel always count as fuelled.
	/// </summary>
	private void RefreshHasFuel()
	{
		if (_myDef.runtimeSettings.usesFuel)
		{
			Inventory fuelInv = GetFuelInventory();
			hasFuel = fuelLeft > 0 || !fuelInv.isEmpty;
			if (!fuelInv.isEmpty)
			{
				lastFuel = fuelInv.GetFirstResource().info.uniqueId;
			}
		}
		else
		{
			hasFuel = true;
		}
	}
}

public class DrillVisuals : MachineVisuals<DrillInstance, DrillDefinition>
{
	/// <summary>
	/// The drill's animated parts; Bottom, the first, is the main one that the blast clip plays on.
	/// </summary>
	public enum DrillAnims
	{
		Bottom
	}

	/// <summary>
	/// True only while the drill's current target voxel is ore.
	/// </summary>
	private bool isDiggingOre => (cachedInstance.voxTypeDiggingNow != null && cachedInstance.voxTypeDiggingNow.isOre);
    [SerializeField] private float baseScale = 0.01f;
    [SerializeField, Min(0.000000001f)] private float scaleMultiplier = 1f;
    [SerializeField] private Transform stretchXfm;
	[SerializeField] private Transform offsetXfm;
	[SerializeField] private int stretchXfmIndex, offsetXfmIndex;
	[SerializeField] private Vector3 baseOffset;
    bool wasOn = false;


	/// <summary>
	/// Sets the shaft's z scale to baseScale + stretch × scaleMultiplier and centers the shaft at
	/// half the stretch, so it grows from one end. The head moves the full stretch. For example, a
	/// stretch of 2 gives scale 2.01, shaft center 1, and head baseOffset.z + 2.
	/// </summary>
	[ContextMenu("UpdateStretchValue")]
	public void UpdateStretchValue()
	{
		Vector3 newScale = stretchXfm.localScale;
		newScale.z = baseScale + (cachedInstance.stretchAmount * scaleMultiplier);
		stretchXfm.localScale = newScale;
		Vector3 newScaleOffset = new Vector3(0, 0, cachedInstance.stretchAmount / 2f);
		stretchXfm.localPosition = newScaleOffset;
		Vector3 newDrillHeadOffset = baseOffset + new Vector3(0, 0, cachedInstance.stretchAmount);
		offsetXfm.localPosition = newDrillHeadOffset;
	}

	/// <summary>
	/// Same math as UpdateStretchValue, but written into streamed local matrices at the prefab's
	/// stored indices, with settings read from the builder prefab. Scale is set before translation
	/// on the shaft matrix.
	/// </summary>
	public static void StaticUpdateStretchValue(ref StreamedMachineData<DrillInstance, DrillDefinition> streamedData, ref DrillInstance inst, Span<Matrix4x4> dynamicLocalMatrices)
	{
		DrillVisuals casted = streamedData.type.rawBuilderPrefab as DrillVisuals;
		int strIndex = casted.stretchXfmIndex;
		int offsIndex = casted.offsetXfmIndex;
		float bs = casted.baseScale, sm = casted.scaleMultiplier;
		Vector3 boffs = casted.baseOffset;

		Vector3 newScale = WELVEREL_Utils.GetScaleFromMatrix(in dynamicLocalMatrices[strIndex]);
		newScale.z = bs + (inst.stretchAmount * sm);
		Vector3 newScaleOffset = new Vector3(0, 0, inst.stretchAmount / 2f);
		Vector3 newDrillHeadOffset = boffs + new Vector3(0, 0, inst.stretchAmount);

		WELVEREL_Utils.SetScaleMatrix(ref dynamicLocalMatrices[strIndex], in newScale);
		WELVEREL_Utils.SetTranslationMatrix(ref dynamicLocalMatrices[strIndex], in newScaleOffset);
		WELVEREL_Utils.SetTranslationMatrix(ref dynamicLocalMatrices[offsIndex], in newDrillHeadOffset);
	}

	public override bool ShouldAudioPlay()
    {
		return wasOn;
    }


	/// <summary>
	/// Clears the one-shot flags, then builds the source list with activeAudio first and miningOre
	/// second.
	/// </summary>
	public override void CopyAudio(ref MachineFMODSource[] audioSources)
	{
		List<MachineFMODSource> sources = new List<MachineFMODSource>();
		MyType.isOneShot.Clear();
		HelperAudioBuilder(sources, activeAudio, false);
		HelperAudioBuilder(sources, miningOre, false);
		audioSources = sources.ToArray();
	}



	/// <summary>
	/// Resets the on flag and both status fields, and stops the mining-ore sound at once.
	/// </summary>
	public override void HandleCleanup()
	{
		base.HandleCleanup();
		wasOn = false;
		prevMachineStatus = MachineStatus.None;
		newStatus = MachineStatus.None;
		miningOre.Destroy(FMOD.Studio.STOP_MODE.IMMEDIATE);
	}

	#region Audio
	[NonSerialized] private MachineStatus prevMachineStatus;
	[NonSerialized] private MachineStatus newStatus;
	[Header("Audio")]
	[SerializeField] private FMODAudioSource miningOre;
	#endregion
}
