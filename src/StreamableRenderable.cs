/*
 * An asset describing how a prop is drawn. It holds each renderer's mesh, materials and transform,
 * and whether GPU Instancer draws it, with which prototype and prefab. It also holds a
 * level-of-detail block with per-LOD renderer counts, assignments and transition ranges, next to a
 * useLOD flag.
 */
using UnityEngine;
using GPUInstancer;
using NaughtyAttributes;

public class StreamableRenderable : ScriptableObject
{
    [System.Serializable]
    public struct RenderableData
    {
        //INTERNAL
        public Mesh mesh;
        public Material[] mats;
        public Matrix4x4 matrix;
        public Quaternion rot;
        public Vector3 scale;
    }

    [ReadOnly]
    public RenderableData[] renderableData;

    [ReadOnly]
    public bool isGPUInstanced;

    [ReadOnly]
    public GPUInstancerPrefabPrototype prototype;

    [ReadOnly]
    public GPUInstancerPrefab gpuiPrefab;

    [System.Serializable]
    public struct LODData
    {
        public int[] numRenderersPerLOD;
        public int[] lodAssignment;
        public int[] lodAssignmentRendNum;
        public float size;

        public float[] transitionRanges;
        public int numLODs;
        public float transitionWidth;
    }

    [ReadOnly]
    public bool useLOD;

    [ReadOnly]
    public LODData lodData;
}
