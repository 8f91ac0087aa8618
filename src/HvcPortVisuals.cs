/*
 * Tracks a port's status from the grid data and submits the port's single GPU-instanced prototype
 * for drawing. Init resolves the instancing group for the prototype. The draw overloads then
 * append a matrix for this port to that group when a group was found.
 */
using System.Collections.Generic;
using UnityEngine;

public class HvcPortVisuals : PortVisuals
{
    public GpuiPrefabSettings gpui;
    int groupId = -1;
    HVCPortStatus _curStatus;

    public override void AddStaticXfms(ref HashSet<Transform> staticXfms)
    {
        staticXfms.Add(gpui.refXfm);
    }
    /// <summary>
    /// Status is read at this port's index, and the call does nothing if the grid has fewer ports.
    /// Visuals are refreshed only when the status changed.
    /// </summary>
    public override void RefreshStatus(ref GridInfo gridInfo)
    {
        if(gridInfo.hvcPorts.Length <= portIndex) {
            return;
        }
        var newStatus = gridInfo.hvcPorts[portIndex].status;
        if(newStatus != _curStatus) {
            _curStatus = newStatus;
            RefreshVisuals();
        }
    }

    public override void RefreshVisuals() {
    }


    public override void Init()
    {
        base.Init();
        GetGroupId(gpui, out groupId);
    }
    public override void DrawForGPUI(in Matrix4x4[] worldMatrices, in Matrix4x4 baseMatrix)
    {
        // This overload skips the port when no group was resolved; with -1 the
        // index into allMeshDatas is invalid.
        if(groupId >= 0) {
            // The port's own matrix, picked by matrixIndex from the given array, is placed under
            // the base matrix.
            GPUI_Manager.instance.allMeshDatas[groupId].AppendWorldMatrix(baseMatrix * worldMatrices[gpui.matrixIndex]);
        }
    }
    public override void DrawForGPUI(in Matrix4x4 baseMatrix)
    {
        if(groupId > 0) {
            GPUI_Manager.instance.allMeshDatas[groupId].Append(gpui, baseMatrix);
        }
    }
    /// <summary>
    /// Gives -1 when the prefab or its prototype is missing; otherwise the group comes from the
    /// manager, tagged with the HvcPorts buffer type.
    /// </summary>
    void GetGroupId(GpuiPrefabSettings settings, out int groupId)
    {
        if (settings.prefab != null && settings.prefab.prefabPrototype != null)
        {
            groupId = GPUI_Manager.instance.GetGroupIdForPrototype(settings.prefab.prefabPrototype, GPUI_Manager.ClearBufferType.HvcPorts);
        }
        else
        {
            groupId = -1;
            return;
        }
    }
    public override void SetClosed()
    {
        // Closing resets the status to Available.
        this._curStatus = HVCPortStatus.Available;
        RefreshVisuals();
    }
}
