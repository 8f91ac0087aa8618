/*
 * A ScriptableObject holding read-only baked data for one machine: matrix instances, dynamic and
 * force-update matrix indices, light, particle, collider, audio, port and face arrays, outline
 * info and a snap box. At runtime the caller passes in a span of world matrices computed
 * elsewhere, and the methods here index into it. RenderOutline draws each outline mesh with its
 * baked offset, WriteToTransforms pushes selected matrices onto scene transforms, and GetFace
 * picks the baked face that best matches a given normal.
 */
using MachineMatrices;
using NaughtyAttributes;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class BakedMachineData : ScriptableObject
{
    [ReadOnly]
    public MatrixInstData[] matrices = new MatrixInstData[0];
    [ReadOnly]
    public int[] dynamicIndices;
    [ReadOnly]
    public int[] forceUpdateIndices;
    [ReadOnly]
    public Matrix4x4 rootMatrix;
    [ReadOnly]
    public Matrix4x4[] dynamicInitialValues = new Matrix4x4[0];

    [ReadOnly]
    public bool hasLightData = false;
    [ReadOnly]
    public bool hasUnityLights;
    [ReadOnly]
    public bool hasDynamicLights;
    [ReadOnly]
    public bool allLightsStaticParams;
    [ReadOnly]
    public BakedMachineLightData[] lightData = new BakedMachineLightData[0];

    [ReadOnly]
    public bool hasParticleData = false;
    public float maxParticleRange = 80f;
    [ReadOnly]
    public bool hasDynamicParticles;
    [ReadOnly]
    public BakedMachineParticleData[] particleData = new BakedMachineParticleData[0];

    [ReadOnly]
    public bool hasColliderData = false;
    [ReadOnly]
    public BakedColliderData[] colliderData = new BakedColliderData[0];

    [ReadOnly]
    public bool hasPortData;
    [ReadOnly]
    public BakedAudioData[] audioData = new BakedAudioData[0];

    [ReadOnly]
    public bool hasAudioData;
    [ReadOnly]
    public BakedPortData[] portData = new BakedPortData[0];
    [ReadOnly]
    public BakedFaceData[] faceData = new BakedFaceData[0];

    /// <summary>
    /// Used for rendering outlines of machines.
    /// </summary>
    [ReadOnly, Tooltip("Used for rendering outlines on the machine")]
    public List<OutlineRenderingInfo> outlineInfo;
    [ReadOnly]
    public BakedSnapBoxData snapBoxData;

    private Dictionary<int, int> _xfmIndices;
    private Dictionary<int, int> _lightIndices;

    public void RenderOutline(Span<Matrix4x4> worldMatrixData)
    {

        // Every outline mesh is drawn for the outline camera taken from the Player singleton
        // rather than for all cameras.
        var cam = Player.instance.outlineCam;
        for (int j = 0; j < outlineInfo.Count; j++)
        {
            var oInfo = outlineInfo[j];
            var oMat = oInfo.outlineMaterial;
            for (int i = 0; i < oInfo.meshes.Length; i++)
            {
                // matrixIndices, localOffsets and meshes are parallel arrays indexed by i, so they
                // must all have the same length.
                int xfmIndex = oInfo.matrixIndices[i];
                var xfm = worldMatrixData[xfmIndex];
                // The offset is post-multiplied, so it is applied in the machine part's local
                // space before the world transform.
                xfm *= oInfo.localOffsets[i];

                var mesh = oInfo.meshes[i];
                // DrawMesh renders one submesh per call, so every submesh is issued separately
                // with the same outline material.
                for (int subIndex = 0; subIndex < mesh.subMeshCount; subIndex++)
                {
                    Graphics.DrawMesh(mesh, xfm, oMat, 14, cam, subIndex);
                }
            }
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void WriteToTransforms(Span<Matrix4x4> worldMatrices, in List<Transform> forceUpdateXfms)
    {
        // forceUpdateXfms must hold at least forceUpdateIndices.Length transforms in the same
        // order, or the indexer throws.
        for (int i = 0; i < forceUpdateIndices.Length; i++)
        {
            int matrixIndex = forceUpdateIndices[i];
            WELVEREL_Utils.SetFromWorldMatrix(forceUpdateXfms[i], in worldMatrices[matrixIndex]);
        }
    }

    public bool GetFace(Vector3 normal, out BakedFaceData bestFace)
    {
        if (faceData.Length == 0)
        {
            bestFace = default;
            return false;
        }

        // bestDot starts at 0, so only faces scoring above zero can replace index 0. If none do,
        // face 0 is still returned with true. Ties keep the earlier face because the comparison is
        // strict. For example, scores of 0.2, 0.9 and 0.9 select index 1.
        int bestIndex = 0;
        float bestDot = 0;
        for (int i = 0; i < faceData.Length; i++)
        {
            var dot = WELVEREL_Utils.Dot(normal, this.faceData[i].normal);
            if (dot > bestDot)
            {
                bestDot = dot;
                bestIndex = i;
            }
        }

        bestFace = faceData[bestIndex];
        return true;
    }
}
