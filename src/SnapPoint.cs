/*
 * SnapPoint marks a spot that can be snapped to relative to a target object, and can turn its
 * colliders off when that spot is occupied. CopyToData turns its editor settings into a
 * SnapPointData entry: rounded position and yaw, box collider extents, its own transform matrix
 * and a layer enum. SnapPointData then computes world positions from a machine's grid info without
 * needing the GameObject.
 */
using System;
using UnityEngine;

public class SnapPoint : MonoBehaviour {
    public Vector3 snapToLocalPos;
    public float snapToLocalYawRot;
    public MachineBasedLogisticsObject snapToTarget;
    public Collider[] colliders;
    public bool useSnapRotation = true;
    [SnapLayer] public string snapLayer;
    private bool isEnabled = true;

    public void CopyToData(System.Collections.Generic.List<SnapPointData> dataList) {
      
        SnapPointData curData = new SnapPointData();
        // The index is the list count before adding, so it matches the entry's position in a list
        // built only by this method.
        curData.index = dataList.Count;
        // Position and yaw are rounded to whole numbers; for example, a local x of 1.6 becomes 2.
        curData.snapToLocalPos = new Vector3Int(WELVEREL_Utils.RoundToInt(this.snapToLocalPos.x), 
                                                WELVEREL_Utils.RoundToInt(this.snapToLocalPos.y), 
                                                WELVEREL_Utils.RoundToInt(this.snapToLocalPos.z));
        curData.snapToLocalYawRot = WELVEREL_Utils.RoundToInt(this.snapToLocalYawRot) ;
        curData.offset = this.transform.localToWorldMatrix;

        // Only the first collider is read, and it must be a BoxCollider; otherwise the box fields
        // keep their defaults.
        if (this.colliders[0] is BoxCollider box)
        {
            curData.boxSize = box.size;
            curData.boxCenter = box.center;
        }
        else
        {
            Debug.LogError($"Didn't know how to handle collider type '{this.colliders[0]}'", colliders[0]);
        }

        // These strings match the LAYER_ constants on SnapPointData. An unknown string logs an
        // error and leaves snapLayer at Floor, the enum's default.
        if (this.snapLayer == "Floor")
        {
            curData.snapLayer = SnapPointData.SnapLayers.Floor;
        }
        else if (this.snapLayer == "Stairs")
        {
            curData.snapLayer = SnapPointData.SnapLayers.Stairs;
        }
        else if (this.snapLayer == "Stair to Floor")
        {
            curData.snapLayer = SnapPointData.SnapLayers.StairsToFloors;
        }
        else
        {
            Debug.LogError("Didn't know how to handle layer type '" + this.snapLayer + "'");
        }
        dataList.Add(curData);

    }

    public Vector3 GetSnapToWorldPosition()
    {
        if (snapToTarget != null) {
            return snapToTarget.transform.TransformPoint(snapToLocalPos);
        } else {
            // With no target the result is the world origin, not this object's position.
            return Vector3.zero;
        }
    }

    public float GetSnapToWorldYawRotation()
    {
        if (snapToTarget != null) {
            if (snapToTarget.MyGenericInstRef.IsValid()) {
                // Adding 720 keeps the sum non-negative before the modulo. For example, a grid yaw
                // of 90 and a local yaw of -180 give 630 % 360 = 270.
                return (snapToTarget.MyGenericInstRef.GetGridInfo().YawRotation + snapToLocalYawRot + 720) % 360;
            } else {
                // Without a valid instance the local yaw is returned as it is, not wrapped into
                // 0..360.
                return snapToLocalYawRot;
            }
        } else {
            return snapToLocalYawRot;
        }
    }

    public void Reassemble() {
        var pos = WELVEREL_Utils.GetVoxel(GetSnapToWorldPosition() + Vector3.up*0.01f);
        // Colliders stay on only when neither a machine nor a voxel is found at the voxel for a
        // point 0.01 above the snap position.
        this.SetEnabled(!GridManager.instance.CheckForMachineAt(pos) && !VoxelManager.instance.CheckVoxel(pos));
    } 

    public void SetEnabled(bool turnOn) {
        // isEnabled starts true, so colliders turned off elsewhere are not turned back on by
        // SetEnabled(true) until a false call comes first.
        if (this.isEnabled != turnOn) {
            for (int i = 0; i < this.colliders.Length; i++){
                this.colliders[i].enabled = turnOn;  
            }
            this.isEnabled = turnOn;
        }
    }

}

public class SnapLayerAttribute : PropertyAttribute {
    public SnapLayerAttribute() { }
}

[System.Serializable]
public class SnapPointData {
    public const string LAYER_FLOOR = "Floor";
    public const string LAYER_STAIRS = "Stairs";
    public const string LAYER_STAIR_TO_FLOOR = "Stair to Floor";
    public SnapPointData.SnapLayers snapLayer;

    public enum SnapLayers {
        Floor,
        Stairs,
        StairsToFloors
    }

    public Vector3Int snapToLocalPos;
    public Vector3 boxCenter;
    public Vector3 boxSize;
    public int snapToLocalYawRot;
    public int index;
    public Matrix4x4 offset;

    public Vector3 GetSnapToWorldPosition(in GenericMachineInstanceRef instRef)
    {
        // Moves the integer local position by the machine's root matrix and reads back the
        // translation.
        var machineRootMat = instRef.GetGridInfo().ComputeRootMatrix();
        return WELVEREL_Utils.GetPositionFast(machineRootMat * WELVEREL_Utils.GetTranslationMatrix(snapToLocalPos));
    }
    public Vector3 GetSnapToWorldPosition(in GridInfo gridInfo)
    {
        var machineRootMat = gridInfo.ComputeRootMatrix();
        return WELVEREL_Utils.GetPositionFast(machineRootMat * WELVEREL_Utils.GetTranslationMatrix(snapToLocalPos));
    }

    public Vector3 GetWorldPos(in GridInfo gridInfo)
    {
        // Uses the snap point's stored transform matrix, not its snap-to position.
        return WELVEREL_Utils.GetPositionFast(gridInfo.ComputeRootMatrix() * this.offset);
    }
}
