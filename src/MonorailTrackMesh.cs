/*
 * Builds the placed track mesh for a transit cable. Init ties collider objects to the cable's
 * instance reference and subscribes to the generator's refresh. It then positions the spline
 * through RefreshWires. Each generator refresh queues this component in the static
 * MeshesToGenerate list. The first LateUpdate to run in a frame deforms every queued mesh in one
 * batch of jobs and swaps the results into their MeshFilters. It then clears the list, so the
 * other instances' LateUpdate calls return early.
 */
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Generator;
using FluffyUnderware.Curvy.Generator.Modules;
using FluffyUnderware.DevTools;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine.Pool;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Rendering;

public class MonorailTrackMesh : MonoBehaviour
{
    #region deformed mesh
    /// <summary>
    /// Shared by all track meshes: filled by each instance's generator refresh listener and emptied
    /// by the LateUpdate that processes the batch.
    /// </summary>
    public static List<MonorailTrackMesh> MeshesToGenerate = new List<MonorailTrackMesh>();

    public Mesh inputMesh;
    public float3 meshTranslationOffset;
    public float3 meshScaleOffset = new float3(1, 1, 1);
    public Quaternion meshRotationOffset;
    public MeshFilter meshFilter;
    public BuildVolumeSpots buildVolumeSpots;
    // The path rasterizer generator
    public BuildRasterizedPath buildPath;

    public CurvyGenerator curvyGenerator;
    public PrefabPool curvyPrefabPool;
    public CreateGameObject curvyCreateColliders;
    public CurvySpline curvySpline;
    public CurvySplineSegment startPt, controlPtA, controlPtB, endPt;

    #endregion
    /// <summary>
    /// Stays invalid until Init copies the cable's reference. The collider callback reads this
    /// field when it runs.
    /// </summary>
    GenericMachineInstanceRef instanceRef = GenericMachineInstanceRef.INVALID_REFERENCE;

    private void OnDestroy()
    {
        // The shared mesh is one this component created in LateUpdate, so it is destroyed with the
        // component.
        if (meshFilter.sharedMesh != null)
        {
            Destroy(meshFilter.sharedMesh);
        }
    }

    public void RefreshWires(in Vector3 startPt, in Vector3 controlA, in Vector3 controlB, in Vector3 endPt, bool isValid = true)
    {
        // The root is placed at the midpoint of the start and end points (t = 0.5).
        transform.position = WELVEREL_Utils.LerpUnclamped(in startPt, in endPt, 0.5f);
        this.startPt.transform.position = startPt;
        controlPtA.transform.position = controlA;
        controlPtB.transform.position = controlB;
        this.endPt.transform.position = endPt;

        //calculate the spline directions
        TransitCableInstance.SetControlPointHandles(in startPt, in controlA, in controlB, in endPt, out Vector3 start, out Vector3 controlAStart, out Vector3 controlBStart, out Vector3 controlBEnd);
        controlPtA.HandleInPosition = start;
        controlPtA.HandleOutPosition = controlAStart;
        controlPtB.HandleOutPosition = controlBEnd;
        controlPtB.HandleInPosition = controlBStart;

        this.startPt.transform.rotation = Quaternion.identity;
        controlPtA.transform.rotation = Quaternion.identity;
        controlPtB.transform.rotation = Quaternion.identity;
        this.endPt.transform.rotation = Quaternion.identity;

        // Each control point is dirtied, then the spline is refreshed before the generator. The
        // generator then builds from the updated spline. Its refresh also queues this mesh for
        // regeneration.
        curvySpline.SetDirty(this.startPt, SplineDirtyingType.OnlyApproximation);
        curvySpline.SetDirty(controlPtA, SplineDirtyingType.OnlyApproximation);
        curvySpline.SetDirty(controlPtB, SplineDirtyingType.OnlyApproximation);
        curvySpline.SetDirty(this.endPt, SplineDirtyingType.OnlyApproximation);

        curvySpline.Refresh();
        curvyGenerator.Refresh();

        // Collider objects made by the generator are switched active again after the refresh. Null
        // entries are skipped.
        for (int i = 0; i < curvyCreateColliders.GameObjects.Items.Count; ++i)
        {
            if (curvyCreateColliders.GameObjects.Items[i] != null)
            {
                curvyCreateColliders.GameObjects.Items[i].gameObject.SetActive(true);
            }
        }
    }

    public void Hide()
    {
        WELVEREL_Utils.ToggleActive(this.gameObject, false);
    }

    public void Unhide()
    {
        WELVEREL_Utils.ToggleActive(this.gameObject, true);
    }

