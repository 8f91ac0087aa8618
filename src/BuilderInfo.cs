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

	public virtual BuilderType builderType => BuilderType.MachineInstanceDefaultBuilder;

	[Header("Builder")]
	public BuildModeMask buildModes = BuildModeMask.Default;

	public SnapObjectType objectType;

	public override bool buildable => true;

	/// <summary>
	/// The position of this definition among the definitions of its machine type.
	/// </summary>
	[NonSerialized]
	public int indexAmongMyType;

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
		return displayName;
	}

	public virtual SnapObjectType GetObjectType(int variationIndex)
	{
		return objectType;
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
