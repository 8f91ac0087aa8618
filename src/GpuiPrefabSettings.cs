using System;
using System.Runtime.CompilerServices;
using GPUInstancer;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Assertions;
using Matrix4x4 = UnityEngine.Matrix4x4;

/// <summary>
/// Per-prefab settings that decide how an instance matrix is built from a reference transform.
/// </summary>
[Serializable]
public class GpuiPrefabSettings
{
    /// <summary>
    /// The prefab this data holds.
    /// </summary>
    public GPUInstancerPrefab prefab;

    /// <summary>
    /// The reference transform for any matdelta/animated delta.
    /// </summary>
    public Transform refXfm;

    /// <summary>
    /// Whether or not the object is spawned off one architecture and applied to all.
    /// </summary>
    public bool isMultiMachine;

    /// <summary>
    /// Extra info from variation.
    ///
    /// X - Is Selected
    /// Y - Prefab type info.
    /// </summary>
    public Vector4 variationInfo;

    /// <summary>
    /// Whether or not the offset matrix should be applied to the TRS matrix.
    ///
    ///
    /// Slightly confusing setting.
    /// </summary>
    public MatrixUpdateMode useOffsetMatrix;

    /// <summary>
    /// Whether or not the grass prefab has a variation buffer.
    /// </summary>
    public bool hasVariationBuffer;

    /// <summary>
    /// Whether or not we should use variation buffer for VariationIndex.
    /// </summary>
    public bool useVariationBufferOverride;

    /// <summary>
    /// Variation index to set.
    /// </summary>
    public VariationIndex variationSetIndex;

    /// <summary>
    /// The matrix index in the array.
    /// </summary>
    public int matrixIndex = -1;

    /// <summary>
    /// The offset matrix from transform a to transform b (ie, b.localToWorld * world.worldToLocal), SPECIFICALLY NOT A TRS MATRIX.
    /// </summary>
    public Matrix4x4 offsetMatrix = Matrix4x4.identity;

    /// <summary>
    /// The variation property name for the buffer.
    /// </summary>
    public string variationPropsBufferName = "_VariationPropsBuffer";

    /// <summary>
    /// Sets the offset matrix based off a base transform for an object.
    /// </summary>
    /// <param name="baseXfm">The base prefab in world space that we're going to get the offset from.</param>
    public void ValidateFromTransform(Transform baseXfm)
    {
        // Null refxfm.
        if (refXfm == null || baseXfm == refXfm)
        {
            useOffsetMatrix = MatrixUpdateMode.NoOffset;
            offsetMatrix = Matrix4x4.identity;
            return;
        }

        // Animated modes keep their mode; the offset computed here is overwritten by
        // UpdateAnimatedPos.
        if (useOffsetMatrix == MatrixUpdateMode.AnimatedWorldPosition || useOffsetMatrix == MatrixUpdateMode.DirectTransformReference)
        {
            offsetMatrix = baseXfm.worldToLocalMatrix * refXfm.localToWorldMatrix;
            return;
        }

        // Same xfm.
        if (baseXfm.localToWorldMatrix == refXfm.localToWorldMatrix)
        {
            offsetMatrix = Matrix4x4.identity;
            useOffsetMatrix = MatrixUpdateMode.NoOffset;
            return;
        }

        // The result maps the reference's local space into the base's local space. An identity
        // result drops back to NoOffset, so Append takes the cheap copy path.
        offsetMatrix = baseXfm.worldToLocalMatrix * refXfm.localToWorldMatrix;
        useOffsetMatrix = offsetMatrix.isIdentity ? MatrixUpdateMode.NoOffset : MatrixUpdateMode.LocalOffset;
    }

    /// <summary>
    /// Updates the animated offset position.
    /// </summary>
    public void UpdateAnimatedPos()
    {
        if (useOffsetMatrix != MatrixUpdateMode.AnimatedWorldPosition && useOffsetMatrix != MatrixUpdateMode.DirectTransformReference) return;

        // In these modes the stored offset is the reference's full world matrix, not a relative
        // offset.
        offsetMatrix = WELVEREL_Utils.GetTRSMatrixOptimized(refXfm.position, refXfm.rotation, refXfm.lossyScale);
    }

    /// <summary>
    /// Writes the matrix to 'toChange', applying the offset according to the update mode.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Append(ref float4x4 toChange, Matrix4x4 newMatrix)
    {
        // The reinterpret works because Matrix4x4 and float4x4 are both sixteen floats stored
        // column by column.
        ref readonly var mat = ref Unsafe.As<Matrix4x4, float4x4>(ref newMatrix);

        if (useOffsetMatrix == MatrixUpdateMode.NoOffset)
        {
            toChange = mat;
            return;
        }

        if (useOffsetMatrix == MatrixUpdateMode.AnimatedWorldPosition)
        {
            // The passed matrix is ignored here; the result depends on UpdateAnimatedPos having
            // run this frame.
            toChange = Unsafe.As<Matrix4x4, float4x4>(ref offsetMatrix);
            return;
        }

        if (useOffsetMatrix == MatrixUpdateMode.LocalOffset)
        {
            // The offset is applied on the right, in the instance's local space.
            toChange = math.mul(mat, Unsafe.As<Matrix4x4, float4x4>(ref offsetMatrix));
            return;
        }

        if (useOffsetMatrix == MatrixUpdateMode.DirectTransformReference)
        {
            // Reads the live transform on every call, so it is always current but costs a
            // transform read each time.
            var nonAlloc = refXfm.localToWorldMatrix;

            toChange = Unsafe.As<Matrix4x4, float4x4>(ref nonAlloc);
            return;
        }

        toChange = mat;
    }
}
