/*
 * A pooled cable object that lays a Curvy spline between attach and control points and deforms
 * cableMesh along the generated path into a new Mesh each time the generator refreshes. One
 * RefreshWires overload shows only the start plug. The other places all four spline points, sets
 * their handles through SetControlPointHandles, and shows both plugs and the cable body with
 * materials from HighVoltageCablePool. Each generated mesh is destroyed when it is replaced or
 * when the object is destroyed.
 */
using System;
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Generator;
using FluffyUnderware.Curvy.Generator.Modules;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;
using Quaternion = UnityEngine.Quaternion;
using Vector3 = UnityEngine.Vector3;

public class StreamableHighVoltageCable : MonoBehaviour
{
    public Mesh cableMesh;
    public MeshFilter meshFilter;
    public MeshRenderer deformedMeshRenderer;
    public BuildVolumeSpots buildVolumeSpots;
    public BuildRasterizedPath buildPath;

    public float3 meshTranslationOffset;
    public Quaternion meshRotationOffset;
    public float3 meshScaleOffset = new(1f);
    public MeshRenderer startPlug;
    public MeshRenderer endPlug;
    public Collider startPlugCollider;
    public Collider endPlugCollider;


    public CurvyGenerator curvyGenerator;
    public CurvySpline curvySpline;

    public CurvySplineSegment startPt;
    public CurvySplineSegment controlPtA;
    public CurvySplineSegment controlPtB;
    public CurvySplineSegment endPt;

    private int poolSize;
    public const float BEZIER_CONSTANT_SMALL = 0.2f;
    public const float BEZIER_CONSTANT_BIG = 2.0f;

    void Awake()
    {
        // Every generator refresh rebuilds the deformed mesh, so each curvyGenerator.Refresh in
        // RefreshWires leads to a new mesh.
        curvyGenerator.OnRefresh.AddListener(_ => GenerateDeformedMesh());
    }

    void OnDestroy()
    {
        // release the mesh we created
        if (meshFilter.sharedMesh != null)
        {
            Destroy(meshFilter.sharedMesh);
        }
    }

    void GenerateDeformedMesh()
    {
        // read the original mesh in
        using var meshDataArray = Mesh.AcquireReadOnlyMeshData(cableMesh);

        // The using declaration disposes the read-only data when the method returns; only the
        // first mesh is read.
        var data = meshDataArray[0];

        var vertexAttributes = WELVEREL_Utils.GetVertexAttributes(cableMesh);
        // The offsets are combined into one matrix that the job applies to the vertices.
        var localToWorld = float4x4.TRS(meshTranslationOffset, meshRotationOffset, meshScaleOffset);
        // allocate a writable mesh that we'll populate
        var meshDataArrayDeformed = Mesh.AllocateWritableMeshData(1);
        var job = DeformMeshJob.DeformMesh(data, vertexAttributes, meshDataArrayDeformed[0],
            buildPath.Path, buildVolumeSpots.SimulatedSpots.Spots.Array, buildVolumeSpots.SimulatedSpots.Count, localToWorld);
        // Complete blocks until the job finishes, so the writable data is filled before it is
        // applied below.
        job.Complete();

        var mesh = new Mesh { name = "High voltage cable hologram" };

        // copy our deformed mesh data to the mesh, specify MeshUpdateFlags for better performance
        Mesh.ApplyAndDisposeWritableMeshData(meshDataArrayDeformed, mesh, MeshUpdateFlags.Default);
        mesh.RecalculateBounds();
        // Passing true frees the CPU-side copy, so the mesh can no longer be read from script.
        mesh.UploadMeshData(true);
        
        // release the last mesh if a new one was created previously
        if (meshFilter.sharedMesh != null)
        {
            // Freeing the previous mesh before assigning leaves one generated mesh per object.
            Destroy(meshFilter.sharedMesh);
        }
        
        meshFilter.sharedMesh = mesh;
    }

