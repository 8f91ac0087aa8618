/*
 * Defines how structures act as machines and provides the list type that simulates and renders
 * them. StructureDefinition builds a StructureMachineList and writes a saved variation index into
 * the material properties on stream-in. It passes the new yaw to the power state after a rotation,
 * and it saves and loads the variation index as JSON. StructureMachineList precomputes
 * per-variation collider and light masks on Init and uses the collider flags when adding
 * colliders. It refreshes power only for flagged active instances and copies the power network
 * states on full-mesh updates, so each instance's shader state shows whether its network is
 * powered.
 */
using System;
using System.Collections.Generic;
using NaughtyAttributes;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.ParticleSystemJobs;
using Unity.Collections.LowLevel.Unsafe;
using static GPUI_Manager;
using PropStreaming;

public class StructureDefinition : MachineDefinition<StructureInstance, StructureDefinition>
{
	public bool isPowerConduit = true;
	public override MachineTypeEnum GetInstanceType()
	{
		return MachineTypeEnum.Structure;
	}

	public override MachineInstanceList<StructureInstance, StructureDefinition> GenerateMachineList()
	{
		var list = new StructureMachineList();
		list.Init(this);
		return list;
	}

	public override void OnStreamIn(ref StreamedMachineData<StructureInstance, StructureDefinition> streamedData,
		ref StructureInstance inst)
	{
		base.OnStreamIn(ref streamedData, ref inst);

		// Index 0 leaves the values the base wrote; only a positive variation index goes into the
		// z channel of both material property states.
		if (inst.commonInfo.variationIndex > 0)
		{
			streamedData.commonData.materialPropState.z = inst.commonInfo.variationIndex;
			streamedData.commonData.overrideMaterialPropState.z = inst.commonInfo.variationIndex;
		}
	}

	public override void RotateBy(ref StructureInstance inst, int amount)
	{
		base.RotateBy(ref inst, amount);
		
		// Runs after base.RotateBy so the yaw passed to the power state is the rotated one.
		var powerMan = PowerState.instance;
		var powerRef = inst.CreateGenericRef();
		powerMan.HandleRotatingPowerConduitStructure(powerRef, inst.gridInfo.yawRot);
	}

	public override string GetInteractString()
	{
		return ""; // No interact for structures
	}

	public override bool ShowInteractHudPrompt()
	{
		return false;
	}

	public override void SaveStateData(ref StructureInstance inst, ref SaveState.BuildableSaveData saveData)
	{
		base.SaveStateData(ref inst, ref saveData);

		var structureSaveData = new ExtraStructureSaveData()
		{
			variationIndex = inst.commonInfo.variationIndex
		};

		// The variation index is the only extra state, and this assignment replaces any stateJson
		// value already in saveData.
		saveData.stateJson = JsonUtility.ToJson(structureSaveData);
	}

	public override void LoadStateData(ref StructureInstance inst, in SaveState.BuildableSaveData saveData)
	{
		base.LoadStateData(ref inst, saveData);

		var structSaveData = JsonUtility.FromJson<ExtraStructureSaveData>(saveData.stateJson);

		// A null parse result leaves the instance exactly as the base load set it.
		if (structSaveData != null)
		{
			inst.commonInfo.variationIndex = structSaveData.variationIndex;

			// Definitions without variations keep the saved index unchecked.
			if (inst.myDef.hasVariations)
			{
				// Out-of-range indices fall back to 0, but only those past the top are logged.
				// Example: with numVariations 3, a saved 5 is logged and reset, while a saved -1
				// is reset silently.
				if (structSaveData.variationIndex < 0 || structSaveData.variationIndex >= inst.myDef.numVariations)
				{
					if (structSaveData.variationIndex >= inst.myDef.numVariations)
					{
						Debug.LogError(
							$"Loading {inst.commonInfo.CreateGenericRef()} ({inst._myDef.rawName}) with invalid variation {structSaveData.variationIndex}/{inst.commonInfo.variationIndex}");
					}

					inst.commonInfo.variationIndex = 0;
				}
			}
		}
	}

	/// <summary>
	/// The state is loaded first so that the variation index is known before the grid info gets its
	/// yaw, position, variation and voxel footprint.
	/// </summary>
	public override GenericMachineInstanceRef BuildGenericInstanceFromSave(in SaveState.BuildableSaveData saveData)
	{
		var inst = CreateBaseInstance();;
		
		LoadStateData(ref inst, saveData);

		ref var gridInfo = ref inst.GetGridInfo();
		WELVEREL_Utils.SetYawRotation(ref gridInfo, saveData.gridYaw);
		gridInfo.SetTransformData((Vector3Int)saveData.gridMin);
		gridInfo.SetVariationIndex(inst.commonInfo.variationIndex);
		gridInfo.ApplyVoxelFootprint(inst.myDef, inst.commonInfo.variationIndex);
		
		GenericMachineInstanceRef machineRef;
		// A multiplayer client reuses an instance already registered under the saved uid; in every
		// other case a new typed instance is built from the prepared one.
		if (!FactorySimManager.instance.isMultiplayerClient || !MachineManager.instance.GetGenericRefFromId(saveData.uid, out machineRef))
		{
			machineRef = BuildTypedInstance(ref inst, true, saveData).AsGeneric();
		}
		
		return machineRef;
	}

