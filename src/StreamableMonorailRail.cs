/*
 * Pooled rail preview used while placing transit cables. The two-argument RefreshWires shows a
 * straight stub between the start and first control point. The four-point version moves spline
 * control points and refreshes the Curvy generator. The Awake listener turns each generator
 * refresh into an immediate, synchronous mesh deformation. Materials come from MonorailRailPool
 * and depend on whether the placement is valid, and each refresh shows either the stub or the
 * deformed rail, never both.
 */
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Generator;
using FluffyUnderware.Curvy.Generator.Modules;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;

public class StreamableMonorailRail : MonoBehaviour
{
    public Mesh railMesh;
    public MeshFilter meshFilter;
    public MeshRenderer previewRailStub;
    public float3 meshTranslationOffset;
    public float3 meshScaleOffset = new float3(1, 1, 1);
    public Quaternion meshRotationOffset;
    public MeshRenderer railRenderer;

    public BuildVolumeSpots buildVolumeSpots;
    // The path rasterizer generator
    public BuildRasterizedPath buildPath;

    public CurvyGenerator curvyGenerator;
    public CurvySpline curvySpline;
    public CurvySplineSegment startPt, controlPtA, controlPtB, endPt;

    private int poolSize = 0;

    #region monobehaviour

    private void Awake()
    {
        // Each generator refresh rebuilds the deformed mesh at once, so the mesh follows the
        // latest spline within the same call.
        curvyGenerator.OnRefresh.AddListener((_) =>
        {
            GenerateDeformedMesh();
        });
    }

    private void OnDestroy()
    {
        // The shared mesh was created by GenerateDeformedMesh, so it is destroyed with the
        // component.
        if(meshFilter.sharedMesh != null)
        {
            Destroy(meshFilter.sharedMesh);
        }
    }

    #endregion

    void GenerateDeformedMesh()
    {
        // The input rail mesh is read through a read-only snapshot that is disposed when the
        // method returns.
        using var dataArray = Mesh.AcquireReadOnlyMeshData(railMesh);

        var inputMeshData = dataArray[0];
        var inputVertexAttributes = WELVEREL_Utils.GetVertexAttributes(railMesh);

        // This float4 matrix is an efficient version of the standard localToWorldMatrix for meshes.
        float4x4 meshLocalToWorldMatrix = float4x4.TRS(meshTranslationOffset, meshRotationOffset, meshScaleOffset);

        var outputMeshData = Mesh.AllocateWritableMeshData(1);
        // Exactly one job is scheduled and completed at once. This differs from the placed track
        // mesh, which batches its deform jobs in LateUpdate.
        DeformMeshJob.DeformMesh(inputMeshData, inputVertexAttributes, outputMeshData[0], buildPath.Path, buildVolumeSpots.SimulatedSpots.Spots.Array, buildVolumeSpots.SimulatedSpots.Count, meshLocalToWorldMatrix).Complete();

        Mesh outputMesh = new Mesh();
        outputMesh.name = "Monorail hologram";
        // The writable data is consumed into the new mesh, then bounds are recalculated from the
        // deformed vertices.
        Mesh.ApplyAndDisposeWritableMeshData(outputMeshData, outputMesh);
        outputMesh.RecalculateBounds();
        // Passing true frees the CPU-side copy after upload.
        outputMesh.UploadMeshData(true);
        // The previous preview mesh is destroyed before the new one is assigned, so repeated
        // refreshes don't pile up meshes.
        if (meshFilter.sharedMesh != null)
        {
            Destroy(meshFilter.sharedMesh);
        }
        meshFilter.sharedMesh = outputMesh;
    }

    // Single point version
    public void RefreshWires(Vector3 startPt, Vector3 controlA, bool isValid)
    {
        // The stub sits halfway between the two points and faces from start toward the control
        // point with world up.
        transform.position = WELVEREL_Utils.LerpUnclamped(startPt, controlA, 0.5f);
        transform.rotation = Quaternion.LookRotation(WELVEREL_Utils.DirectionTo(startPt, controlA), Vector3.up);
        // Only the stub is shown in this mode. The deformed rail renderer is switched off.
        railRenderer.enabled = false;
        previewRailStub.enabled = true;
        previewRailStub.sharedMaterial = isValid ? MonorailRailPool.instance.hologramRailMaterial : MonorailRailPool.instance.hologramInvalidRailMaterial;
    }

    public void RefreshWires(Vector3 startPos, Vector3 controlA, Vector3 controlB, Vector3 endPos, bool isValid, bool isHologram)
    {
        // The root is centred between start and end before the four spline points are moved.
        transform.position = WELVEREL_Utils.LerpUnclamped(startPos, endPos, 0.5f);
        startPt.transform.position = startPos;
        controlPtA.transform.position = controlA;
        controlPtB.transform.position = controlB;
        endPt.transform.position = endPos;

        //calculate the spline directions
        TransitCableInstance.SetControlPointHandles(startPos, controlA, controlB, endPos, out Vector3 start, out Vector3 controlAStart, out Vector3 controlBStart, out Vector3 controlBEnd);
        controlPtA.HandleInPosition = start;
        controlPtA.HandleOutPosition = controlAStart;
        controlPtB.HandleOutPosition = controlBEnd;
        controlPtB.HandleInPosition = controlBStart;

        startPt.transform.rotation = Quaternion.identity;
        controlPtA.transform.rotation = Quaternion.identity;
        controlPtB.transform.rotation = Quaternion.identity;
        endPt.transform.rotation = Quaternion.identity;

        // Points are dirtied and the spline refreshed before the generator. The generator refresh
        // then runs GenerateDeformedMesh through the Awake listener.
        curvySpline.SetDirty(startPt, SplineDirtyingType.OnlyApproximation);
        curvySpline.SetDirty(controlPtA, SplineDirtyingType.OnlyApproximation);
        curvySpline.SetDirty(controlPtB, SplineDirtyingType.OnlyApproximation);
        curvySpline.SetDirty(endPt, SplineDirtyingType.OnlyApproximation);

        curvySpline.Refresh();
        curvyGenerator.Refresh();

        // color
        Material m = (isValid ? MonorailRailPool.instance.hologramRailMaterial : MonorailRailPool.instance.hologramInvalidRailMaterial);
        // The deformed rail is shown and the stub hidden, which reverses the single-point mode.
        railRenderer.sharedMaterial = m;
        railRenderer.enabled = true;
        previewRailStub.enabled = false;
    }
}
