using UnityEngine;
using Multiplayer.Actions.NetworkActions;

public class ExplosiveBuilder : ProceduralBuilder
{
	public ExplosiveBuildInfo newBuildInfo = new ExplosiveBuildInfo();

	public override bool canRotate => false;

	public override void OnShow()
	{
		base.OnShow();
		newBuildInfo.machineType = curBuilderInfo.uniqueId;
	}

	public override void OnReset()
	{
		newBuildInfo.machineType = -1;
	}

	public override bool OnBuildPress()
	{
		if (myHolo != null && newBuildInfo.machineType != -1)
		{
			if (!Player.instance.cheats.infiniteCrafting && !Player.instance.inventory.HasResources((ResourceInfo)curBuilderInfo, currentNumUnits))
			{
				Player.instance.audio.buildError.PlayRandomClip(true);
				UIManager.instance.hud.constructableCursor.StartRecipeNameShakeAnim();
				return false;
			}

			if (myHolo.isValidBuild)
			{
				Player.instance.audio.buildClick.PlayRandomClip(true);
				return true;
			}
			Player.instance.audio.buildError.PlayRandomClip(true);
		}
		return false;
	}

	public override BuildMachineAction GenerateNetworkData()
	{
		PreBuild();
		ExplosiveBuildAction networkData = new ExplosiveBuildAction
		{
			info = (ExplosiveBuildInfo)newBuildInfo.Clone()
		};
		PostBuild();
		return networkData;
	}

	public override bool BuildFromNetworkData(NetworkBuildInfo buildInfo, bool forceBuild)
	{
		if (buildInfo is ExplosiveBuildInfo castBuildInfo)
		{
			return Build(castBuildInfo, false, forceBuild);
		}
		else
		{
			Debug.LogError($"Cannot build {buildInfo.GetType()} out of {name}");
			return false;
		}
	}

	private static bool Build(ExplosiveBuildInfo buildInfo, bool removeResources, bool forceBuild, ExplosiveVisuals logObj = null)
	{
		var explosiveDef = SaveState.GetResInfoFromId(buildInfo.machineType) as ExplosiveDefinition;

		if (explosiveDef == null)
		{
			Debug.LogError($"Invalid machine definition given: {buildInfo.machineType}=>{SaveState.GetResInfoFromId(buildInfo.machineType)}");
			return false;
		}

		if (explosiveDef.builderPrefab is not ExplosiveVisuals casted)
		{
			Debug.LogError($"Invalid visuals prefab for: {explosiveDef}=>{explosiveDef.builderPrefab}");
			return false;
		}

		var machineInstance = MachineInstanceDefaultBuilder.BuildHelper(explosiveDef, logObj, buildInfo.rotation, buildInfo.minGridPos, buildInfo.machineId, (ref ExplosiveInstance inst)=>
		{
			inst.visualPositionOffset = buildInfo.visualPositionOffset;
			inst.visualOrientation = buildInfo.visualOrientation;
			inst.blastDirection = buildInfo.blastDirection;
		}, forceBuild, true, -1);

		if (!machineInstance.IsValid())
        {
			return false;
        }

		if (buildInfo.machineId == 0)
        {
			buildInfo.machineId = machineInstance.instanceId;
        }

		if (removeResources && !Player.instance.cheats.infiniteCrafting)
        {
			Player.instance.data.inventory.TryRemoveResources(buildInfo.machineType, 1);
        }

		return true;
	}

	private void PreBuild()
	{
		newBuildInfo.machineId = 0;
	}
	private void PostBuild()
	{
		newBuildInfo = new ExplosiveBuildInfo();


		if (curBuilderInfo is ExplosiveDefinition)
		{
			newBuildInfo.machineType = curBuilderInfo.uniqueId;
		}
		else
		{
			Debug.LogError($"Invalid machine type used: {curBuilderInfo}");
			newBuildInfo.machineType = -1;
		}
	}

	public override void SetGridDimensions(Transform dimensionsBox)
	{
		if (myHolo != null)
		{
			dimensionsBox.localScale = myNewGridInfo.dims;
			dimensionsBox.position = myNewGridInfo.BottomCenter;
			dimensionsBox.rotation = Player.instance.builder.CurrentRotation;
		}
	}


