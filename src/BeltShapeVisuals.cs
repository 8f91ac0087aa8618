/*
 * Holds visual settings and runtime state for one conveyor piece, and answers hologram and
 * build-effect queries from cached fields. Configure and CopyBeltVisualSettings both go through
 * SetTransform, which writes the Unity transform only when the pose changed, and SetMaterialSpeed,
 * which only caches the speed.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class BeltShapeVisuals : MonoBehaviour, IHologramRenderable
{
    public ConveyorDefinition type;
    public ConveyorInstance.BeltShape beltShape;

    [Space(10)]
    public bool useScrollBelt = true;

    public PooledBuildEffectData buildEffectData;

    public HologramPreviewData hologramData;

    public List<GpuiPrefabSettings> gpuiSettings;

    [NonSerialized]
    private float cachedMaterialSpeed = -1f;
    public void SetMaterialSpeed(float speed)
    {
        if (Mathf.Abs(cachedMaterialSpeed - speed) < 0.00001f) return; // no change
        // With useScrollBelt off, the cached speed is left unchanged.
        if (!useScrollBelt) return;
        cachedMaterialSpeed = speed;
    }

    private MaterialPropertyBlock buildEffectPropBlock;

    // These are dummy variables used for data that would otherwise need to be initialized multiple times, but can just be set from here once
    [NonSerialized]
    public ConveyorVisuals assignedVisuals;

    [NonSerialized]
    public bool hasBuildEffect;
    [NonSerialized]
    public bool hasHologramPreview;

    [NonSerialized]
    public Vector3 currentHologramPosition = Vector3.zero;
    [NonSerialized]
    public Quaternion currentHologramRotation = Quaternion.identity;
    [NonSerialized]
    public Matrix4x4 currentHologramTRSMatrix = Matrix4x4.identity;

    [NonSerialized]
    public PoolableBuildEffect currentBuildEffect;
    [NonSerialized]
    public StreamedHologramData.MaterialType currentMaterialType;

    public void CopyBeltVisualSettings(BeltShapeVisuals other)
    {
        // Copies the other belt's cached speed, so a speed that belt skipped caching is not
        // carried over.
        Configure(other.transform.position, other.transform.rotation, other.cachedMaterialSpeed);
    }

    public void Configure(Vector3 pos, Quaternion rot, float speed)
    {
        SetTransform(pos, rot);
        SetMaterialSpeed(speed);
    }

    public void GetHologramTRSMatrix(out Matrix4x4 matrix)
    {
        matrix = currentHologramTRSMatrix;
    }

    public void GetHologramMaterial(out StreamedHologramData.MaterialType material)
    {
        material = currentMaterialType;
    }

    /// <summary>
    /// Never assigned here, so it holds the type's default value and is returned when no build
    /// effect is active.
    /// </summary>
    private PoolableBuildEffect.BuildEffectPropBlockData emptyPropBlockData;
    public void GetBuildEffectPropBlockData(out PoolableBuildEffect.BuildEffectPropBlockData data)
    {
        if (hasBuildEffect)
        {
            // Reads currentBuildEffect, so hasBuildEffect must only be true while that reference
            // is set.
            data = currentBuildEffect.propBlockData;
        }
        else
        {
            data = emptyPropBlockData;
        }
    }

    public void AbandonHologramPreview(bool immediatelyRecycle = false)
    {
    }

    // Update the transform of this belt visual.
    // Should be used over the reference to the transform!
    protected Vector3 lastPosition = Vector3.zero;
    protected Quaternion lastRotation = Quaternion.identity;
    public void SetTransform(Vector3 position, Quaternion rotation)
    {
        // Comparing with the last written pose skips repeated transform writes. Because the fields
        // start at zero and identity, a first call with that pose leaves the transform untouched.
        bool different = (position != lastPosition || rotation != lastRotation);
        if (different)
        {
            transform.position = position;
            transform.rotation = rotation;

            lastPosition = position;
            lastRotation = rotation;
        }

        SyncHologramTransform(different);
    }

    public void SyncHologramTransform(bool updateTransform = true)
    {
    }
}
