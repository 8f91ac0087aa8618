/*
 * Defines the stairs machine type and keeps the snap point list each StairsInstance tests.
 * Building refreshes the new stairs' own snap state and then the neighbouring stairs,
 * deconstruction refreshes only the neighbours, and rotation is reported to PowerState after the
 * base rotation so the conduit handling sees the new yaw.
 */
using System.Collections.Generic;

public class StairsDefinition : MachineDefinition<StairsInstance, StairsDefinition>
{
	public List<SnapPointData> snapData;

	public override MachineTypeEnum GetInstanceType()
	{
		return MachineTypeEnum.Stairs;
	}

	public override void InitInstance( ref StairsInstance newInstance )
	{
		base.InitInstance( ref newInstance );
	}

	public override void OnDeconstruct( ref StairsInstance erasedInstance )
	{
		base.OnDeconstruct( ref erasedInstance );
		erasedInstance.RefreshSnapPointsForDiagonalNeighboringStairs();
	}

	public override void RotateBy( ref StairsInstance inst, int amount )
	{
		base.RotateBy( ref inst, amount );
		PowerState powerState = PowerState.instance;
		GenericMachineInstanceRef instRef = inst.CreateGenericRef();
		powerState.HandleRotatingPowerConduitStructure( in instRef, in inst.gridInfo.yawRot );
	}

	public override void OnBuild( MachineInstanceRef<StairsInstance> instRef,
	                              in SaveState.BuildableSaveData saveData )
	{
		base.OnBuild( instRef, in saveData );
		ref StairsInstance instRefData = ref instRef.Get();
		instRefData.RefreshSnapPoints();
		instRefData.RefreshSnapPointsForDiagonalNeighboringStairs();
	}
}
