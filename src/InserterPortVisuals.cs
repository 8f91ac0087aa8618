/*
 * Tracks an inserter port's status from the grid data and draws one of three GPU-instanced
 * prototypes to match it: input, output or closed. Init resolves one instancing group per
 * prototype. Each draw call appends a matrix only to the group for the current status, so a port
 * is drawn with at most one prototype per call. The status changes either through RefreshStatus,
 * which reads the grid's port array, or through SetClosed.
 */
using System.Collections.Generic;
using UnityEngine;

public class InserterPortVisuals : PortVisuals
{
    public GameObject closedState;
    public GpuiPrefabSettings inputGpui;
    public GpuiPrefabSettings outputGpui;
    public GpuiPrefabSettings closedGpui;
    public Matrix4x4 myMat;

    int inputGroupId = -1;
    int outputGroupId = -1;
    int closedGroupId = -1;
    PortStatus _curStatus;

    public override void AddStaticXfms(ref HashSet<Transform> staticXfms)
    {
        // All three reference transforms are registered, whatever the current state.
        staticXfms.Add(inputGpui.refXfm);
        staticXfms.Add(outputGpui.refXfm);
        staticXfms.Add(closedGpui.refXfm);
    }

    public override void RefreshStatus(ref GridInfo gridInfo)
    {
        // Out-of-range indices are ignored, and visuals are refreshed only when the status
        // actually differs.
        if(gridInfo.inserterPorts.Length <= portIndex) {
            return;
        }
        var newStatus = gridInfo.inserterPorts[portIndex].status;
        if(newStatus != _curStatus) {
            _curStatus = newStatus;
            RefreshVisuals();
        }
    }

    public override void RefreshVisuals()
    {
    }

    public override void Init()
    {
        base.Init();
        GetGroupId(inputGpui, out inputGroupId);
        GetGroupId(outputGpui, out outputGroupId);
        GetGroupId(closedGpui, out closedGroupId);
    }
    public override void DrawForGPUI(in Matrix4x4[] worldMatrices, in Matrix4x4 baseMatrix)
    {
        // Picks the group for the current status and appends the base matrix combined with that
        // prototype's matrix from the array.
        switch (_curStatus) {

            case PortStatus.Input: {
                // A prototype is drawn only when its resolved group id is positive. Any other id,
                // including the -1 from GetGroupId, skips drawing.
                if(inputGroupId > 0)
                {
                    GPUI_Manager.instance.allMeshDatas[inputGroupId].AppendWorldMatrix(WELVEREL_Utils.Multiply(in baseMatrix, in worldMatrices[inputGpui.matrixIndex]));
                }
                return;
            }

            case PortStatus.Output: {
                if(outputGroupId > 0)
                {
                    GPUI_Manager.instance.allMeshDatas[outputGroupId].AppendWorldMatrix(WELVEREL_Utils.Multiply(in baseMatrix, in worldMatrices[outputGpui.matrixIndex]));
                }
                return;
            }

            case PortStatus.Closed: {
                if(closedGroupId > 0)
                {
                    GPUI_Manager.instance.allMeshDatas[closedGroupId].AppendWorldMatrix(WELVEREL_Utils.Multiply(in baseMatrix, in worldMatrices[closedGpui.matrixIndex]));
                }
                return;
            }

            // Any other status draws nothing.
            default: {
                return;
            }
        }
    }
    public override void DrawForGPUI(in Matrix4x4 baseMatrix)
    {
        // Same choice as above, but the prototype settings and base matrix go straight to Append
        // instead of a prebuilt world matrix.
        switch (_curStatus) {

            case PortStatus.Input: {
                if(inputGroupId > 0)
                {
                    GPUI_Manager.instance.allMeshDatas[inputGroupId].Append(inputGpui, baseMatrix);
                }
                return;
            }

            case PortStatus.Output: {
                if(outputGroupId > 0)
                {
                    GPUI_Manager.instance.allMeshDatas[outputGroupId].Append(outputGpui, baseMatrix);
                }
                return;
            }

            case PortStatus.Closed: {
                if(closedGroupId > 0)
                {
                    GPUI_Manager.instance.allMeshDatas[closedGroupId].Append(closedGpui, baseMatrix);
                }
                return;
            }

            default: {
                return;
            }
        }
    }
    /// <summary>
    /// Gives -1 if the prefab or prototype is missing; otherwise the group comes from the manager,
    /// tagged with the inserter-port buffer type.
    /// </summary>
    void GetGroupId(GpuiPrefabSettings settings, out int groupId)
    {
        if (settings.prefab != null && settings.prefab.prefabPrototype != null)
        {
            groupId = GPUI_Manager.instance.GetGroupIdForPrototype(settings.prefab.prefabPrototype, GPUI_Manager.ClearBufferType.InserterPorts);
        } 
        else
        {
            groupId = -1;
            return;
        }
    }
    public override void SetClosed()
    {
        // Sets the closed state directly, so the next draw uses the closed prototype.
        this._curStatus = PortStatus.Closed;
        RefreshVisuals();
    }
}