    /// <summary>
    /// Shows only the start plug, pointing at controlA. Spline points are not moved here, and the
    /// cable body and both colliders are turned off.
    /// </summary>
    public void RefreshWires(Vector3 startPt, Vector3 controlA, StreamedHologramData.MaterialType materialType, bool isHologram)
    {
        // set the transform of the cable gameobject to just be between the two nodes
        transform.position = WELVEREL_Utils.LerpUnclamped(startPt, controlA, 0.5f);

        startPlug.transform.position = startPt;
        startPlug.transform.rotation = Quaternion.LookRotation(
            WELVEREL_Utils.DirectionTo(startPt, controlA), Vector3.up);

        // refresh the layout of the cable
        curvySpline.Refresh();
        curvyGenerator.Refresh(false);
        
        startPlug.enabled = true;
        endPlug.enabled = false;
        deformedMeshRenderer.enabled = false;
        startPlugCollider.enabled = false;
        endPlugCollider.enabled = false;
        var mats = startPlug.sharedMaterials;
        // The cable material is not needed because the body stays hidden.
        HighVoltageCablePool.instance.SetMats(materialType, ref mats);
        startPlug.sharedMaterials = mats;
    }

    public void RefreshWires(Vector3 startPt, Vector3 controlA, Vector3 controlB, Vector3 endPt, StreamedHologramData.MaterialType materialType, bool isHologram)
    {
        //set the transform of the cable to just be in the center
        transform.position = WELVEREL_Utils.LerpUnclamped(startPt, endPt, 0.5f);
        
        //rotate the plugs to point at the control points
        startPlug.transform.position = startPt;
        startPlug.transform.rotation = Quaternion.LookRotation(
            WELVEREL_Utils.DirectionTo(startPt, controlA), Vector3.up);

        endPlug.transform.position = endPt;
        endPlug.transform.rotation = Quaternion.LookRotation(
            WELVEREL_Utils.DirectionTo(endPt, controlB), Vector3.up);
        
        //move the points to be on the center
        this.startPt.transform.position = startPt;
        this.controlPtA.transform.position = controlA;
        this.controlPtB.transform.position = controlB;
        this.endPt.transform.position = endPt;

        Vector3 startPtControlHandleIn;
        Vector3 startPtControlHandleOut;
        Vector3 endPtControlHandleIn;
        Vector3 endPtControlHandleOut;

        // Handle positions come from the spacing rules in SetControlPointHandles.
        SetControlPointHandles(startPt, controlA, controlB, endPt, out startPtControlHandleIn, out startPtControlHandleOut, out endPtControlHandleIn, out endPtControlHandleOut);

        controlPtA.HandleInPosition = startPtControlHandleIn;
        controlPtA.HandleOutPosition = startPtControlHandleOut;
        controlPtB.HandleOutPosition = endPtControlHandleOut;
        controlPtB.HandleInPosition = endPtControlHandleIn;
        
        // remove any rotation done, since for local space, we want the same rotation
        this.startPt.transform.rotation = Quaternion.identity;
        controlPtA.transform.rotation = Quaternion.identity;
        controlPtB.transform.rotation = Quaternion.identity;
        this.endPt.transform.rotation = Quaternion.identity;

        // make sure everything is set and refresh the spline
        curvySpline.SetDirty(this.startPt, SplineDirtyingType.OnlyApproximation);
        curvySpline.SetDirty(controlPtA, SplineDirtyingType.OnlyApproximation);
        curvySpline.SetDirty(controlPtB, SplineDirtyingType.OnlyApproximation);
        curvySpline.SetDirty(this.endPt, SplineDirtyingType.OnlyApproximation);
        curvySpline.Refresh();
        curvyGenerator.Refresh(false);
        // Plug colliders are on only for a built cable, not for a hologram.
        startPlugCollider.enabled = !isHologram;
        endPlugCollider.enabled = !isHologram;

        startPlug.enabled = true;
        endPlug.enabled = true;
        var mats = startPlug.sharedMaterials;
        HighVoltageCablePool.instance.SetMats(materialType, ref mats, out Material bakedMaterial);
        startPlug.sharedMaterials = mats;
        endPlug.sharedMaterials = mats;
        // The last slot is changed only after the plugs are given the array, so only the cable
        // body gets the cable material; None has one slot, so there the body uses only the
        // cable material.
        mats[^1] = bakedMaterial;
        deformedMeshRenderer.enabled = true;
        deformedMeshRenderer.sharedMaterials = mats;
    }


