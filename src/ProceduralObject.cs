/*
 * Abstract base component for a machine's scene object. It stores serialized references for
 * rendering, outlines, colliders, lights, snap points, particles, ports and audio, plus Gpui mesh
 * settings split into dynamic and static sets for both world and map meshes. Subclasses supply the
 * builder info type.
 */
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;
using UnityEngine.Rendering;
using UnityEngine.Serialization;

public abstract class ProceduralObject : MonoBehaviour
{
    [ExpandableAttribute]
    public BakedMachineData bakedData;
    public bool skipOutline;
    /// <summary>
    /// The hologram reference is not serialized, so it is never saved with the object.
    /// </summary>
    [System.NonSerialized]
    public StreamedHologramData streamedHologram;
    [System.NonSerialized]
    [Space(10)]
    public List<Transform> xfmListForMatrices;

    [Tooltip("Used for rendering outlines on the machine")]
    [SerializeField]
    public List<OutlineMaterialSet> outlineMaterialSets;

    [ReadOnly, SerializeField]
    public List<Renderer> nonGpuiRenderers;

    [Space(10)]
    public Collider[] _colliders;
    public VariationIndex[] _colliderVariationAssignment;

    public MachineParticleProxy[] particleSystems;

    [SerializeField]
    [Space(10)]
    List<SnapPoint> _snapPoints;
    protected List<SnapPoint> SnapPoints => _snapPoints;

    [Space(10)]
    public List<Light> _lights;
    public List<VariationIndex> _lightVariationAssignment;
    public List<UL_FastGI> _fastLights;

    /// <summary>
    /// FormerlySerializedAs keeps data saved under the field name gpuiMeshes loading into
    /// gpuiDynamicMeshes.
    /// </summary>
    [FormerlySerializedAs("gpuiMeshes")]
    [Space(10)]
    public GpuiPrefabSettings[] gpuiDynamicMeshes;
    public GpuiPrefabSettings[] gpuiStaticMeshes;
    public GpuiPrefabSettings[] gpuiDynamicMapMeshes;
    public GpuiPrefabSettings[] gpuiStaticMapMeshes;

    public FMODAudioSource activeAudio;
    public abstract BuilderInfo BuildInfoType { get; }




    [Header("Procedural Object")]
    public List<Transform> forceUpdatedTransforms = new List<Transform>();

    public bool shouldBakeColliders = true;

    public MachineLightProxy[] lightProxies = new MachineLightProxy[0];


    public List<PortVisuals> ports = new List<PortVisuals>();

    public enum MachineSizeCategory
    {
        Small,
        Big
    };

    /// <summary>
    /// Each set pairs one outline material with arrays of meshes, offset matrices and transforms.
    /// </summary>
    [System.Serializable]
    public struct OutlineMaterialSet
    {
        public Material outlineMaterial;
        public Mesh[] meshes;
        public Matrix4x4[] offsets;
        public Transform[] xfms;
    }
}
