/*
 * Base component for the visual of one machine port. UpdatePosition rotates and places the
 * transform from the port info and the machine's grid dimensions, and records the port. The other
 * virtual hooks are empty here for subclasses to fill, and Init starts each port in the closed
 * state.
 */
using System.Collections.Generic;
using UnityEngine;

public class PortVisuals : MonoBehaviour
{
    public PortInfo myPort;
    public int portIndex;

    protected Transform baseXfm;


    public virtual void AddStaticXfms(ref HashSet<Transform> staticXfms)
    {
    }

    public virtual void UpdatePosition(PortInfo info, Vector3Int dims)
    {
        Transform miniBeltTransform = transform;
        int yRot = info.GetRotation(dims);
        // Adds (1 - dims) * 0.5 on x and z: a 3-wide machine shifts x by (1 - 3) * 0.5 = -1, and a
        // 1-wide one not at all.
        Vector3 translation = info.GetOffset(0, dims) + new Vector3((1 - dims.x) * 0.5f, 0, (1 - dims.z) * 0.5f);

        miniBeltTransform.localRotation = Quaternion.Euler(0f, yRot, 0f);
        miniBeltTransform.localPosition = translation;

        myPort = info;
    }

    public virtual void RefreshStatus(ref GridInfo gridInfo)
    {

    }

    public virtual void RefreshStatus(AxlePortConnection newStatus)
    {

    }

    public virtual void RefreshVisuals()
    {

    }

    public virtual void DrawForGPUI(in Matrix4x4 baseMatrix)
    {

    }

    public virtual void DrawForGPUI(in Matrix4x4[] worldMatrices, in Matrix4x4 baseMatrix)
    {

    }

    public virtual void SetClosed()
    {

    }

    public virtual void Init()
    {
        SetClosed();
    }

}