    /// <summary>
    /// Sets handles from the attach-to-control directions. The attach-side handles lie 0.2 along
    /// the direction when the attach-to-control distance is over 0.4, otherwise at half that
    /// distance. The control-side handles lie 2.0 beyond each control point when the control points
    /// are over 4 apart, otherwise at half their distance, and both continue their own
    /// attach-to-control direction.
    /// </summary>
    public static void SetControlPointHandles(in Vector3 attachPointA, in Vector3 controlPointA, in Vector3 controlPointB, in Vector3 attachPointB, out Vector3 controlAIn, 
        out Vector3 controlAOut, out Vector3 controlBIn, out Vector3 controlBOut)
    {
        Vector3 directionControlPointA = WELVEREL_Utils.DirectionTo(attachPointA, controlPointA);
        Vector3 directionControlPointB = WELVEREL_Utils.DirectionTo(attachPointB, controlPointB);

        Vector3 newVec;
        
        // Example: attach and control 0.3 apart give controlAIn 0.15 along the direction from
        // attachPointA.
        if (WELVEREL_Utils.Distance(attachPointA, controlPointA) > 0.4f)
        {
            newVec = WELVEREL_Utils.Multiply(directionControlPointA, BEZIER_CONSTANT_SMALL);
            controlAIn = WELVEREL_Utils.Add(newVec, attachPointA);
        }else{
            newVec = WELVEREL_Utils.Multiply(directionControlPointA, WELVEREL_Utils.Distance(attachPointA, controlPointA) * 0.5f);
            controlAIn = WELVEREL_Utils.Add(newVec, attachPointA);
        }

        // Example: control points 3 apart give both control-side handles 1.5 past their control
        // point; 10 apart gives 2.0.
        if (WELVEREL_Utils.Distance(controlPointA, controlPointB) > 4f)
        {
         newVec = WELVEREL_Utils.Multiply(directionControlPointA, BEZIER_CONSTANT_BIG);
         controlAOut = WELVEREL_Utils.Add(newVec, controlPointA);
         
         newVec = WELVEREL_Utils.Multiply(directionControlPointB, BEZIER_CONSTANT_BIG);
         controlBIn = WELVEREL_Utils.Add(newVec, controlPointB);
        }else{
         newVec = WELVEREL_Utils.Multiply(directionControlPointA, WELVEREL_Utils.Distance(controlPointA, controlPointB) * 0.5f);
         controlAOut = WELVEREL_Utils.Add(newVec, controlPointA);
         
         newVec = WELVEREL_Utils.Multiply(directionControlPointB, WELVEREL_Utils.Distance(controlPointA, controlPointB) * 0.5f);
         controlBIn = WELVEREL_Utils.Add(newVec, controlPointB);
        }
        
        // Same rule as for point A, applied to the end attach point.
        if (WELVEREL_Utils.Distance(attachPointB, controlPointB) > 0.4f)
        {
         newVec = WELVEREL_Utils.Multiply(directionControlPointB, BEZIER_CONSTANT_SMALL);
         controlBOut = WELVEREL_Utils.Add(newVec, attachPointB);
        }else{
         newVec = WELVEREL_Utils.Multiply(directionControlPointB, WELVEREL_Utils.Distance(attachPointB, controlPointB) * 0.5f);
         controlBOut = WELVEREL_Utils.Add(newVec, attachPointB);
        }
    }
}