	[Serializable]
	private class ExtraStructureSaveData
	{
		public int variationIndex;
	}
}

[Serializable]
public class StructureMachineList : MachineInstanceList<StructureInstance, StructureDefinition>
{
	/// <summary>
	/// Local copy of PowerState.networkStates, indexed by power network id. RunLocalUpdates
	/// refreshes it and UpdateGpuiFunction reads it. It starts empty.
	/// </summary>
	private bool[] networkStates = new bool[0];

	public override void Init(StructureDefinition machineDef)
	{
		base.Init(machineDef);

		// Each definition in allMyResTypes gets its collider and light masks computed once, here.
		foreach (var def in allMyResTypes)
		{
			ComputeVariationColliderFlags(def);
			ComputeVariationLightMasks(def);
		}
	}

	/// <summary>
	/// Copies this instance's slice of colliderVariationFlags into the collider mask. Example: with
	/// 4 baked colliders and variation 2, baseIdx is 8 and flags 8 to 11 are used. Without
	/// variations, baseIdx is 0. This relies on ComputeVariationColliderFlags having filled the
	/// array for the definition.
	/// </summary>
	protected override unsafe void AddCollider(int addedColliderIndex, Span<Matrix4x4> worldMatrices)
	{
		var colliderMask = new NativeList<bool>(Allocator.Temp);
		ref var curInstance = ref myArray[addedColliderIndex];
		var curDef = curInstance._myDef;
		var numColliders = curDef.bakedData.colliderData.Length;
		var baseIdx = curDef.hasVariations ? curInstance.commonInfo.variationIndex * numColliders : 0;
		// Pinning the managed array gives a pointer from which numColliders flags are copied into
		// the temporary NativeList.
		fixed (bool* arr = &curDef.colliderVariationFlags[baseIdx])
		{
			colliderMask.AddRange(arr, numColliders);
		}

		MachineColliderManager.AddCollider<StructureInstance, StructureDefinition>(addedColliderIndex, ref myArray,
			ref visualsList, ref visualsIndexMapping, colliderMask, useColliderAllowFlags: true,
			worldMatrices: worldMatrices);
	}

	/// <summary>
	/// Builds a flat array laid out by variation: entry varIdx*colliderCount+i tells whether
	/// collider i is enabled in variation varIdx. Every entry starts true, so without variations
	/// all colliders stay on. When the baked data or prefab is missing, the flags are left
	/// untouched.
	/// </summary>
	private void ComputeVariationColliderFlags(StructureDefinition machineDef)
	{
		if (machineDef.bakedData == null || machineDef.builderPrefab == null)
		{
			return;
		}

		var colliderCount = machineDef.bakedData.colliderData.Length;
		var totalCount = machineDef.hasVariations ? machineDef.numVariations * colliderCount : colliderCount;
		machineDef.colliderVariationFlags = new bool[totalCount];
		Array.Fill(machineDef.colliderVariationFlags, true);

		if (machineDef.hasVariations)
		{
			var colliderVariations = machineDef.builderPrefab._colliderVariationAssignment;
			if (colliderVariations.Length != colliderCount)
			{
				Debug.LogError($"Mismatched collider variation counts for {machineDef.name} {colliderVariations.Length}/{colliderCount}",
					machineDef);
			}

			for (var varIdx = 0; varIdx < machineDef.numVariations; varIdx++)
			{
				// Variation varIdx maps to bit varIdx of VariationIndex. A collider is on when it
				// is assigned Everything or its flags include that bit; for example, an assignment
				// with bits 0 and 2 enables the collider in variations 0 and 2.
				var curFlag = (VariationIndex)(1 << varIdx);
				var offset = colliderCount * varIdx;
				for (var i = 0; i < colliderCount; i++)
				{
					// When the prefab lists fewer assignments than there are baked colliders, each
					// extra collider is logged and stays enabled.
					if (i >= colliderVariations.Length)
					{
						Debug.LogError(
							$"{i}/{colliderVariations.Length} for {machineDef} with {colliderCount}", machineDef);
					}
					else
					{
						var val = colliderVariations[i] == VariationIndex.Everything ||
						          colliderVariations[i].HasFlag(curFlag);
						machineDef.colliderVariationFlags[i + offset] = val;
					}
				}
			}
		}
	}

