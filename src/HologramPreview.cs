/*
 * Holds the inspector-set data for a hologram build preview: which material sets apply to which
 * renderers, per-builder material swaps, an optional point light and build effect, mesh
 * variations, and the connector transforms for axles, HVC and vertical belts. The class declares
 * no methods. NaughtyAttributes ShowIf hides each optional group in the inspector until its bool
 * is checked.
 */
using NaughtyAttributes;
using System.Collections.Generic;
using UnityEngine;

public class HologramPreview : MonoBehaviour
{
    [System.Serializable]
    public class RendererWithInt
    {
        //Store the renderer itself
        public Renderer renderer;

        //Store the material's index
        public int materialIndex;
    }

    [System.Serializable]
    public class RendererList
    {
        public List<Renderer> renderers = new List<Renderer>();

        /// <summary>
        /// The constructor assigns a fresh list, so a RendererList built in code never starts with
        /// null renderers.
        /// </summary>
        public RendererList()
        {
            renderers = new List<Renderer>();
        }
    }

    //Class to hold a Material and its set of renderers
    [System.Serializable]
    public class MaterialSetToRenderers
    {
        /// <summary>
        /// Expandable lets the referenced material set's fields be edited inline from this
        /// component's inspector.
        /// </summary>
        [Expandable]
        public HologramMaterialSet material;
        public List<Renderer> renderers = new List<Renderer>();
        /// <summary>
        /// Pairing a renderer with a material index lets a set target a single material slot of a
        /// renderer instead of the whole renderer.
        /// </summary>
        public List<RendererWithInt> renderersWithIndex = new List<RendererWithInt>();
    }

    //Class to hold Builder Icon Material Variation
    [System.Serializable]
    public class BuilderInfoMaterialVariation
    {
        public BuilderInfo builderInfo;
        public List<HologramMaterialSet> originalMaterialSet = new List<HologramMaterialSet>();
        public List<HologramMaterialSet> alternateMaterialSet = new List<HologramMaterialSet>();
    }

    [Header("General")]
    public BuilderInfo buildInfo;
    public bool isSubComponent;
    /// <summary>
    /// ShowIf looks up the bool by this string, so renaming isSubComponent also requires updating
    /// the string.
    /// </summary>
    [ShowIf("isSubComponent")] public string subComponentName;

    // This will hold different Builder Icon information
    public BuilderInfoMaterialVariation[] builderVariations = new BuilderInfoMaterialVariation[0];

    [Space(10)]
    public bool usePointLight; [ShowIf("usePointLight")] public Light pointLight;

    [Space(10)]
    public BuildEffect buildEffect;

    [Header("Mesh Variations")]
    public bool useVariations;

    public enum MaterialType
    {
        /// <summary>
        /// None is listed first, so it is the enum's default value (0).
        /// </summary>
        None,
        Default,
        Invalid,
        Deconstruct,
        OutOfInventory,
        BuildEffect
    }

    [Space(10)]
    public List<MaterialSetToRenderers> materialRendererSets = new List<MaterialSetToRenderers>();

    [ShowIf("useVariations")] public MeshVariationSet[] meshVariationSets = new MeshVariationSet[0];

    [System.Serializable]
    public struct MeshVariationSet
    {
        /// <summary>
        /// No initializer, so a MeshVariationSet created in code has a null list until one is
        /// assigned.
        /// </summary>
        public List<Transform> renderers;
    }

    [Header("Axle Connector")]
    public bool useAxleConnectors;

    [ShowIf("useAxleConnectors")] public List<Transform> axles = new List<Transform>();

    [System.Serializable]
    public class AxleConnectorData
    {
        /// <summary>
        /// Position, rotation and scale are stored together with the connector's own
        /// material-to-renderer sets.
        /// </summary>
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 localScale;

        public List<MaterialSetToRenderers> materialRendererSets = new List<MaterialSetToRenderers>();
    }

    [Header("HVC")]
    public bool useHVC;
    [ShowIf("useHVC")] public List<Transform> startHvcConnectors = new List<Transform>();
    [ShowIf("useHVC")] public List<Transform> endHvcConnectors = new List<Transform>();

    [Header("Vertical Belts")]
    public bool useVerticalBelts;
    [ShowIf("useVerticalBelts")] public List<Transform> topInput = new List<Transform>();
    [ShowIf("useVerticalBelts")] public List<Transform> topOutput = new List<Transform>();
    [ShowIf("useVerticalBelts")] public List<Transform> bottomInput = new List<Transform>();
    [ShowIf("useVerticalBelts")] public List<Transform> bottomOutput = new List<Transform>();
    [ShowIf("useVerticalBelts")] public List<Transform> middleSegmentUp = new List<Transform>();
    [ShowIf("useVerticalBelts")] public List<Transform> middleSegmentDown = new List<Transform>();
}
