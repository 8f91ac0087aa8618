using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of every buildable machine definition: what the builder places (its footprint, ports,
/// variations, build modes, baked visuals and hologram) and the untyped entry points through which
/// the game builds, rotates, swaps and replaces machines of any type. MachineDefinition supplies
/// the typed work behind them.
/// </summary>
public abstract class BuilderInfo : ResourceInfo
{
	/// <summary>
	/// Which of the player's builders places a definition (PlayerBuilder.GetBuilderForType).
	/// </summary>
	public enum BuilderType
	{
		MachineInstanceDefaultBuilder,
		ConveyorBuilder,
		DrillBuilder,
		HighVoltageCableBuilder,
		MassTransitBuilder,
		ResearchCoreBuilder,
		StairsBuilder,
		WaterWheelBuilder,
		PowerGeneratorBuilder,
		ExplosiveBuilder,
		StructureBuilder,
		MultiPlaceBuilder
	}

	/// <summary>
	/// How one build press places machines. Each mode but None is one bit, the same bit as in
	/// BuildModeMask, so PlayerBuilder can step through the modes a definition allows by index.
	/// </summary>
	public enum BuildMode
	{
		None = 0,
		Default = 1 << 0,
		HorizontalPlane = 1 << 1,
		HorizontalLine = 1 << 2,
		VerticalPlane = 1 << 3,
		VerticalLine = 1 << 4,
		DiagonalPlane = 1 << 5,
		DiagonalLine = 1 << 6,
		HorizontalLineForcedX = 1 << 7,
		HorizontalLineForcedZ = 1 << 8
	}

	/// <summary>
	/// The build modes a definition allows, as flags with the bits of BuildMode.
	/// </summary>
	[Flags]
	public enum BuildModeMask
	{
		None = 0,
		Default = BuildMode.Default,
		HorizontalPlane = BuildMode.HorizontalPlane,
		HorizontalLine = BuildMode.HorizontalLine,
		VerticalPlane = BuildMode.VerticalPlane,
		VerticalLine = BuildMode.VerticalLine,
		DiagonalPlane = BuildMode.DiagonalPlane,
		DiagonalLine = BuildMode.DiagonalLine,
		HorizontalLineForcedX = BuildMode.HorizontalLineForcedX,
		HorizontalLineForcedZ = BuildMode.HorizontalLineForcedZ
	}

	/// <summary>
	/// What a placed structure counts as for face snapping and quests.
	/// </summary>
	[Flags]
	public enum SnapObjectType
	{
		None = 0,
		Floor = 1 << 0,
		Stairs = 1 << 1
	}

	/// <summary>
	/// One variation of a definition: its name and icon, and what makes it available (redacted
	/// ones never are; otherwise a scan of the variation and the unlock, where asked for).
	/// </summary>
	[Serializable]
	public struct VariationInfo
	{
		public string name;
		public Sprite icon;
		public bool isRedacted;
		public bool requireScan;
		public Unlock requiredUnlock;
	}

	/// <summary>
	/// The power settings in force this game: the definition's own, overridden by the game-mode
	/// settings (InitOverrideSettings). Generators consume a negative amount.
	/// </summary>
	public struct RuntimePowerSettings
	{
		public int kWPowerConsumption;
		public bool isPowered;

		public int GetPowerConsumption()
		{
			return kWPowerConsumption;
		}
	}

	/// <summary>
	/// Which builder the definition's asset names; a conveyor definition names the ConveyorBuilder.
	/// </summary>
	[SerializeField]
	protected BuilderType _builderType = BuilderType.MachineInstanceDefaultBuilder;

	public virtual BuilderType builderType => _builderType;

	[Header("Builder")]
	public BuildModeMask buildModes = BuildModeMask.Default;

	public SnapObjectType objectType;

	public override bool buildable => true;

	/// <summary>
	/// The position of this definition among the definitions of its machine type.
	/// </summary>
	[NonSerialized]
	public int indexAmongMyType;

	/// <summary>
	/// The position of this definition among all buildable definitions (GameDefines numbers them).
	/// </summary>
	[NonSerialized]
	public int buildableUID;

	[Header("Grid")]
	public Vector3Int dimensions = Vector3Int.one;
	public int gridClearance;
	public List<PortInfo> ports = new List<PortInfo>();
	public ModifyOperationData[] voxelFootprintData = new ModifyOperationData[0];
	public VariationIndex[] voxelFootprintVariationIndices = new VariationIndex[0];
	public int maxNumOverlappingVoxels;
	public bool sinkInTerrain;
	public bool alignToTerrain;
	public bool snapToBottomWhenNoGroundBelow;
	public int snapRotationCheckOffset;
	/// <summary>
	/// Where the machine's aim point sits relative to its bottom centre, before rotation.
	/// </summary>
	public Vector3 offsetFromBottomCenter;
	public FaceSnapDataProfile faceSnapDataProfile;
	public int maxMultiplaceRange = 20;

	[Header("Machine")]
	public int machineTier;
	public List<Vector2Int> inventorySizes = new List<Vector2Int>();
	public int kWPowerConsumption;
	public bool isPowered;
	[NonSerialized]
	public RuntimePowerSettings runtimePowerSettings;
	public ReplaceGroup replaceGroup;

	[Header("Variations")]
	public VariationInfo[] variationData = new VariationInfo[0];
	[NonSerialized]
	public bool[][] lightVariationMask = new bool[0][];
	[NonSerialized]
	public bool[] colliderVariationFlags = new bool[0];

	[Header("Visuals")]
	public MachineBasedLogisticsObject rawBuilderPrefab;
	public BakedMachineData bakedData;
	public HologramPreviewData hologramData;
	public PooledBuildEffectData buildEffectData;
	public Texture2D[] crossSectionAtlas = new Texture2D[0];
	public float buildDuration = 1f;
	public float buildDurationLog = 2f;
	public float minLightDistance = 20f;
	public float maxLightDistance = 60f;
	[NonSerialized]
	public bool updatedMaterialProps;

	[Header("Audio")]
	public MachineFMODSource[] audioSources = new MachineFMODSource[0];
	[NonSerialized]
	public List<bool> isOneShot = new List<bool>();
	public float audioRange = 50f;

	public MachineBasedLogisticsObject builderPrefab => rawBuilderPrefab;

	public int numVariations => variationData == null ? 0 : variationData.Length;

	public bool hasVariations => numVariations > 0;

	public abstract MachineTypeEnum GetInstanceType();

	public abstract IMachineList GetMachineList();

	public abstract StreamedHologramData GenerateUnbuiltHologramData();

	public abstract void InitGridInfo(ref GridInfo gridInfo, int variationIndex = -1, bool initMatrices = true);

	public abstract void RotateBy(GenericMachineInstanceRef instRef, int amount);

	public abstract bool CanChangeVariant(GenericMachineInstanceRef instRef);

	public abstract void ChangeVariant(GenericMachineInstanceRef instRef, int variationIndex);

	public abstract GenericMachineInstanceRef BuildReplace(GenericMachineInstanceRef machineToReplace, BuilderInfo replacementBuilderInfo, uint replacementMachineId, int variationIndex);

	public abstract GenericMachineInstanceRef BuildGenericHelper(int rotation, Vector3Int gridMinInt, uint machineId, bool forceBuild = false, bool ignoreVoxels = false, int variationIndex = -1);

	public abstract GenericMachineInstanceRef BuildGenericInstanceFromSave(in SaveState.BuildableSaveData saveData);

	/// <summary>
	/// Whether a machine's idle sound plays only while it shows as on.
	/// </summary>
	public virtual bool ShouldTieIdleAudioWithIsOnState()
	{
		return false;
	}

	public virtual bool ShowInteractHudPrompt()
	{
		return true;
	}

	public virtual string GetInteractString()
	{
		return "Inspect";
	}

	public virtual SnapObjectType GetObjectType(int variationIndex)
	{
		return objectType;
	}

	/// <summary>
	/// Whether the definition has this variation and it is not redacted; the tech tree decides
	/// separately whether the player has it yet.
	/// </summary>
	public bool IsVariantAvailable(int variationIndex)
	{
		return variationIndex >= 0 && variationIndex < numVariations && !variationData[variationIndex].isRedacted;
	}

	public FaceSnapDataProfile GetFaceSnapDataProfile(int variationIndex)
	{
		return faceSnapDataProfile;
	}

	/// <summary>
	/// The aim-point offset turned by the footprint's yaw.
	/// </summary>
	public Vector3 GetRotatedOffsetFromBottomCenter(ref GridInfo gridInfo)
	{
		return gridInfo.Rotation * offsetFromBottomCenter;
	}

	/// <summary>
	/// The icon of a variation, or the definition's own sprite when it has none.
	/// </summary>
	public Sprite GetIcon(int variationIndex = -1)
	{
		if (variationIndex >= 0 && variationIndex < numVariations && variationData[variationIndex].icon != null)
		{
			return variationData[variationIndex].icon;
		}
		return sprite;
	}

	public string GetDisplayName(int variationIndex = -1)
	{
		if (variationIndex >= 0 && variationIndex < numVariations && !string.IsNullOrEmpty(variationData[variationIndex].name))
		{
			return variationData[variationIndex].name;
		}
		return displayName;
	}

	/// <summary>
	/// Whether the replace tool can swap this machine for another: only with a replace group.
	/// </summary>
	public bool CanBeReplaced()
	{
		return replaceGroup != null;
	}

	/// <summary>
	/// What interacting with a machine of this kind through its generic collider does. A
	/// definition with such an interaction overrides it; the others (structures, whose prompt is
	/// hidden) have none.
	/// </summary>
	public virtual void InteractAction()
	{
	}

	/// <summary>
	/// The player's builder for this definition: its own builder in the default mode, the
	/// multi-place builder in any other.
	/// </summary>
	public ProceduralBuilder GetBuilder(BuildMode mode)
	{
		BuilderType type = mode == BuildMode.Default || mode == BuildMode.None ? builderType : BuilderType.MultiPlaceBuilder;
		return Player.instance.builder.GetBuilderForType(type);
	}
}