	/// <summary>
	/// Produces one bool array per variation, with one entry per light assignment on the prefab.
	/// The rule is the same bit test as for colliders. With no prefab the entries stay null.
	/// </summary>
	private void ComputeVariationLightMasks(BuilderInfo machineDef)
	{
		machineDef.lightVariationMask = new bool[machineDef.numVariations][];
		for (var i = 0; i < machineDef.numVariations; i++)
		{
			if (machineDef.builderPrefab == null)
			{
				continue;
			}
			var flag = (VariationIndex)(1 << i);
			var list = new List<bool>();
			for (var j = 0; j < machineDef.builderPrefab._lightVariationAssignment.Count; j++)
			{
				var val = machineDef.builderPrefab._lightVariationAssignment[j] == VariationIndex.Everything ||
				          machineDef.builderPrefab._lightVariationAssignment[j].HasFlag(flag);
				list.Add(val);
			}

			machineDef.lightVariationMask[i] = list.ToArray();
		}

		// Without variations, the per-variation arrays are replaced by a single empty mask.
		if (!machineDef.hasVariations)
		{
			machineDef.lightVariationMask = new bool[][] { new bool[0] };
		}
	}

	protected override unsafe void RunLocalUpdates(float dt, ref VisibilityData changedIndices,
		ref LocalMatrixUpdateData localMatrixUpdateData)
	{
		// Network states are copied only on full-mesh updates, and before the base update runs the
		// per-instance GPUI functions that read them.
		if ((localMatrixUpdateData.UpdateMode & GPUI_Manager.MachineGpuiUpdateType.AllMeshes) > 0)
		{
			WELVEREL_Utils.CopySimpleStructArray(ref networkStates, PowerState.networkStates);
		}
		
		base.RunLocalUpdates(dt, ref changedIndices, ref localMatrixUpdateData);
	}

	public override void UpdateAll(bool shouldElapseTime, bool isRefresh)
	{
		// Nothing runs unless time elapses or a refresh is requested.
		if (!shouldElapseTime && !isRefresh)
		{
			return;
		}

		UpdatePlayerPos();

		for (var i = 0; i < curCount; i++)
		{
			ref var curInst = ref myArray[i];
			// Only active instances flagged to refresh their power network are updated; the rest
			// are skipped.
			if (!curInst.powerInfo.shouldRefreshPowerNetwork || !IsActive[i])
			{
				continue;
			}
			
			UpdatePowerStatus(ref curInst);
		}
	}

	protected override void CopyTo(MachineInstanceList<StructureInstance, StructureDefinition> newList,
		bool keepVisualsData)
	{
		base.CopyTo(newList, keepVisualsData);
		
		if (newList is StructureMachineList newStructMachineList)
		{
			// The new list also gets the network states, so it can render power state before its
			// next refresh.
			WELVEREL_Utils.CopySimpleStructArray(ref newStructMachineList.networkStates, networkStates);
		}
	}

	public override unsafe void UpdateGpuiFunction(ref StructureInstance curInst,
		ref StreamedMachineData<StructureInstance, StructureDefinition> visData, GPUI_Manager gpuiMan, float dt,
		MachineGpuiUpdateType updateMode, Span<Matrix4x4> localDynamicMatrices)
	{
		if ((updateMode & MachineGpuiUpdateType.AllMeshes) > 0)
		{
			// x is 1 only when the instance is on a network (id of 0 or more) whose state is true;
			// an id of -1 or an unpowered network gives 0. The override state mirrors it.
			visData.commonData.materialPropState.x = curInst.powerInfo.powerNetwork >= 0 &&
			                                         networkStates[curInst.powerInfo.powerNetwork]
				? 1
				: 0;
			visData.commonData.overrideMaterialPropState.x = visData.commonData.materialPropState.x;
		}
	}

	public override unsafe void UpdateGpuiFunctionWorldMatrices(ref StructureInstance curInst,
		ref StreamedMachineData<StructureInstance, StructureDefinition> visData, GPUI_Manager gpuiMan,
		MachineGpuiUpdateType updateMode,
		Span<Matrix4x4> worldMatrices)
	{
		// Lights update only when GPUI meshes are shown and baked light data exists. The lights
		// must also be all static, or the instance must not be building and must have the FX
		// on-state bit set. Squared player distance is refreshed only when Unity lights are
		// present.
		if (visData.commonData.showGPUIMeshes && curInst.myDef.bakedData.hasLightData)
		{
			if (curInst.myDef.bakedData.allLightsStaticParams ||
			    (!visData.commonData.isBuilding && (visData.commonData.isOnState & MachineIsOnState.FX) != 0))
			{
				if (curInst.myDef.bakedData.hasUnityLights)
				{
					visData.commonData.curPlayerSqrDist = curInst.gridInfo.GetSqrDistToPos(playerPos);
				}

				var updateType = updateMode;
				var machineType = typeEnum;
				var curRef = curInst.commonInfo.CreateGenericRef();
				MachineLightManager.UpdateMachineLightsWithVariations(updateType, machineType, curRef,
					curInst.myDef, worldMatrices, ref visData);
			}
		}
	}
}