	public override void OnUpdate()
	{
		if (myHolo == null || newBuildInfo.machineType == -1)
			return; //If theres no holo or no selected type somehow, never mind.

		var gridMan = GridManager.instance;
		ref GridInfo localGridInfo = ref myNewGridInfo;

		Vector3 myCenterPos = currentAimTarget;
		if (hasCastHit)
		{
			myCenterPos = WELVEREL_Utils.GetNearestWallCenter(in localGridInfo, currentAimHit.point, currentAimHit.normal);
		}

		int zeroRot = 0;
		WELVEREL_Utils.SetYawRotation(ref localGridInfo, in zeroRot);
		WELVEREL_Utils.SetBottomCenter(ref localGridInfo, in myCenterPos);

		newBuildInfo.minGridPos = localGridInfo.minPos;
		newBuildInfo.rotation = localGridInfo.yawRot;
		newBuildInfo.visualOrientation = Vector3.zero;
		newBuildInfo.visualPositionOffset = Vector3.zero;

		Quaternion newRotation = Quaternion.identity;
		if (hasCastHit)
			newRotation = Quaternion.LookRotation(currentAimHit.normal);

		Vector3 newPosition = new Vector3(float.MinValue, float.MinValue, float.MinValue);
		if (hasCastHit)
			newPosition = currentAimHit.point;

		bool isInBounds = false;
		if (hasCastHit)
		{
			newBuildInfo.visualPositionOffset = newPosition - localGridInfo.Center;
			float dotThreshold = 0.9f;
			if (WELVEREL_Utils.Dot(currentAimHit.normal, Vector3.up) > dotThreshold)
			{
				newBuildInfo.blastDirection = Vector3.down;
			}
			else if (WELVEREL_Utils.Dot(currentAimHit.normal, Vector3.down) > dotThreshold)
			{
				newBuildInfo.blastDirection = Vector3.up;
			}
			else if (WELVEREL_Utils.Dot(currentAimHit.normal, Vector3.forward) > dotThreshold)
			{
				newBuildInfo.blastDirection = Vector3.back;
			}
			else if (WELVEREL_Utils.Dot(currentAimHit.normal, Vector3.back) > dotThreshold)
			{
				newBuildInfo.blastDirection = Vector3.forward;
			}
			else if (WELVEREL_Utils.Dot(currentAimHit.normal, Vector3.right) > dotThreshold)
			{
				newBuildInfo.blastDirection = Vector3.left;
			}
			else if (WELVEREL_Utils.Dot(currentAimHit.normal, Vector3.left) > dotThreshold)
			{
				newBuildInfo.blastDirection = Vector3.right;
			}

			//offset the visuals a little bit, since that's how we're doing it atm
			newBuildInfo.visualPositionOffset.y += 0.5f;

			newBuildInfo.visualOrientation = newRotation.eulerAngles;
		}

		isInBounds = hasCastHit;

		if (hasCastHit)
		{
			Vector3Int inVoxCoord = newBuildInfo.minGridPos + WELVEREL_Utils.GetNearestVoxel(newBuildInfo.blastDirection);
			isInBounds = VoxelManager.instance.CheckVoxel(in inVoxCoord) && !GridManager.instance.CheckForMachineAt(in inVoxCoord);
		}

		if (hasCastHit)
		{
			myHolo.SetTransform(newPosition, newRotation);
		}
		else
		{
			myHolo.SetTransform(myCenterPos, GridInfo.GetRotation(zeroRot));
		}

		myHolo.isValidBuild = isInBounds && CheckBuildIsValid(ref localGridInfo);
	}

	public override bool CheckBuildIsValid(ref GridInfo gridInfo) => GridManager.instance.CheckBuildableAt(ref gridInfo, GridManager.CheckOptions.ALL);
}

[System.Serializable]
public class ExplosiveBuildInfo : SimpleBuildInfo
{

#if UNITY_EDITOR
	[Header("Custom visual parameters")]
#endif
	public Vector3 visualPositionOffset;
	public Vector3 visualOrientation;
	public Vector3 blastDirection;

	public override BuilderInfo.BuilderType builderType => BuilderInfo.BuilderType.ExplosiveBuilder;

	public override NetworkBuildInfo Clone()
	{
		return new ExplosiveBuildInfo
		{
			machineType = machineType,
			minGridPos = new Vector3Int(minGridPos.x, minGridPos.y, minGridPos.z),
			rotation = rotation,
			machineId = machineId,
			variationIndex = variationIndex,
			visualPositionOffset = visualPositionOffset,
			visualOrientation = visualOrientation,
			blastDirection = blastDirection
		};
	}

	public override string ToString()
	{
		return base.ToString() + $"ExplosiveBuildInfo: tick:{tick}, minGridPos: {minGridPos}, rotation: {rotation}, machineID: {machineId}";
	}
}
