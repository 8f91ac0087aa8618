/*
 * Native arrays passed by ref to the matrix and GPU scheduling methods of IMachineList. They hold
 * the indices to update, per-index mesh and collider flags, the visual data index map, per-type
 * matrix data and counts, and the update and clear modes.
 */
using UnityEngine;
using Unity.Collections;

public struct LocalMatrixUpdateData
{
    public NativeArray<int> IndicesToUpdate;
    public NativeArray<bool> IsMeshVisible;
    public NativeArray<bool> ShouldAddCollider;
    public NativeArray<int> IndexToVisualDataIndex;
    public NativeArray<StreamedMatrixData> ResourceMatrixData;
    public NativeArray<int> TotalCountByType;
    public GPUI_Manager.MachineGpuiUpdateType UpdateMode;
    public GPUI_Manager.MachineGpuiUpdateType ClearMode;
}
