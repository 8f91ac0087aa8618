using System.Collections.Generic;
using UnityEngine;
using FHG_Utils = RFLib.Utilities;

/// <summary>
/// An axle port also has an animation on whether it's closed or not.
/// Instead of baking into a whole bunch of separate structs, let's just pass the list of extra information we might need to pack.
/// </summary>
public class AxlePortVisuals : PortVisuals
{
    public GameObject connectedState;

    // Advantage of a hardcoded implementation is this display ALWAYS looks correct.
    // Downside is the ordering is locked in. Definitely cost-benefit here to do this.
    public GpuiPrefabSettings portGpui;
    public GpuiPrefabSettings[] extensionConnectorGpuis;

    private AxlePortStatus _curStatus;
    private int _extensionAmount;

    private int portGroupId = -1;
    private int connectorGroupId = -1;

    public override void AddStaticXfms(ref HashSet<Transform> staticXfms)
    {
        staticXfms.Add(portGpui.refXfm);
        for (int i = 0, c = extensionConnectorGpuis.Length; i < c; i++)
        {
            staticXfms.Add(extensionConnectorGpuis[i].refXfm);
        }
    }

    public override void RefreshStatus(ref GridInfo gridInfo)
    {
        // Ports whose index is outside the grid's array are left unchanged.
        if (gridInfo.axlePorts.Length <= portIndex) return;
        ref AxlePortConnection portData = ref gridInfo.axlePorts[portIndex];

        // A change of status or of extension amount triggers a refresh.
        if (portData.status != _curStatus || portData.extensionAmount != _extensionAmount)
        {
            _curStatus = portData.status;
            _extensionAmount = portData.extensionAmount;
            RefreshVisuals();
        }
    }

    public override void RefreshVisuals()
    {
        FHG_Utils.ToggleActive(connectedState, _curStatus == AxlePortStatus.Connected);
    }

    public override void Init()
    {
        base.Init();
        GetGroupId(portGpui, out portGroupId);
        // Every connector is assumed to share the first connector's group, and the array must have
        // at least one entry.
        GetGroupId(extensionConnectorGpuis[0], out connectorGroupId);
    }

    public override void DrawForGPUI(in Matrix4x4[] worldMatrices, in Matrix4x4 baseMatrix)
    {
        // Use world matrices to set desired status
        // if too slow, heavy optimization might be required
        if (portGroupId > 0)
        {
            // The world matrix is composed from the base matrix and this part's stored matrix,
            // taken from the shared array at this part's index.
            GPUI_Manager.instance.allMeshDatas[portGroupId].AppendWorldMatrix(baseMatrix * worldMatrices[portGpui.matrixIndex]);
        }
        // An extension amount of n selects connector n-1, so the amount must not exceed the
        // connector array's length.
        if (_curStatus == AxlePortStatus.Connected && _extensionAmount > 0 && connectorGroupId > 0)
        {
            // Can be optimized better as it's really only the Z values that need change.
            GPUI_Manager.instance.allMeshDatas[connectorGroupId].AppendWorldMatrix(
                baseMatrix * worldMatrices[extensionConnectorGpuis[_extensionAmount - 1].matrixIndex]
                );
        }
    }

    public override void DrawForGPUI(in Matrix4x4 baseMatrix)
    {
        if (portGroupId > 0)
        {
            GPUI_Manager.instance.allMeshDatas[portGroupId].Append(portGpui, baseMatrix);
        }
        if (_curStatus == AxlePortStatus.Connected && _extensionAmount > 0 && connectorGroupId > 0)
        {
            GPUI_Manager.instance.allMeshDatas[connectorGroupId].Append(extensionConnectorGpuis[_extensionAmount - 1], baseMatrix);
        }
    }


    void GetGroupId(GpuiPrefabSettings settings, out int groupId)
    {
        if (settings.prefab != null && settings.prefab.prefabPrototype != null)
        {
            groupId = GPUI_Manager.instance.GetGroupIdForPrototype(settings.prefab.prefabPrototype, GPUI_Manager.ClearBufferType.AxlePorts);
        } else
        {
            groupId = -1;
        }
    }

    public override void SetClosed()
    {
        // Sets the closed state directly, without reading grid data.
        _curStatus = AxlePortStatus.Closed;
        RefreshVisuals();
    }
}
