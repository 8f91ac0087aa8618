/*
 * Hologram for a high-voltage cable. It borrows a pooled StreamableHighVoltageCable to draw the
 * wires and uses the type's hologram data to place and show box previews at both ends.
 * SyncHologramTransform reads the built instance's connections and stored end point and redraws
 * the wires, while RefreshWires and SyncHologram take positions directly. AbandonHologramPreview
 * releases the pooled visual at once, or flags it when a machine instance exists so that a later
 * ActivateCableInstance can reclaim it.
 */
using UnityEngine;

public class HighVoltageCableHologramData
: StreamedHologramData
{
	public HighVoltageCableHologramData(HighVoltageCableDefinition type)
		: base(type) 
	{ 
		cableDef = type;
		// cablePrefab is null when the builder prefab is not a HighVoltageCableVisuals.
		cablePrefab = type.builderPrefab as HighVoltageCableVisuals;
	}

	public HighVoltageCableHologramData(HighVoltageCableDefinition type, IStreamedMachineInstance streamedInstanceRef, in GenericMachineInstanceRef instRef)
		: base(type, streamedInstanceRef, in instRef)
	{
		cableDef = type;
		cablePrefab = type.builderPrefab as HighVoltageCableVisuals;
	}

	public HighVoltageCableDefinition cableDef;
	public HighVoltageCableVisuals cablePrefab;
	/// <summary>
	/// Guards currentCableInstance: set when a pooled cable is taken and cleared when it is
	/// returned.
	/// </summary>
	public bool hasCableInstance;
	public StreamableHighVoltageCable currentCableInstance;
	
	/// <summary>
	/// End box placement, set by the four-point RefreshWires and by SyncHologram.
	/// </summary>
	public Vector3 endSplitterPos = Vector3.zero;
	public Matrix4x4 endSplitterTRSMatrix = Matrix4x4.identity;
	

	/// <summary>
	/// Draws the wire from the start only, and the end box preview is always hidden.
	/// </summary>
	public void RefreshWires(Vector3 startPt, Vector3 controlA, bool hasStartSplitter, MaterialType matType = MaterialType.Deconstruct)
	{
		ActivateCableInstance();
		currentCableInstance.RefreshWires(startPt, controlA, matType, true);

		// The box sits one DirectionTo step behind startPt, away from controlA, and one unit
		// lower.
		currentHologramPosition = startPt - startPt.DirectionTo(in controlA) + Vector3.down;
		currentHologramRotation = Quaternion.identity;
		currentHologramTRSMatrix = currentHologramPosition.GetTRSMatrixOptimized(Quaternion.identity);
		if (!hasHologramPreview)
			GetNewHologramPreview();
		type.hologramData.SetHvcVisibility(this, true, hasStartSplitter);
		type.hologramData.SetHvcVisibility(this, false, false);
	}

	public void RefreshWires(Vector3 startPt, Vector3 controlA, Vector3 controlB, Vector3 endPt, bool hasStartSplitter, bool hasEndSplitter, MaterialType materialType)
	{
		ActivateCableInstance();
		currentCableInstance.RefreshWires(startPt, controlA, controlB, endPt, materialType, true);

		currentHologramPosition = startPt - startPt.DirectionTo(in controlA) + Vector3.down;
		currentHologramRotation = Quaternion.identity;
		currentHologramTRSMatrix = currentHologramPosition.GetTRSMatrixOptimized(Quaternion.identity);

		// The end box is placed the same way, behind endPt and away from controlB.
		endSplitterPos = endPt - endPt.DirectionTo(in controlB) + Vector3.down;
		endSplitterTRSMatrix = endSplitterPos.GetTRSMatrixOptimized(Quaternion.identity);

		if (!hasHologramPreview)
			GetNewHologramPreview();
		type.hologramData.SetHvcEndTransform(this, endSplitterTRSMatrix);
		type.hologramData.SetHvcVisibility(this, true, hasStartSplitter);
		type.hologramData.SetHvcVisibility(this, false, hasEndSplitter);
	}
	
	/// <summary>
	/// Empty, so generic transform updates leave this hologram where the cable-specific methods put
	/// it.
	/// </summary>
	public override void SetTransform(in Vector3 position, in Quaternion rotation, bool smoothHologramFollow = false)
    {
    }

	public override void SyncHologramTransform(bool smoothTransition = false, bool updateTransform = true)
	{
		// Acts only on a default streamed cable instance with a non-negative index; otherwise
		// nothing changes.
		if (!(streamedInstanceRef is DefaultStreamedMachineInstance<HighVoltageCableInstance, HighVoltageCableDefinition> realInst)
		    || realInst.index < 0)
		{
			return;
		}

		ref var streamedData = ref realInst.GetStreamedDataRef();

		ref HighVoltageCableInstance inst = ref streamedData.myInstRef.Get();
		WELVEREL_Utils.UnsafeReadFromBytes<HighVoltageCableDefinition.HvcVisStateData>(out var visState, in streamedData.stateInfo);

		Matrix4x4 r_startSplitterTRSMatrix, r_endSplitterTRSMatrix;
		var posRound = (Vector3)inst.startConn.minSplitterPos + new Vector3(1f, 0f, 1f);
        r_startSplitterTRSMatrix = posRound.GetTranslationMatrix();
        r_endSplitterTRSMatrix = visState.endPtPos.GetTranslationMatrix();
		HighVoltageCableDefinition.NewHvcSyncHologramTransform(streamedData.hologramData, ref inst, streamedData.type, r_startSplitterTRSMatrix, r_endSplitterTRSMatrix);

		// Wires are redrawn from both ends' attach and control points with the current material,
		// and RefreshWires also moves the box previews.
		if (hasHologramPreview)
		{
			Vector3 startPt = inst.startConn.GetCableAttachPoint();
			Vector3 controlA = inst.startConn.GetControlPoint();
			Vector3 controlB = inst.endConn.GetControlPoint();
			Vector3 endPt = inst.endConn.GetCableAttachPoint();
			var materialType = currentMaterialType;
			RefreshWires(startPt, controlA, controlB, endPt, inst.hasStartSplitter, inst.hasEndSplitter, materialType);
		}
	}

	public void SyncHologram(Vector3 startPosition, Vector3 endPosition, bool hasStartSplitter, bool hasEndSplitter)
	{
		currentHologramPosition = startPosition;
		currentHologramRotation = Quaternion.identity;
		currentHologramTRSMatrix = currentHologramPosition.GetTranslationMatrix();
		endSplitterPos = endPosition;
		endSplitterTRSMatrix = endSplitterPos.GetTranslationMatrix();

		//custom preview visuals
		if (!hasHologramPreview)
		{
			GetNewHologramPreview();
		}
		type.hologramData.SetHvcEndTransform(this, endSplitterTRSMatrix);
		type.hologramData.SetHvcVisibility(this, true, hasStartSplitter);
		type.hologramData.SetHvcVisibility(this, false, hasEndSplitter);
	} 

	public override void AbandonHologramPreview(bool immediatelyRecycle = false)
	{
		base.AbandonHologramPreview(immediatelyRecycle);
		// With a machine instance, the cable visual is only flagged for recycling and kept;
		// without one, it goes back to the pool immediately.
		if (hasCableInstance)
		{
			//can only spawn the other preview if the instance hasn't been spawned/we haven't spawned our corresponding instance.
			if (hasMachineInstance)
			{
				HighVoltageCablePool.instance.FlagForRecycle(this);
				return;
			}
			else
				RecycleCableInstance();
		}
	} 

	/// <summary>
	/// Does nothing when no pooled cable is held.
	/// </summary>
	public void RecycleCableInstance()
	{
		if (hasCableInstance)
		{
			HighVoltageCablePool.instance.RecycleInstance(currentCableInstance);
			hasCableInstance = false;
		}
	}

	public void ActivateCableInstance()
	{
		var pool = HighVoltageCablePool.instance;
		if (!hasCableInstance)
		{
			currentCableInstance = pool.highVoltageCablePool.InstantiateObject().GetComponent<StreamableHighVoltageCable>();
			hasCableInstance = true;
		}
		else if (hasMachineInstance)
		{
			// A held cable on a hologram with a machine instance may already be flagged for
			// recycling; removing its id from flaggedHolograms keeps it in use.
			pool.flaggedHolograms.Remove(instanceRef._instanceId);
		}
	}

	public void SetAttachPointA(Vector3 pos)
	{
		
	}

	public void SetAttachPointB(Vector3 pos)
	{
	}
}