    public void Init(ref TransitCableInstance inst)
    {
        instanceRef = inst.commonInfo.CreateGenericRef();
        // Each collider object the generator's pool creates is registered with this cable's
        // reference, default sound and no interaction.
        curvyPrefabPool.createAction = (GameObject colliderObject) =>
        {
            PropStreaming.MachineColliderManager.gameObjectToColliderInformation[colliderObject] = new PropStreaming.ColliderInformation() 
            { 
                SoundType = SoundType.Default,
                MachineInstanceRef = instanceRef,
                InteractionType = InteractableType.None,
            };
        };

        // Each generator refresh queues this component, so deformation waits for the next
        // LateUpdate.
        curvyGenerator.OnRefresh.AddListener((_) =>
        {
            MeshesToGenerate.Add(this);
        });

        // Endpoint 0 supplies the start point and first control point, and endpoint 1 supplies the
        // end point and second control point.
        var start = inst.endPoints[0].GetCablePt();
        var end = inst.endPoints[1].GetCablePt();
        var cabA = inst.endPoints[0].GetControlPoint();
        var cabB = inst.endPoints[1].GetControlPoint();
        RefreshWires(start, cabA, cabB, end);
        Unhide();
    }

    void LateUpdate()
    {
        if (MeshesToGenerate.Count == 0) return;
        // The read-only copy of inputMesh is disposed when the method returns. The batch deforms
        // the inputMesh of whichever component runs this LateUpdate.
        using var dataArray = Mesh.AcquireReadOnlyMeshData(inputMesh);

        var inputMeshData = dataArray[0];
        var inputVertexAttributes = WELVEREL_Utils.GetVertexAttributes(inputMesh);

        // Trim the list of any meshes that get destroyed via pooling during the frame.
        MeshesToGenerate.RemoveAll(mesh => mesh == null);

        // This float4 matrix is an efficient version of the standard localToWorldMatrix for meshes.
        float4x4 meshLocalToWorldMatrix = float4x4.TRS(meshTranslationOffset, meshRotationOffset, meshScaleOffset);

        // One writable mesh slot per queued mesh; slot i is for MeshesToGenerate[i].
        var outputMeshData = Mesh.AllocateWritableMeshData(MeshesToGenerate.Count);
        var jobHandles = new NativeArray<JobHandle>(MeshesToGenerate.Count, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
        for (int i = 0; i < MeshesToGenerate.Count; ++i)
        {
            var mesh = MeshesToGenerate[i];
            // Each queued mesh gets its own deform job along its rasterized path and volume spots,
            // sharing the same input mesh and offset matrix.
            jobHandles[i] = DeformMeshJob.DeformMesh(inputMeshData, inputVertexAttributes, outputMeshData[i], mesh.buildPath.Path, mesh.buildVolumeSpots.SimulatedSpots.Spots.Array, mesh.buildVolumeSpots.SimulatedSpots.Count, meshLocalToWorldMatrix);
        }

        // All jobs must finish before the handle array is disposed and the written data is
        // applied.
        JobHandle.CompleteAll(jobHandles);
        jobHandles.Dispose();

        // The pooled list goes back to the pool when this scope ends.
        using var poolObject = CollectionPool<List<Mesh>, Mesh>.Get(out List<Mesh> outputMeshes);
        {
            for (int i = 0; i < MeshesToGenerate.Count; ++i)
            {
                Mesh outputMesh = new Mesh();
                outputMesh.name = "Monorail mesh";
                outputMeshes.Add(outputMesh);
            }

            // Applying consumes outputMeshData, and the list must hold one Mesh per slot.
            Mesh.ApplyAndDisposeWritableMeshData(outputMeshData, outputMeshes);
            for (int i = 0; i < MeshesToGenerate.Count; ++i)
            {
                outputMeshes[i].RecalculateBounds();
                // Passing true drops the CPU-side copy after upload, so these meshes can't be read
                // back from script.
                outputMeshes[i].UploadMeshData(true);
                // The old generated mesh is destroyed before the new one is assigned, so each
                // refresh doesn't leave an orphan mesh behind.
                if (MeshesToGenerate[i].meshFilter.sharedMesh != null)
                {
                    Destroy(MeshesToGenerate[i].meshFilter.sharedMesh);
                }
                MeshesToGenerate[i].meshFilter.sharedMesh = outputMeshes[i];
            }

            // Clearing the queue makes the remaining instances' LateUpdate return early this
            // frame.
            MeshesToGenerate.Clear();
        }
    }
}
