/*
 * Builds and draws instanced copies of a multi-part hologram preview for many registered sources
 * at once. A source's position in registeredSources indexes every part's per-source lists (skip
 * flags, axle, HVC end and belt matrices). RegisterObject and UnregisterObject keep those lists
 * aligned, and the Set methods edit them. RefreshInstanceData clears the counts, lets AddInstance
 * file one world matrix per visible part into chunks of 1023, and copies build effect values into
 * per-slot arrays that end up in MaterialPropertyBlocks. RenderAllInstances then draws each active
 * chunk with Graphics.DrawMeshInstanced. Init builds the per-part collections and clears the
 * sources, so anything registered before it is dropped.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using NaughtyAttributes;
using UnityEngine;

[CreateAssetMenu(fileName = "Hologram_", menuName = "Hologram Data")]
public class HologramPreviewData : ScriptableObject
{
    #region Variables

    #region General
    [Header("General")]
    [ReadOnly] public bool usePointLight;
    [ReadOnly] public Vector3 pointLightPosition;
    [ReadOnly] public float pointLightRange;
    [ReadOnly] public float pointLightIntensity;
    [Space(10f)]
    [ReadOnly] public RenderableData[] renderableData;
    #endregion

    #region Mesh Variations
    [Space(10f)]
    [ReadOnly] public bool useSkips;

    [Header("Mesh Variations")]
    [ReadOnly] public MeshVariationSet[] meshVariationSet;
    #endregion

    #region Axle Connector Override
    [Header("Axle Connectors")]
    [ReadOnly] public bool useAxleConnectors;
    /// <summary>
    /// Each entry names one axle part by renderableDataIndex and holds the position, rotation and
    /// scale from which SetConnectorLength rebuilds that part's matrix. The entry's scale.y keeps
    /// the last length written by any source.
    /// </summary>
    [ReadOnly] public AxleTRSMatrixOverride[] axleTrsMatrixOverrides;
    #endregion

    #region HVC Override
    [Header("HVC")]
    [ReadOnly] public bool useHVC;
    /// <summary>
    /// Part indices toggled by SetHvcVisibility. The end set is also where SetHvcEndTransform
    /// writes matrices, so its parts need isEndHVC for their per-source end lists to have entries.
    /// </summary>
    [ReadOnly] public int[] startHVCConnectorSet;
    [ReadOnly] public int[] endHVCConnectorSet;
    #endregion

    #region VerticalBelt Override
    [Header("Vertical Belts")]
    [ReadOnly] public bool useVerticalBelts;
    /// <summary>
    /// Part indices per belt piece. The VerticalBelt setters show one piece of each input/output
    /// pair through the skip flags, hide the other, and store a matrix only for the piece shown.
    /// </summary>
    [ReadOnly] public int[] verticalBeltTopInputSet;
    [ReadOnly] public int[] verticalBeltTopOutputSet;
    [ReadOnly] public int[] verticalBeltBottomInputSet;
    [ReadOnly] public int[] verticalBeltBottomOutputSet;
    [ReadOnly] public int[] verticalBeltMiddleUpSet;
    [ReadOnly] public int[] verticalBeltMiddleDownSet;
    #endregion

    #region BuildEffect Handling
    // Buildeffect handling
    private BuildEffectPropBlockList fixedBuildEffectPropBlockList = new();
    /// <summary>
    /// Per-part rows of property blocks for the build effect slots that vertical belt parts take.
    /// Row i belongs to part i, and chunk j of that row carries the shader data for chunk j of part
    /// i's dynamic matrix lists. The fixed list above differs: its chunk j is shared by every part.
    /// </summary>
    private DynamicBuildEffectPropBlockList dynamicBuildEffectPropBlockList = new();

    // Max size of the arrays holding the float data that is used for prop blocks
    //
    // Is 1023, because with transform matrix and any texture featured in the block, the size is 3199 floats, right below the limit of 4000 floats.
    // If one of the textures needs to be removed due to new features, it is 1535 if no textures are used, or 2047 if only one is used.
    private const int PROP_BLOCK_ARRAY_SIZE = 1023;
    #endregion

    // Temp variables to keep track of the instances which will be rendered
    private int defaultCount;
    private int invalidCount;
    private int deconstructCount;
    private int outOfInventoryCount;
    /// <summary>
    /// Number of BuildEffect sources filed so far in the current refresh. RefreshInstanceData reads
    /// it right after AddInstance, so this count minus one is the slot that the source's shader
    /// data goes into.
    /// </summary>
    private int fixedBuildEffectCount;
    /// <summary>
    /// Number of dynamic slots filed across all parts in this refresh. It is read only to decide
    /// whether the dynamic blocks need writing.
    /// </summary>
    private int dynamicBuildEffectCount;

    /// <summary>
    /// Sources in registration order. A source's index here is the index into every per-source list
    /// of every part. Additions therefore append, and removals take out the same index everywhere.
    /// </summary>
    private List<IHologramRenderable> registeredSources = new();

    /// <summary>
    /// One collection per renderableData entry, built by Init. Until then it is empty, so
    /// registering or refreshing before Init touches no parts.
    /// </summary>
    private RenderableDataInstanceCollection[] renderableInstances = new RenderableDataInstanceCollection[0];
    #endregion

    #region Classes
    /// <summary>
    /// Per-part draw state. For each material state, count is the number of instances filed this
    /// refresh, the active array count is the number of chunks holding them, and the array count is
    /// the number of chunks allocated so far. Allocated chunks survive ClearInstances, so later
    /// refreshes reuse them. The per-source lists (skips, axle, HVC, belts) are indexed by
    /// registration order.
    /// </summary>
    public class RenderableDataInstanceCollection
    {
        // Temp variables to keep track of the arrays used to draw the instances
        // Basically used to index the instance matrix arrays when drawing
        public int defaultCount;
        public int invalidCount;
        public int deconstructCount;
        public int outOfInventoryCount;
        public int fixedBuildEffectCount;
        public int dynamicBuildEffectCount;

        // Array sizes of the instance matrix arrays
        // Increased when the array is too small for the amount of instances passed by the respectual count and the PROP_BLOCK_ARRAY_SIZE constant
        public int defaultArrayCount;
        public int invalidArrayCount;
        public int deconstructArrayCount;
        public int outOfInventoryArrayCount;
        public int fixedBuildEffectArrayCount;
        public int dynamicBuildEffectArrayCount;

        // Active array counts used to iterate through the arrays when drawing, since the arrays are often 1 larger than needed
        public int activeDefaultArrayCount;
        public int activeInvalidArrayCount;
        public int activeDeconstructArrayCount;
        public int activeOutOfInventoryArrayCount;
        public int activeFixedBuildEffectArrayCount;
        public int activeDynamicBuildEffectArrayCount;

        // The mesh and submesh index use to draw all of this renderable data
        public Mesh mesh;
        public int submeshIndex;

        public HologramMaterialSet materialSet;
        /// <summary>
        /// Chunked matrix lists: chunk j holds slots j*1023 to j*1023+1022 of that state, and
        /// RenderAllInstances passes each chunk to its own DrawMeshInstanced call.
        /// </summary>
        public List<List<Matrix4x4>> defaultTrsMatrixArray = new();
        public List<List<Matrix4x4>> invalidTrsMatrixArray = new();
        public List<List<Matrix4x4>> deconstructTrsMatrixArray = new();
        public List<List<Matrix4x4>> outOfInventoryTrsMatrixArray = new();
        public List<List<Matrix4x4>> fixedBuildEffectTrsMatrixArray = new();
        public List<List<Matrix4x4>> dynamicBuildEffectTrsMatrixArray = new();
        /// <summary>
        /// Per-source lists with one element per registered source. They are filled only for parts
        /// carrying the matching flag or belt kind; other parts leave them empty.
        /// </summary>
        public List<Matrix4x4> axleTrsMatrixArray = new();
        public List<Matrix4x4> hvcEndTrsMatrixArray = new();
        public List<Matrix4x4> verticalBeltTopInputTrsMatrixArray = new();
        public List<Matrix4x4> verticalBeltTopOutputTrsMatrixArray = new();
        public List<Matrix4x4> verticalBeltBottomInputTrsMatrixArray = new();
        public List<Matrix4x4> verticalBeltBottomOutputTrsMatrixArray = new();
        /// <summary>
        /// Per source, one matrix per middle segment. The list length is the segment count last
        /// given to SetVerticalBeltMiddleSegments, and zero until then.
        /// </summary>
        public List<List<Matrix4x4>> verticalBeltMiddleUpTrsMatrixArray = new();
        public List<List<Matrix4x4>> verticalBeltMiddleDownTrsMatrixArray = new();
        /// <summary>
        /// Per source; true means AddInstance leaves this part out for that source.
        /// </summary>
        public List<bool> skipsArray = new();
    }

    /// <summary>
    /// Shader data for fixed build effect slots, shared by all parts: chunk j serves chunk j of
    /// every part's fixed matrix lists. This holds because each part that does not hide the build
    /// effect takes exactly one fixed slot per BuildEffect source, skipped or not. Slot k therefore
    /// means the same source in every such part.
    /// </summary>
    private class BuildEffectPropBlockList
    {
        /// <summary>
        /// Number of chunks allocated. Only IncreaseBuildEffectArraySize changes it, together with
        /// one entry in each list, so propBlocks and data hold this many entries.
        /// </summary>
        public int size;
        public List<MaterialPropertyBlock> propBlocks = new();
        public List<BuildEffectPropBlockData> data = new();

        /// <summary>
        /// Adds one chunk: a new block plus zeroed arrays of PROP_BLOCK_ARRAY_SIZE entries per
        /// property. RefreshInstanceData then fills them by slot index within the chunk.
        /// </summary>
        public void IncreaseBuildEffectArraySize()
        {
            propBlocks.Add(new MaterialPropertyBlock());
            data.Add(new()
            {
                isErasing = new float[PROP_BLOCK_ARRAY_SIZE],
                progress = new float[PROP_BLOCK_ARRAY_SIZE],
                uvRescale = new float[PROP_BLOCK_ARRAY_SIZE],
                uvOffset = new float[PROP_BLOCK_ARRAY_SIZE],
                uvBackwards = new float[PROP_BLOCK_ARRAY_SIZE],
                subchainLength = new float[PROP_BLOCK_ARRAY_SIZE],
                startPoint = new Vector4[PROP_BLOCK_ARRAY_SIZE],
                endPoint = new Vector4[PROP_BLOCK_ARRAY_SIZE]
            });
            size++;
        }

        public void WriteDataToPropBlock()
        {
            // Pushes every chunk's arrays into its block under the shader IDs, including slots
            // left over from earlier refreshes. A draw uses only as many instances as its matrix
            // list holds, so slots past that are not shown.
            for (int i = 0; i < size; i++) {
                BuildEffectPropBlockData dataArray = data[i];
                propBlocks[i].SetFloatArray(ShaderIDManager.IsErasing, dataArray.isErasing);
                propBlocks[i].SetFloatArray(ShaderIDManager.Progress, dataArray.progress);
                propBlocks[i].SetFloatArray(ShaderIDManager.BuildEffectUVRescale, dataArray.uvRescale);
                propBlocks[i].SetFloatArray(ShaderIDManager.BuildEffectUVOffset, dataArray.uvOffset);
                propBlocks[i].SetFloatArray(ShaderIDManager.BuildEffectUVBackwards, dataArray.uvBackwards);
                propBlocks[i].SetFloatArray(ShaderIDManager.BuildEffectSubchainLength, dataArray.subchainLength);
                propBlocks[i].SetVectorArray(ShaderIDManager.StartPoint, dataArray.startPoint);
                propBlocks[i].SetVectorArray(ShaderIDManager.EndPoint, dataArray.endPoint);
            }
        }
    }

    /// <summary>
    /// Build effect shader data for the dynamic slots: one row per part index, each row a list of
    /// chunks. numDataTypes counts the rows, and size[i] counts the chunks in row i.
    /// </summary>
    private class DynamicBuildEffectPropBlockList
    {
        public int numDataTypes;
        public List<List<MaterialPropertyBlock>> propBlocks = new();
        public List<List<BuildEffectPropBlockData>> data = new();
        public List<int> size = new();

        /// <summary>
        /// Adds one chunk to row index if that row exists; otherwise adds rows up to and including
        /// index, each with one chunk. Example: with 7 rows, index 9 adds rows 7, 8 and 9 and no
        /// extra chunk; with 10 rows, index 2 adds a second chunk to row 2.
        /// </summary>
        public void IncreaseBuildEffectArraySize(int index)
        {
            if (numDataTypes <= index) {
                // In this case, entire rows should be added.
                // May not happen since every already existing index gets allocated the same amount each time.
                while (numDataTypes <= index) {
                    propBlocks.Add(new List<MaterialPropertyBlock>());
                    data.Add(new List<BuildEffectPropBlockData>());
                    size.Add(0);
                    // Each new row starts with one chunk, so a part whose row is created here
                    // already has its chunk 0 in place.
                    propBlocks[numDataTypes].Add(new MaterialPropertyBlock());
                    data[numDataTypes].Add(new()
                    {
                        isErasing = new float[PROP_BLOCK_ARRAY_SIZE],
                        progress = new float[PROP_BLOCK_ARRAY_SIZE],
                        uvRescale = new float[PROP_BLOCK_ARRAY_SIZE],
                        uvOffset = new float[PROP_BLOCK_ARRAY_SIZE],
                        uvBackwards = new float[PROP_BLOCK_ARRAY_SIZE],
                        subchainLength = new float[PROP_BLOCK_ARRAY_SIZE],
                        startPoint = new Vector4[PROP_BLOCK_ARRAY_SIZE],
                        endPoint = new Vector4[PROP_BLOCK_ARRAY_SIZE]
                    });
                    size[numDataTypes]++;
                    numDataTypes++;
                }
            } else {
                propBlocks[index].Add(new MaterialPropertyBlock());
                data[index].Add(new()
                {
                    isErasing = new float[PROP_BLOCK_ARRAY_SIZE],
                    progress = new float[PROP_BLOCK_ARRAY_SIZE],
                    uvRescale = new float[PROP_BLOCK_ARRAY_SIZE],
                    uvOffset = new float[PROP_BLOCK_ARRAY_SIZE],
                    uvBackwards = new float[PROP_BLOCK_ARRAY_SIZE],
                    subchainLength = new float[PROP_BLOCK_ARRAY_SIZE],
                    startPoint = new Vector4[PROP_BLOCK_ARRAY_SIZE],
                    endPoint = new Vector4[PROP_BLOCK_ARRAY_SIZE]
                });
                size[index]++;
            }
        }

        public void WriteDataToPropBlock()
        {
            // Writes every chunk of every row, the same way the fixed list does, so a row's unused
            // extra chunks are written too.
            for (int i = 0; i < numDataTypes; i++) {
                for (int j = 0; j < size[i]; j++) {
                    BuildEffectPropBlockData dataArray = data[i][j];
                    propBlocks[i][j].SetFloatArray(ShaderIDManager.IsErasing, dataArray.isErasing);
                    propBlocks[i][j].SetFloatArray(ShaderIDManager.Progress, dataArray.progress);
                    propBlocks[i][j].SetFloatArray(ShaderIDManager.BuildEffectUVRescale, dataArray.uvRescale);
                    propBlocks[i][j].SetFloatArray(ShaderIDManager.BuildEffectUVOffset, dataArray.uvOffset);
                    propBlocks[i][j].SetFloatArray(ShaderIDManager.BuildEffectUVBackwards, dataArray.uvBackwards);
                    propBlocks[i][j].SetFloatArray(ShaderIDManager.BuildEffectSubchainLength, dataArray.subchainLength);
                    propBlocks[i][j].SetVectorArray(ShaderIDManager.StartPoint, dataArray.startPoint);
                    propBlocks[i][j].SetVectorArray(ShaderIDManager.EndPoint, dataArray.endPoint);
                }
            }
        }
    }
    #endregion

    #region Structs

    /// <summary>
    /// A struct, but its fields are array references. A copy taken from a list therefore writes
    /// into the same arrays the list holds, and RefreshInstanceData relies on this when it fills a
    /// local copy.
    /// </summary>
    private struct BuildEffectPropBlockData
    {
        public float[] isErasing;
        public float[] progress;
        public float[] uvRescale;
        public float[] uvOffset;
        public float[] uvBackwards;
        public float[] subchainLength;
        public Vector4[] startPoint;
        public Vector4[] endPoint;
    }

    [System.Serializable]
    public struct MeshVariationSet
    {
        /// <summary>
        /// Part indices (positions in renderableData) that make up this variation.
        /// </summary>
        public int[] renderableInstanceIndices;
    }

    [System.Serializable]
    public struct AxleTRSMatrixOverride
    {
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 scale;
        /// <summary>
        /// Index of the axle part in renderableData and renderableInstances. SetConnectorLength and
        /// SetConnectorVisibility act on that part.
        /// </summary>
        public int renderableDataIndex;
    }

    [System.Serializable]
    public struct RenderableData
    {
        /// <summary>
        /// The part's transform relative to its source. Plain parts combine it with the parent
        /// matrix; HVC end and belt parts place it after their per-source matrix instead.
        /// </summary>
        public Matrix4x4 trsMatrix;
        public Mesh mesh;
        public int submeshIndex;
        /// <summary>
        /// Supplies the materials and the hide flags that decide which material states this part is
        /// filed, cleared and drawn in.
        /// </summary>
        public HologramMaterialSet materialSet;

        // Used for AxleConnectors
        public bool isAxle;

        // Used for HVC
        public bool isEndHVC;

        // Used for VerticalBelts
        public VerticalBeltSegment verticalBeltSegment;
    }

    /// <summary>
    /// Selects which per-source belt list a part uses. With None, the part is placed from the
    /// parent matrix or its axle/HVC flag.
    /// </summary>
    public enum VerticalBeltSegment
    {
        None,
        TopInput,
        TopOutput,
        BottomInput,
        BottomOutput,
        MiddleUp,
        MiddleDown
    }
    #endregion

    #region Init
    // Called once on fresh boot up
    // Create an instance collection for each renderable and clear the registered sources
    public void Init()
    {
        // Fresh collections mean every per-source list starts empty, matching the registered
        // sources cleared below.
        renderableInstances = new RenderableDataInstanceCollection[renderableData.Length];
        for (int i = 0; i < renderableData.Length; i++) {
            renderableInstances[i] = new();
            renderableInstances[i].mesh = renderableData[i].mesh;
            renderableInstances[i].submeshIndex = renderableData[i].submeshIndex;
            renderableInstances[i].materialSet = renderableData[i].materialSet;
        }

        // Gives each prop list its chunk 0, so data[0] exists for the first BuildEffect source
        // even when no part has grown its fixed lists yet. The call with index 6 creates rows 0 to
        // 6 of the dynamic list, one chunk each. When such a part's dynamic lists first grow, its
        // row gets a second chunk, and only chunk 0 is used for its first 1023 slots.
        fixedBuildEffectPropBlockList.IncreaseBuildEffectArraySize();
        dynamicBuildEffectPropBlockList.IncreaseBuildEffectArraySize(6);

        registeredSources.Clear();
    }

    /// <summary>
    /// Appends the source, so its index is the previous count, and each per-source list below gains
    /// an element at that same index. Skip flags start false (shown). Axle, HVC end and top or
    /// bottom belt matrices start as the part's own trsMatrix, and middle segments start empty.
    /// Registering the same source twice adds a second entry, and IndexOf-based setters then reach
    /// only the first.
    /// </summary>
    public void RegisterObject(IHologramRenderable hologramRenderable)
    {
        registeredSources.Add(hologramRenderable);
        if (useSkips) {
            for (int i = 0; i < renderableInstances.Length; i++) {
                renderableInstances[i].skipsArray.Add(false);
            }
        }

        if (useAxleConnectors) {
            for (int i = 0; i < renderableInstances.Length; i++) {
                if (renderableData[i].isAxle) {
                    renderableInstances[i].axleTrsMatrixArray.Add(renderableData[i].trsMatrix);
                }
            }
        }

        if (useHVC) {
            for (int i = 0; i < renderableInstances.Length; i++) {
                if (renderableData[i].isEndHVC) {
                    renderableInstances[i].hvcEndTrsMatrixArray.Add(renderableData[i].trsMatrix);
                }
            }
        }

        if (useVerticalBelts) {
            for (int i = 0; i < renderableInstances.Length; i++) {
                // Only top and bottom pieces get a starting matrix; None parts add nothing, so
                // their belt lists stay empty.
                switch (renderableData[i].verticalBeltSegment) {
                    case VerticalBeltSegment.TopInput:
                        renderableInstances[i].verticalBeltTopInputTrsMatrixArray.Add(renderableData[i].trsMatrix);
                        break;
                    case VerticalBeltSegment.TopOutput:
                        renderableInstances[i].verticalBeltTopOutputTrsMatrixArray.Add(renderableData[i].trsMatrix);
                        break;
                    case VerticalBeltSegment.BottomInput:
                        renderableInstances[i].verticalBeltBottomInputTrsMatrixArray.Add(renderableData[i].trsMatrix);
                        break;
                    case VerticalBeltSegment.BottomOutput:
                        renderableInstances[i].verticalBeltBottomOutputTrsMatrixArray.Add(renderableData[i].trsMatrix);
                        break;
                    case VerticalBeltSegment.MiddleUp:
                        // Middle segments start with no matrices until
                        // SetVerticalBeltMiddleSegments fills them.
                        renderableInstances[i].verticalBeltMiddleUpTrsMatrixArray.Add(new());
                        break;
                    case VerticalBeltSegment.MiddleDown:
                        renderableInstances[i].verticalBeltMiddleDownTrsMatrixArray.Add(new());
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Removes the source and the element at its index from every per-source list, so later sources
    /// shift down by one and stay aligned. A source that was never registered leaves everything
    /// unchanged.
    /// </summary>
    public void UnregisterObject(IHologramRenderable hologramRenderable)
    {
        int index = registeredSources.IndexOf(hologramRenderable);
        if (index >= 0) {
            registeredSources.RemoveAt(index);
            if (useSkips) {
                for (int i = 0; i < renderableInstances.Length; i++) {
                    renderableInstances[i].skipsArray.RemoveAt(index);
                }
            }

            if (useAxleConnectors) {
                for (int i = 0; i < renderableInstances.Length; i++) {
                    if (renderableData[i].isAxle) {
                        renderableInstances[i].axleTrsMatrixArray.RemoveAt(index);
                    }
                }
            }

            if (useHVC) {
                for (int i = 0; i < renderableInstances.Length; i++) {
                    if (renderableData[i].isEndHVC) {
                        renderableInstances[i].hvcEndTrsMatrixArray.RemoveAt(index);
                    }
                }
            }

            // Mirrors RegisterObject's switch, so each list loses exactly the element the matching
            // case added.
            if (useVerticalBelts) {
                for (int i = 0; i < renderableInstances.Length; i++) {
                    switch (renderableData[i].verticalBeltSegment) {
                        case VerticalBeltSegment.TopInput:
                            renderableInstances[i].verticalBeltTopInputTrsMatrixArray.RemoveAt(index);
                            break;
                        case VerticalBeltSegment.TopOutput:
                            renderableInstances[i].verticalBeltTopOutputTrsMatrixArray.RemoveAt(index);
                            break;
                        case VerticalBeltSegment.BottomInput:
                            renderableInstances[i].verticalBeltBottomInputTrsMatrixArray.RemoveAt(index);
                            break;
                        case VerticalBeltSegment.BottomOutput:
                            renderableInstances[i].verticalBeltBottomOutputTrsMatrixArray.RemoveAt(index);
                            break;
                        case VerticalBeltSegment.MiddleUp:
                            renderableInstances[i].verticalBeltMiddleUpTrsMatrixArray[index].Clear();
                            renderableInstances[i].verticalBeltMiddleUpTrsMatrixArray.RemoveAt(index);
                            break;
                        case VerticalBeltSegment.MiddleDown:
                            renderableInstances[i].verticalBeltMiddleDownTrsMatrixArray[index].Clear();
                            renderableInstances[i].verticalBeltMiddleDownTrsMatrixArray.RemoveAt(index);
                            break;
                    }
                }
            }
        }
    }
    #endregion

    #region Drawing
    // Called once every frame in the update method of HologramPreview
    //
    // the depth mask is needed to not render the hologram above other objects
    public void RenderAllInstances() {
        // Each part is drawn per material state from its active chunks only; chunks above the
        // active count hold nothing this refresh. Within a state, the depth mask pass runs over
        // all chunks before the visible pass, and a state its material set hides is skipped even
        // if matrices exist.
        for (int i = 0; i < renderableInstances.Length; i++) {
            HologramMaterialSet materialSet = renderableInstances[i].materialSet;
            // Check which material types are enabled, if the instance array for that material is not empty, and render the arrays if the conditions are met
            if (!materialSet.hideOnDefault && renderableInstances[i].activeDefaultArrayCount > 0) {
                if (materialSet.useDepthMasks)
                    for (int j = 0; j < renderableInstances[i].activeDefaultArrayCount; j++)
                        Graphics.DrawMeshInstanced(renderableInstances[i].mesh, renderableInstances[i].submeshIndex, materialSet.defaultHologramDepthMask, renderableInstances[i].defaultTrsMatrixArray[j]);
                for (int j = 0; j < renderableInstances[i].activeDefaultArrayCount; j++)
                    Graphics.DrawMeshInstanced(renderableInstances[i].mesh, renderableInstances[i].submeshIndex, materialSet.defaultHologram, renderableInstances[i].defaultTrsMatrixArray[j]);
            }

            if (!materialSet.hideOnInvalid && renderableInstances[i].activeInvalidArrayCount > 0) {
                if (materialSet.useDepthMasks)
                    for (int j = 0; j < renderableInstances[i].activeInvalidArrayCount; j++)
                        Graphics.DrawMeshInstanced(renderableInstances[i].mesh, renderableInstances[i].submeshIndex, materialSet.invalidHologramDepthMask, renderableInstances[i].invalidTrsMatrixArray[j]);
                for (int j = 0; j < renderableInstances[i].activeInvalidArrayCount; j++) {
                    Graphics.DrawMeshInstanced(renderableInstances[i].mesh, renderableInstances[i].submeshIndex, materialSet.invalidHologram, renderableInstances[i].invalidTrsMatrixArray[j]);
                }
            }

            if (!materialSet.hideOnDeconstruct && renderableInstances[i].activeDeconstructArrayCount > 0) {
                if (materialSet.useDepthMasks)
                    for (int j = 0; j < renderableInstances[i].activeDeconstructArrayCount; j++)
                        Graphics.DrawMeshInstanced(renderableInstances[i].mesh, renderableInstances[i].submeshIndex, materialSet.deconstructHologramDepthMask, renderableInstances[i].deconstructTrsMatrixArray[j]);
                for (int j = 0; j < renderableInstances[i].activeDeconstructArrayCount; j++) {
                    Graphics.DrawMeshInstanced(renderableInstances[i].mesh, renderableInstances[i].submeshIndex, materialSet.deconstructHologram, renderableInstances[i].deconstructTrsMatrixArray[j]); } }

            if (!materialSet.hideOnOutOfInventory && renderableInstances[i].activeOutOfInventoryArrayCount > 0) {
                if (materialSet.useDepthMasks) {
                    for (int j = 0; j < renderableInstances[i].activeOutOfInventoryArrayCount; j++) {
                        Graphics.DrawMeshInstanced(renderableInstances[i].mesh, renderableInstances[i].submeshIndex, materialSet.outOfInventoryHologramDepthMask, renderableInstances[i].outOfInventoryTrsMatrixArray[j]); } }
                for (int j = 0; j < renderableInstances[i].activeOutOfInventoryArrayCount; j++) {
                    Graphics.DrawMeshInstanced(renderableInstances[i].mesh, renderableInstances[i].submeshIndex, materialSet.outOfInventoryHologram, renderableInstances[i].outOfInventoryTrsMatrixArray[j]); } }

            
            // Build effect draws use a part's dynamic chunks when it has any active, and its fixed
            // chunks otherwise. Each chunk is drawn twice, with buildEffect then
            // buildEffectHologram, both using the same property block.
            if (!materialSet.hideOnBuildEffect) {
                if (renderableInstances[i].activeDynamicBuildEffectArrayCount > 0) {
                    if (materialSet.useDepthMasks) {
                        for (int j = 0; j < renderableInstances[i].activeDynamicBuildEffectArrayCount; j++) {
                            // Dynamic blocks are looked up by part index i and chunk j, since each
                            // part's dynamic slots carry their own data.
                            Graphics.DrawMeshInstanced(renderableInstances[i].mesh, renderableInstances[i].submeshIndex, materialSet.buildEffectHologramDepthMask, renderableInstances[i].dynamicBuildEffectTrsMatrixArray[j], dynamicBuildEffectPropBlockList.propBlocks[i][j]);
                        }
                    }
                    for (int j = 0; j < renderableInstances[i].activeDynamicBuildEffectArrayCount; j++) {
                        Graphics.DrawMeshInstanced(renderableInstances[i].mesh, renderableInstances[i].submeshIndex, materialSet.buildEffect, renderableInstances[i].dynamicBuildEffectTrsMatrixArray[j], dynamicBuildEffectPropBlockList.propBlocks[i][j]);
                        Graphics.DrawMeshInstanced(renderableInstances[i].mesh, renderableInstances[i].submeshIndex, materialSet.buildEffectHologram, renderableInstances[i].dynamicBuildEffectTrsMatrixArray[j], dynamicBuildEffectPropBlockList.propBlocks[i][j]);
                    }
                } else if (renderableInstances[i].activeFixedBuildEffectArrayCount > 0) {
                    if (materialSet.useDepthMasks) {
                        for (int j = 0; j < renderableInstances[i].activeFixedBuildEffectArrayCount; j++) {
                            // Fixed blocks are looked up by chunk j alone. Slot k belongs to the
                            // same source in every part's fixed lists, so one block per chunk
                            // serves all parts.
                            Graphics.DrawMeshInstanced(renderableInstances[i].mesh, renderableInstances[i].submeshIndex, materialSet.buildEffectHologramDepthMask, renderableInstances[i].fixedBuildEffectTrsMatrixArray[j], fixedBuildEffectPropBlockList.propBlocks[j]);
                        }
                    }
                    for (int j = 0; j < renderableInstances[i].activeFixedBuildEffectArrayCount; j++) {
                        Graphics.DrawMeshInstanced(renderableInstances[i].mesh, renderableInstances[i].submeshIndex, materialSet.buildEffect, renderableInstances[i].fixedBuildEffectTrsMatrixArray[j], fixedBuildEffectPropBlockList.propBlocks[j]);
                        Graphics.DrawMeshInstanced(renderableInstances[i].mesh, renderableInstances[i].submeshIndex, materialSet.buildEffectHologram, renderableInstances[i].fixedBuildEffectTrsMatrixArray[j], fixedBuildEffectPropBlockList.propBlocks[j]);
                    }
                }
            }
        }
    }
    #endregion

    #region Refresh Instances
    /// <summary>
    /// Rebuilds all instance data from the registered sources in registration order. For each
    /// source it records every part's dynamic count, files the source through AddInstance, and for
    /// BuildEffect sources copies the source's shader values into its fixed slot and every dynamic
    /// slot it just took. Blocks are written once at the end.
    /// </summary>
    public void RefreshInstanceData()
    {
        // Resets the counts so filing starts at slot 0; the chunk lists keep their allocation.
        ClearInstances();
        Matrix4x4 parentMatrix;
        StreamedHologramData.MaterialType materialType;
        for (int i = 0; i < registeredSources.Count; i++) {
            registeredSources[i].GetHologramTRSMatrix(out parentMatrix);
            registeredSources[i].GetHologramMaterial(out materialType);
            // Each part's dynamic count before this source. The range from here to the count after
            // AddInstance is exactly the set of slots this source took.
            List<int> previousDynamicBuildEffectIndices = new();
            for (int j = 0; j < renderableInstances.Length; j++) {
                previousDynamicBuildEffectIndices.Add(renderableInstances[j].dynamicBuildEffectCount);
            }
            AddInstance(parentMatrix, materialType, i);
            if (materialType == StreamedHologramData.MaterialType.BuildEffect) {
                // fixedBuildEffectCount was already incremented for this source, hence the minus
                // one. Example: the 1025th BuildEffect source gives 1024, which is chunk 1, index
                // 1.
                int arrayIndex = (fixedBuildEffectCount - 1) / PROP_BLOCK_ARRAY_SIZE;
                int listIndex = (fixedBuildEffectCount - 1) % PROP_BLOCK_ARRAY_SIZE;
                registeredSources[i].GetBuildEffectPropBlockData(out var propBlockData);
                // A copy of the struct whose arrays are the list's own, so the writes below land
                // in the stored data.
                BuildEffectPropBlockData propBlockDataArrRef = fixedBuildEffectPropBlockList.data[arrayIndex];
                propBlockDataArrRef.isErasing[listIndex] = propBlockData.isErasing;
                propBlockDataArrRef.progress[listIndex] = propBlockData.progress;
                propBlockDataArrRef.uvRescale[listIndex] = propBlockData.uvRescale;
                propBlockDataArrRef.uvOffset[listIndex] = propBlockData.uvOffset;
                propBlockDataArrRef.uvBackwards[listIndex] = propBlockData.uvBackwards;
                propBlockDataArrRef.subchainLength[listIndex] = propBlockData.subchainLength;
                propBlockDataArrRef.startPoint[listIndex] = propBlockData.startPoint;
                propBlockDataArrRef.endPoint[listIndex] = propBlockData.endPoint;

                for (int j = 0; j < renderableInstances.Length; j++) {
                    // Example: a part at 1021 that takes three middle segments from this source
                    // gets slots 1021 and 1022 in chunk 0 and slot 1023 as index 0 of chunk 1. All
                    // three hold this source's values.
                    for (int k = previousDynamicBuildEffectIndices[j]; k < renderableInstances[j].dynamicBuildEffectCount; k++) {
                        arrayIndex = k / PROP_BLOCK_ARRAY_SIZE;
                        listIndex = k % PROP_BLOCK_ARRAY_SIZE;
                        BuildEffectPropBlockData dynPropBlockDataArrRef = dynamicBuildEffectPropBlockList.data[j][arrayIndex];
                        dynPropBlockDataArrRef.isErasing[listIndex] = propBlockData.isErasing;
                        dynPropBlockDataArrRef.progress[listIndex] = propBlockData.progress;
                        dynPropBlockDataArrRef.uvRescale[listIndex] = propBlockData.uvRescale;
                        dynPropBlockDataArrRef.uvOffset[listIndex] = propBlockData.uvOffset;
                        dynPropBlockDataArrRef.uvBackwards[listIndex] = propBlockData.uvBackwards;
                        dynPropBlockDataArrRef.subchainLength[listIndex] = propBlockData.subchainLength;
                        dynPropBlockDataArrRef.startPoint[listIndex] = propBlockData.startPoint;
                        dynPropBlockDataArrRef.endPoint[listIndex] = propBlockData.endPoint;
                    }
                }
            }
        }

        // Call the WriteDataToPropBlock once after all prop blocks have been pulled from the registered sources
        if (fixedBuildEffectCount > 0) fixedBuildEffectPropBlockList.WriteDataToPropBlock();
        if (dynamicBuildEffectCount > 0) dynamicBuildEffectPropBlockList.WriteDataToPropBlock();
    }

    /// <summary>
    /// Resets the global and per-part counts and empties the matrix chunks, but only for material
    /// states the part does not hide. AddInstance never files hidden states, so they have nothing
    /// to clear. Allocated chunk lists and their counts stay, so the next refresh reuses them
    /// without allocating.
    /// </summary>
    public void ClearInstances()
    {
        defaultCount = 0;
        invalidCount = 0;
        deconstructCount = 0;
        outOfInventoryCount = 0;
        fixedBuildEffectCount = 0;
        dynamicBuildEffectCount = 0;

        for (int i = 0; i < renderableInstances.Length; i++) {
            if (!renderableInstances[i].materialSet.hideOnDefault) {
                renderableInstances[i].defaultCount = 0;
                renderableInstances[i].activeDefaultArrayCount = 0;
                // Clears every allocated chunk, not just active ones; this covers any chunk that
                // was active at the previous refresh.
                for (int j = 0; j < renderableInstances[i].defaultArrayCount; j++) {
                    renderableInstances[i].defaultTrsMatrixArray[j].Clear();
                }
            }

            if (!renderableInstances[i].materialSet.hideOnInvalid) {
                renderableInstances[i].invalidCount = 0;
                renderableInstances[i].activeInvalidArrayCount = 0;
                for (int j = 0; j < renderableInstances[i].invalidArrayCount; j++) {
                    renderableInstances[i].invalidTrsMatrixArray[j].Clear();
                }
            }

            if (!renderableInstances[i].materialSet.hideOnDeconstruct) {
                renderableInstances[i].deconstructCount = 0;
                renderableInstances[i].activeDeconstructArrayCount = 0;
                for (int j = 0; j < renderableInstances[i].deconstructArrayCount; j++) {
                    renderableInstances[i].deconstructTrsMatrixArray[j].Clear();
                }
            }

            if (!renderableInstances[i].materialSet.hideOnOutOfInventory) {
                renderableInstances[i].outOfInventoryCount = 0;
                renderableInstances[i].activeOutOfInventoryArrayCount = 0;
                for (int j = 0; j < renderableInstances[i].outOfInventoryArrayCount; j++) {
                    renderableInstances[i].outOfInventoryTrsMatrixArray[j].Clear();
                }
            }

            // Fixed and dynamic lists share the one build effect hide flag, so both are reset
            // together.
            if (!renderableInstances[i].materialSet.hideOnBuildEffect) {
                renderableInstances[i].fixedBuildEffectCount = 0;
                renderableInstances[i].dynamicBuildEffectCount = 0;
                renderableInstances[i].activeFixedBuildEffectArrayCount = 0;
                renderableInstances[i].activeDynamicBuildEffectArrayCount = 0;
                for (int j = 0; j < renderableInstances[i].fixedBuildEffectArrayCount; j++) {
                    renderableInstances[i].fixedBuildEffectTrsMatrixArray[j].Clear();
                }
                for (int j = 0; j < renderableInstances[i].dynamicBuildEffectArrayCount; j++) {
                    renderableInstances[i].dynamicBuildEffectTrsMatrixArray[j].Clear();
                }
            }
        }
    }
    #endregion

    #region Array Management Helpers
    /// <summary>
    /// Files one source into every part's lists for the given material state, reading per-source
    /// data at registeredIndex. Parts skipped for this source, or hidden for this state, are left
    /// out. Each kept part takes a slot and gets a matrix chosen by its flags, checked in this
    /// order: axle, HVC end, belt kind, plain. A part flagged both axle and HVC end takes the axle
    /// path. The global per-state source count rises by one at the end.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void AddInstance(Matrix4x4 parentMatrix, StreamedHologramData.MaterialType materialType, int registeredIndex)
    {
        int arrayStartIndex = 0;
        RenderableDataInstanceCollection renderableDataInstanceCollection;
        Matrix4x4 tempMatrixTwo;
        switch (materialType) {
            case StreamedHologramData.MaterialType.Default:
                for (int i = 0; i < renderableInstances.Length; i++) {
                    // Skip flags exist only when useSkips is set, hence the guard.
                    if (useSkips) if (renderableInstances[i].skipsArray[registeredIndex]) continue;
                    if (renderableInstances[i].materialSet.hideOnDefault) continue;
                    // The slot is taken before the matrix is chosen, so every kept part gets one
                    // slot here. Middle belt pieces take further slots only for their second and
                    // later segments.
                    arrayStartIndex = IncrementCountAndGetArrayIndex(i, ref renderableInstances[i].defaultCount, ref renderableInstances[i].activeDefaultArrayCount, ref renderableInstances[i].defaultArrayCount, ref renderableInstances[i].defaultTrsMatrixArray);
                    if (renderableData[i].isAxle) {
                        // Axle parts: the parent matrix followed by the per-source axle matrix.
                        // That matrix stands in for the part's trsMatrix and carries the length
                        // set by SetConnectorLength.
                        tempMatrixTwo = renderableInstances[i].axleTrsMatrixArray[registeredIndex];
                        renderableInstances[i].defaultTrsMatrixArray[arrayStartIndex].Add(WELVEREL_Utils.Multiply(parentMatrix, tempMatrixTwo));
                    } else if (renderableData[i].isEndHVC) {
                        tempMatrixTwo = renderableInstances[i].hvcEndTrsMatrixArray[registeredIndex];
                        // HVC end parts ignore the parent matrix: the per-source end matrix from
                        // SetHvcEndTransform comes first, then the part's own trsMatrix. Until
                        // SetHvcEndTransform is called, the stored end matrix is the trsMatrix
                        // copied at registration.
                        renderableInstances[i].defaultTrsMatrixArray[arrayStartIndex].Add(WELVEREL_Utils.Multiply(tempMatrixTwo, renderableData[i].trsMatrix));
                    } else {
                        if (renderableData[i].verticalBeltSegment != VerticalBeltSegment.None) {
                            VerticalBeltSegment verticalBeltSegment = renderableData[i].verticalBeltSegment;

                            switch (verticalBeltSegment) {
                                case VerticalBeltSegment.TopInput:
                                    tempMatrixTwo = renderableInstances[i].verticalBeltTopInputTrsMatrixArray[registeredIndex];
                                    // Top and bottom belt pieces are also placed from their
                                    // per-source matrix, set by the VerticalBelt setters, without
                                    // the parent matrix.
                                    renderableInstances[i].defaultTrsMatrixArray[arrayStartIndex].Add(WELVEREL_Utils.Multiply(tempMatrixTwo, renderableData[i].trsMatrix));
                                    break;
                                case VerticalBeltSegment.TopOutput:
                                    tempMatrixTwo = renderableInstances[i].verticalBeltTopOutputTrsMatrixArray[registeredIndex];
                                    renderableInstances[i].defaultTrsMatrixArray[arrayStartIndex].Add(WELVEREL_Utils.Multiply(tempMatrixTwo, renderableData[i].trsMatrix));
                                    break;
                                case VerticalBeltSegment.BottomInput:
                                    tempMatrixTwo = renderableInstances[i].verticalBeltBottomInputTrsMatrixArray[registeredIndex];
                                    renderableInstances[i].defaultTrsMatrixArray[arrayStartIndex].Add(WELVEREL_Utils.Multiply(tempMatrixTwo, renderableData[i].trsMatrix));
                                    break;
                                case VerticalBeltSegment.BottomOutput:
                                    tempMatrixTwo = renderableInstances[i].verticalBeltBottomOutputTrsMatrixArray[registeredIndex];
                                    renderableInstances[i].defaultTrsMatrixArray[arrayStartIndex].Add(WELVEREL_Utils.Multiply(tempMatrixTwo, renderableData[i].trsMatrix));
                                    break;
                                case VerticalBeltSegment.MiddleUp:
                                    for (int j = 0; j < renderableInstances[i].verticalBeltMiddleUpTrsMatrixArray[registeredIndex].Count; j++) {
                                        // The first segment uses the slot taken above, and each
                                        // further one takes its own; for example, 3 segments take
                                        // 3 slots in all. With 0 segments the slot taken above
                                        // gets no matrix. SetVerticalBeltMiddleSegments marks the
                                        // part skipped in that case, so with skips on, the part is
                                        // left out before any slot is taken.
                                        if (j > 0) arrayStartIndex = IncrementCountAndGetArrayIndex(i, ref renderableInstances[i].defaultCount, ref renderableInstances[i].activeDefaultArrayCount, ref renderableInstances[i].defaultArrayCount, ref renderableInstances[i].defaultTrsMatrixArray);
                                        tempMatrixTwo = renderableInstances[i].verticalBeltMiddleUpTrsMatrixArray[registeredIndex][j];
                                        renderableInstances[i].defaultTrsMatrixArray[arrayStartIndex].Add(WELVEREL_Utils.Multiply(tempMatrixTwo, renderableData[i].trsMatrix));
                                    }
                                    break;
                                case VerticalBeltSegment.MiddleDown:
                                    for (int j = 0; j < renderableInstances[i].verticalBeltMiddleDownTrsMatrixArray[registeredIndex].Count; j++) {
                                        if (j > 0) arrayStartIndex = IncrementCountAndGetArrayIndex(i, ref renderableInstances[i].defaultCount, ref renderableInstances[i].activeDefaultArrayCount, ref renderableInstances[i].defaultArrayCount, ref renderableInstances[i].defaultTrsMatrixArray);
                                        tempMatrixTwo = renderableInstances[i].verticalBeltMiddleDownTrsMatrixArray[registeredIndex][j];
                                        renderableInstances[i].defaultTrsMatrixArray[arrayStartIndex].Add(WELVEREL_Utils.Multiply(tempMatrixTwo, renderableData[i].trsMatrix));
                                    }
                                    break;
                            }
                        } else {
                            // Plain parts: the parent matrix followed by the part's own trsMatrix.
                            renderableInstances[i].defaultTrsMatrixArray[arrayStartIndex].Add(WELVEREL_Utils.Multiply(parentMatrix, renderableData[i].trsMatrix));
                        }
                    }
                }
                break;
            // Same paths as Default, writing the invalid lists and counts instead.
            case StreamedHologramData.MaterialType.Invalid:
                for (int i = 0; i < renderableInstances.Length; i++) {
                    if (useSkips) if (renderableInstances[i].skipsArray[registeredIndex]) continue;
                    if (renderableInstances[i].materialSet.hideOnInvalid) continue;
                    arrayStartIndex = IncrementCountAndGetArrayIndex(i, ref renderableInstances[i].invalidCount, ref renderableInstances[i].activeInvalidArrayCount, ref renderableInstances[i].invalidArrayCount, ref renderableInstances[i].invalidTrsMatrixArray);
                    if (renderableData[i].isAxle) {
                        tempMatrixTwo = renderableInstances[i].axleTrsMatrixArray[registeredIndex];
                        renderableInstances[i].invalidTrsMatrixArray[arrayStartIndex].Add(WELVEREL_Utils.Multiply(parentMatrix, tempMatrixTwo));
                    }
                    else if (renderableData[i].isEndHVC) {
                        tempMatrixTwo = renderableInstances[i].hvcEndTrsMatrixArray[registeredIndex];
                        renderableInstances[i].invalidTrsMatrixArray[arrayStartIndex].Add(WELVEREL_Utils.Multiply(tempMatrixTwo, renderableData[i].trsMatrix));
                    } else {
                        if (renderableData[i].verticalBeltSegment != VerticalBeltSegment.None) {
                            var verticalBeltSegment = renderableData[i].verticalBeltSegment;

                            switch (verticalBeltSegment) {
                                case VerticalBeltSegment.TopInput:
                                    tempMatrixTwo = renderableInstances[i].verticalBeltTopInputTrsMatrixArray[registeredIndex];
                                    renderableInstances[i].invalidTrsMatrixArray[arrayStartIndex].Add(WELVEREL_Utils.Multiply(tempMatrixTwo, renderableData[i].trsMatrix));
                                    break;
                                case VerticalBeltSegment.TopOutput:
                                    tempMatrixTwo = renderableInstances[i].verticalBeltTopOutputTrsMatrixArray[registeredIndex];
                                    renderableInstances[i].invalidTrsMatrixArray[arrayStartIndex].Add(WELVEREL_Utils.Multiply(tempMatrixTwo, renderableData[i].trsMatrix));
                                    break;
                                case VerticalBeltSegment.BottomInput:
                                    tempMatrixTwo = renderableInstances[i].verticalBeltBottomInputTrsMatrixArray[registeredIndex];
                                    renderableInstances[i].invalidTrsMatrixArray[arrayStartIndex].Add(WELVEREL_Utils.Multiply(tempMatrixTwo, renderableData[i].trsMatrix));
                                    break;
                                case VerticalBeltSegment.BottomOutput:
                                    tempMatrixTwo = renderableInstances[i].verticalBeltBottomOutputTrsMatrixArray[registeredIndex];
                                    renderableInstances[i].invalidTrsMatrixArray[arrayStartIndex].Add(WELVEREL_Utils.Multiply(tempMatrixTwo, renderableData[i].trsMatrix));
                                    break;
                                case VerticalBeltSegment.MiddleUp:
                                    for (int j = 0; j < renderableInstances[i].verticalBeltMiddleUpTrsMatrixArray[registeredIndex].Count; j++) {
                                        if (j > 0) arrayStartIndex = IncrementCountAndGetArrayIndex(i, ref renderableInstances[i].invalidCount, ref renderableInstances[i].activeInvalidArrayCount, ref renderableInstances[i].invalidArrayCount, ref renderableInstances[i].invalidTrsMatrixArray);
                                        tempMatrixTwo = renderableInstances[i].verticalBeltMiddleUpTrsMatrixArray[registeredIndex][j];
                                        renderableInstances[i].invalidTrsMatrixArray[arrayStartIndex].Add(WELVEREL_Utils.Multiply(tempMatrixTwo, renderableData[i].trsMatrix));
                                    }
                                    break;
                                case VerticalBeltSegment.MiddleDown:
                                    for (int j = 0; j < renderableInstances[i].verticalBeltMiddleDownTrsMatrixArray[registeredIndex].Count; j++) {
                                        if (j > 0) arrayStartIndex = IncrementCountAndGetArrayIndex(i, ref renderableInstances[i].invalidCount, ref renderableInstances[i].activeInvalidArrayCount, ref renderableInstances[i].invalidArrayCount, ref renderableInstances[i].invalidTrsMatrixArray);
                                        tempMatrixTwo = renderableInstances[i].verticalBeltMiddleDownTrsMatrixArray[registeredIndex][j];
                                        renderableInstances[i].invalidTrsMatrixArray[arrayStartIndex].Add(WELVEREL_Utils.Multiply(tempMatrixTwo, renderableData[i].trsMatrix));
                                    }
                                    break;
                            }
                        }
                        else {
                            renderableInstances[i].invalidTrsMatrixArray[arrayStartIndex].Add(WELVEREL_Utils.Multiply(parentMatrix, renderableData[i].trsMatrix));
                        }
                    }
                }
                break;
            // Same paths as Default, writing the deconstruct lists and counts.
            case StreamedHologramData.MaterialType.Deconstruct:
                for (int i = 0; i < renderableInstances.Length; i++) {
                    if (useSkips) if (renderableInstances[i].skipsArray[registeredIndex]) continue;
                    if (renderableInstances[i].materialSet.hideOnDeconstruct) continue;
                    arrayStartIndex = IncrementCountAndGetArrayIndex(i, ref renderableInstances[i].deconstructCount, ref renderableInstances[i].activeDeconstructArrayCount, ref renderableInstances[i].deconstructArrayCount, ref renderableInstances[i].deconstructTrsMatrixArray);
                    if (renderableData[i].isAxle) {
                        tempMatrixTwo = renderableInstances[i].axleTrsMatrixArray[registeredIndex];
                        renderableInstances[i].deconstructTrsMatrixArray[arrayStartIndex].Add(WELVEREL_Utils.Multiply(parentMatrix, tempMatrixTwo));
                    }
                    else if (renderableData[i].isEndHVC) {
                        tempMatrixTwo = renderableInstances[i].hvcEndTrsMatrixArray[registeredIndex];
                        renderableInstances[i].deconstructTrsMatrixArray[arrayStartIndex].Add(WELVEREL_Utils.Multiply(tempMatrixTwo, renderableData[i].trsMatrix));
                    }
                    else {
                        if (renderableData[i].verticalBeltSegment != VerticalBeltSegment.None) {
                            VerticalBeltSegment verticalBeltSegment = renderableData[i].verticalBeltSegment;

                            switch (verticalBeltSegment)
                            {
                                case VerticalBeltSegment.TopInput:
                                    tempMatrixTwo = renderableInstances[i].verticalBeltTopInputTrsMatrixArray[registeredIndex];
                                    renderableInstances[i].deconstructTrsMatrixArray[arrayStartIndex].Add(WELVEREL_Utils.Multiply(tempMatrixTwo, renderableData[i].trsMatrix));
                                    break;
                                case VerticalBeltSegment.TopOutput:
                                    tempMatrixTwo = renderableInstances[i].verticalBeltTopOutputTrsMatrixArray[registeredIndex];
                                    renderableInstances[i].deconstructTrsMatrixArray[arrayStartIndex].Add(WELVEREL_Utils.Multiply(tempMatrixTwo, renderableData[i].trsMatrix));
                                    break;
                                case VerticalBeltSegment.BottomInput:
                                    tempMatrixTwo = renderableInstances[i].verticalBeltBottomInputTrsMatrixArray[registeredIndex];
                                    renderableInstances[i].deconstructTrsMatrixArray[arrayStartIndex].Add(WELVEREL_Utils.Multiply(tempMatrixTwo, renderableData[i].trsMatrix));
                                    break;
                                case VerticalBeltSegment.BottomOutput:
                                    tempMatrixTwo = renderableInstances[i].verticalBeltBottomOutputTrsMatrixArray[registeredIndex];
                                    renderableInstances[i].deconstructTrsMatrixArray[arrayStartIndex].Add(WELVEREL_Utils.Multiply(tempMatrixTwo, renderableData[i].trsMatrix));
                                    break;
                                case VerticalBeltSegment.MiddleUp:
                                    for (int j = 0; j < renderableInstances[i].verticalBeltMiddleUpTrsMatrixArray[registeredIndex].Count; j++) {
                                        if (j > 0) arrayStartIndex = IncrementCountAndGetArrayIndex(i, ref renderableInstances[i].deconstructCount, ref renderableInstances[i].activeDeconstructArrayCount, ref renderableInstances[i].deconstructArrayCount, ref renderableInstances[i].deconstructTrsMatrixArray);
                                        tempMatrixTwo = renderableInstances[i].verticalBeltMiddleUpTrsMatrixArray[registeredIndex][j];
                                        renderableInstances[i].deconstructTrsMatrixArray[arrayStartIndex].Add(WELVEREL_Utils.Multiply(tempMatrixTwo, renderableData[i].trsMatrix));
                                    }
                                    break;
                                case VerticalBeltSegment.MiddleDown:
                                    for (int j = 0; j < renderableInstances[i].verticalBeltMiddleDownTrsMatrixArray[registeredIndex].Count; j++) {
                                        if (j > 0) arrayStartIndex = IncrementCountAndGetArrayIndex(i, ref renderableInstances[i].deconstructCount, ref renderableInstances[i].activeDeconstructArrayCount, ref renderableInstances[i].deconstructArrayCount, ref renderableInstances[i].deconstructTrsMatrixArray);
                                        tempMatrixTwo = renderableInstances[i].verticalBeltMiddleDownTrsMatrixArray[registeredIndex][j];
                                        renderableInstances[i].deconstructTrsMatrixArray[arrayStartIndex].Add(WELVEREL_Utils.Multiply(tempMatrixTwo, renderableData[i].trsMatrix));
                                    }
                                    break;
                            }
                        }
                        else {
                            renderableInstances[i].deconstructTrsMatrixArray[arrayStartIndex].Add(WELVEREL_Utils.Multiply(parentMatrix, renderableData[i].trsMatrix));
                        }
                    }
                }
                break;
            // Same paths as Default, writing the out-of-inventory lists and counts.
            case StreamedHologramData.MaterialType.OutOfInventory:
                for (int i = 0; i < renderableInstances.Length; i++) {
                    if (useSkips) if (renderableInstances[i].skipsArray[registeredIndex]) continue;
                    if (renderableInstances[i].materialSet.hideOnOutOfInventory) continue;
                    arrayStartIndex = IncrementCountAndGetArrayIndex(i, ref renderableInstances[i].outOfInventoryCount, ref renderableInstances[i].activeOutOfInventoryArrayCount, ref renderableInstances[i].outOfInventoryArrayCount, ref renderableInstances[i].outOfInventoryTrsMatrixArray);
                    if (renderableData[i].isAxle) {
                        tempMatrixTwo = renderableInstances[i].axleTrsMatrixArray[registeredIndex];
                        renderableInstances[i].outOfInventoryTrsMatrixArray[arrayStartIndex].Add(WELVEREL_Utils.Multiply(parentMatrix, tempMatrixTwo));
                    }
                    else if (renderableData[i].isEndHVC) {
                        tempMatrixTwo = renderableInstances[i].hvcEndTrsMatrixArray[registeredIndex];
                        renderableInstances[i].outOfInventoryTrsMatrixArray[arrayStartIndex].Add(WELVEREL_Utils.Multiply(tempMatrixTwo, renderableData[i].trsMatrix));
                    }
                    else {
                        if (renderableData[i].verticalBeltSegment != VerticalBeltSegment.None) {
                            var verticalBeltSegment = renderableData[i].verticalBeltSegment;

                            switch (verticalBeltSegment) {
                                case VerticalBeltSegment.TopInput:
                                    tempMatrixTwo = renderableInstances[i].verticalBeltTopInputTrsMatrixArray[registeredIndex];
                                    renderableInstances[i].outOfInventoryTrsMatrixArray[arrayStartIndex].Add(WELVEREL_Utils.Multiply(tempMatrixTwo, renderableData[i].trsMatrix));
                                    break;
                                case VerticalBeltSegment.TopOutput:
                                    tempMatrixTwo = renderableInstances[i].verticalBeltTopOutputTrsMatrixArray[registeredIndex];
                                    renderableInstances[i].outOfInventoryTrsMatrixArray[arrayStartIndex].Add(WELVEREL_Utils.Multiply(tempMatrixTwo, renderableData[i].trsMatrix));
                                    break;
                                case VerticalBeltSegment.BottomInput:
                                    tempMatrixTwo = renderableInstances[i].verticalBeltBottomInputTrsMatrixArray[registeredIndex];
                                    renderableInstances[i].outOfInventoryTrsMatrixArray[arrayStartIndex].Add(WELVEREL_Utils.Multiply(tempMatrixTwo, renderableData[i].trsMatrix));
                                    break;
                                case VerticalBeltSegment.BottomOutput:
                                    tempMatrixTwo = renderableInstances[i].verticalBeltBottomOutputTrsMatrixArray[registeredIndex];
                                    renderableInstances[i].outOfInventoryTrsMatrixArray[arrayStartIndex].Add(WELVEREL_Utils.Multiply(tempMatrixTwo, renderableData[i].trsMatrix));
                                    break;
                                case VerticalBeltSegment.MiddleUp:
                                    for (int j = 0; j < renderableInstances[i].verticalBeltMiddleUpTrsMatrixArray[registeredIndex].Count; j++) {
                                        if (j > 0) arrayStartIndex = IncrementCountAndGetArrayIndex(i, ref renderableInstances[i].outOfInventoryCount, ref renderableInstances[i].activeOutOfInventoryArrayCount, ref renderableInstances[i].outOfInventoryArrayCount, ref renderableInstances[i].outOfInventoryTrsMatrixArray);
                                        tempMatrixTwo = renderableInstances[i].verticalBeltMiddleUpTrsMatrixArray[registeredIndex][j];
                                        renderableInstances[i].outOfInventoryTrsMatrixArray[arrayStartIndex].Add(WELVEREL_Utils.Multiply(tempMatrixTwo, renderableData[i].trsMatrix));
                                    }
                                    break;
                                case VerticalBeltSegment.MiddleDown:
                                    for (int j = 0; j < renderableInstances[i].verticalBeltMiddleDownTrsMatrixArray[registeredIndex].Count; j++) {
                                        if (j > 0) arrayStartIndex = IncrementCountAndGetArrayIndex(i, ref renderableInstances[i].outOfInventoryCount, ref renderableInstances[i].activeOutOfInventoryArrayCount, ref renderableInstances[i].outOfInventoryArrayCount, ref renderableInstances[i].outOfInventoryTrsMatrixArray);
                                        tempMatrixTwo = renderableInstances[i].verticalBeltMiddleDownTrsMatrixArray[registeredIndex][j];
                                        renderableInstances[i].outOfInventoryTrsMatrixArray[arrayStartIndex].Add(WELVEREL_Utils.Multiply(tempMatrixTwo, renderableData[i].trsMatrix));
                                    }
                                    break;
                            }
                        }
                        else {
                            renderableInstances[i].outOfInventoryTrsMatrixArray[arrayStartIndex].Add(WELVEREL_Utils.Multiply(parentMatrix, renderableData[i].trsMatrix));
                        }
                    }
                }
                break;
            // For BuildEffect, a skipped part is checked for the hide flag first, so a hidden
            // skipped part takes no slot at all. Belt parts put their matrices in the dynamic
            // lists.
            case StreamedHologramData.MaterialType.BuildEffect:
                for (int i = 0; i < renderableInstances.Length; i++) {
                    if (useSkips) if (renderableInstances[i].skipsArray[registeredIndex]) {
                        if (renderableInstances[i].materialSet.hideOnBuildEffect) continue;
                        // A skipped renderable still takes its fixed slot, holding a zero matrix
                        // that draws nothing, so later slots stay paired with their source's data.
                        arrayStartIndex = IncrementCountAndGetArrayIndex(i, ref renderableInstances[i].fixedBuildEffectCount, ref renderableInstances[i].activeFixedBuildEffectArrayCount, ref renderableInstances[i].fixedBuildEffectArrayCount, ref renderableInstances[i].fixedBuildEffectTrsMatrixArray, ref fixedBuildEffectPropBlockList);
                        renderableInstances[i].fixedBuildEffectTrsMatrixArray[arrayStartIndex].Add(Matrix4x4.zero);
                        continue;
                    }
                    if (renderableInstances[i].materialSet.hideOnBuildEffect) continue;
                    // Every part that reaches here takes a fixed slot, belt parts included. As a
                    // result, the fixed counts of all non-hidden parts rise by one together for
                    // each BuildEffect source.
                    arrayStartIndex = IncrementCountAndGetArrayIndex(i, ref renderableInstances[i].fixedBuildEffectCount, ref renderableInstances[i].activeFixedBuildEffectArrayCount, ref renderableInstances[i].fixedBuildEffectArrayCount, ref renderableInstances[i].fixedBuildEffectTrsMatrixArray, ref fixedBuildEffectPropBlockList);
                    if (renderableData[i].isAxle) {
                        tempMatrixTwo = renderableInstances[i].axleTrsMatrixArray[registeredIndex];
                        renderableInstances[i].fixedBuildEffectTrsMatrixArray[arrayStartIndex].Add(WELVEREL_Utils.Multiply(parentMatrix, tempMatrixTwo));
                    }
                    else if (renderableData[i].isEndHVC) {
                        tempMatrixTwo = renderableInstances[i].hvcEndTrsMatrixArray[registeredIndex];
                        renderableInstances[i].fixedBuildEffectTrsMatrixArray[arrayStartIndex].Add(WELVEREL_Utils.Multiply(tempMatrixTwo, renderableData[i].trsMatrix));
                    }
                    else {
                        if (renderableData[i].verticalBeltSegment != VerticalBeltSegment.None) {
                            VerticalBeltSegment verticalBeltSegment = renderableData[i].verticalBeltSegment;

                            switch (verticalBeltSegment)
                            {
                                case VerticalBeltSegment.TopInput:
                                    // Belt pieces take a dynamic slot per matrix, including the
                                    // first middle segment, because their matrices go into the
                                    // dynamic lists. The global dynamic count tracks the total so
                                    // RefreshInstanceData knows the dynamic blocks need writing.
                                    arrayStartIndex = IncrementCountAndGetArrayIndex(i, ref renderableInstances[i].dynamicBuildEffectCount, ref renderableInstances[i].activeDynamicBuildEffectArrayCount, ref renderableInstances[i].dynamicBuildEffectArrayCount, ref renderableInstances[i].dynamicBuildEffectTrsMatrixArray, ref dynamicBuildEffectPropBlockList);
                                    tempMatrixTwo = renderableInstances[i].verticalBeltTopInputTrsMatrixArray[registeredIndex];
                                    renderableInstances[i].dynamicBuildEffectTrsMatrixArray[arrayStartIndex].Add(WELVEREL_Utils.Multiply(tempMatrixTwo, renderableData[i].trsMatrix));
                                    dynamicBuildEffectCount++;
                                    break;
                                case VerticalBeltSegment.TopOutput:
                                    arrayStartIndex = IncrementCountAndGetArrayIndex(i, ref renderableInstances[i].dynamicBuildEffectCount, ref renderableInstances[i].activeDynamicBuildEffectArrayCount, ref renderableInstances[i].dynamicBuildEffectArrayCount, ref renderableInstances[i].dynamicBuildEffectTrsMatrixArray, ref dynamicBuildEffectPropBlockList);
                                    tempMatrixTwo = renderableInstances[i].verticalBeltTopOutputTrsMatrixArray[registeredIndex];
                                    renderableInstances[i].dynamicBuildEffectTrsMatrixArray[arrayStartIndex].Add(WELVEREL_Utils.Multiply(tempMatrixTwo, renderableData[i].trsMatrix));
                                    dynamicBuildEffectCount++;
                                    break;
                                case VerticalBeltSegment.BottomInput:
                                    arrayStartIndex = IncrementCountAndGetArrayIndex(i, ref renderableInstances[i].dynamicBuildEffectCount, ref renderableInstances[i].activeDynamicBuildEffectArrayCount, ref renderableInstances[i].dynamicBuildEffectArrayCount, ref renderableInstances[i].dynamicBuildEffectTrsMatrixArray, ref dynamicBuildEffectPropBlockList);
                                    tempMatrixTwo = renderableInstances[i].verticalBeltBottomInputTrsMatrixArray[registeredIndex];
                                    renderableInstances[i].dynamicBuildEffectTrsMatrixArray[arrayStartIndex].Add(WELVEREL_Utils.Multiply(tempMatrixTwo, renderableData[i].trsMatrix));
                                    dynamicBuildEffectCount++;
                                    break;
                                case VerticalBeltSegment.BottomOutput:
                                    arrayStartIndex = IncrementCountAndGetArrayIndex(i, ref renderableInstances[i].dynamicBuildEffectCount, ref renderableInstances[i].activeDynamicBuildEffectArrayCount, ref renderableInstances[i].dynamicBuildEffectArrayCount, ref renderableInstances[i].dynamicBuildEffectTrsMatrixArray, ref dynamicBuildEffectPropBlockList);
                                    tempMatrixTwo = renderableInstances[i].verticalBeltBottomOutputTrsMatrixArray[registeredIndex];
                                    renderableInstances[i].dynamicBuildEffectTrsMatrixArray[arrayStartIndex].Add(WELVEREL_Utils.Multiply(tempMatrixTwo, renderableData[i].trsMatrix));
                                    dynamicBuildEffectCount++;
                                    break;
                                case VerticalBeltSegment.MiddleUp:
                                    for (int j = 0; j < renderableInstances[i].verticalBeltMiddleUpTrsMatrixArray[registeredIndex].Count; j++) {
                                        arrayStartIndex = IncrementCountAndGetArrayIndex(i, ref renderableInstances[i].dynamicBuildEffectCount, ref renderableInstances[i].activeDynamicBuildEffectArrayCount, ref renderableInstances[i].dynamicBuildEffectArrayCount, ref renderableInstances[i].dynamicBuildEffectTrsMatrixArray, ref dynamicBuildEffectPropBlockList);
                                        tempMatrixTwo = renderableInstances[i].verticalBeltMiddleUpTrsMatrixArray[registeredIndex][j];
                                        renderableInstances[i].dynamicBuildEffectTrsMatrixArray[arrayStartIndex].Add(WELVEREL_Utils.Multiply(tempMatrixTwo, renderableData[i].trsMatrix));
                                        dynamicBuildEffectCount++;
                                    }
                                    break;
                                case VerticalBeltSegment.MiddleDown:
                                    for (int j = 0; j < renderableInstances[i].verticalBeltMiddleDownTrsMatrixArray[registeredIndex].Count; j++) {
                                        arrayStartIndex = IncrementCountAndGetArrayIndex(i, ref renderableInstances[i].dynamicBuildEffectCount, ref renderableInstances[i].activeDynamicBuildEffectArrayCount, ref renderableInstances[i].dynamicBuildEffectArrayCount, ref renderableInstances[i].dynamicBuildEffectTrsMatrixArray, ref dynamicBuildEffectPropBlockList);
                                        tempMatrixTwo = renderableInstances[i].verticalBeltMiddleDownTrsMatrixArray[registeredIndex][j];
                                        renderableInstances[i].dynamicBuildEffectTrsMatrixArray[arrayStartIndex].Add(WELVEREL_Utils.Multiply(tempMatrixTwo, renderableData[i].trsMatrix));
                                        dynamicBuildEffectCount++;
                                    }
                                    break;
                            }
                        }
                        else {
                            // Plain parts put their matrix in the fixed slot taken above.
                            renderableInstances[i].fixedBuildEffectTrsMatrixArray[arrayStartIndex].Add(WELVEREL_Utils.Multiply(parentMatrix, renderableData[i].trsMatrix));
                        }
                    }
                }
                break;
        }

        // Counts sources, not instances: one per call, however many parts were filed.
        // RefreshInstanceData reads fixedBuildEffectCount right after this returns.
        switch (materialType) {
            case StreamedHologramData.MaterialType.Default:
                defaultCount++;
                break;
            case StreamedHologramData.MaterialType.Invalid:
                invalidCount++;
                break;
            case StreamedHologramData.MaterialType.Deconstruct:
                deconstructCount++;
                break;
            case StreamedHologramData.MaterialType.OutOfInventory:
                outOfInventoryCount++;
                break;
            case StreamedHologramData.MaterialType.BuildEffect:
                fixedBuildEffectCount++;
                break;
        }
    }
    
    /// <summary>
    /// Returns the chunk for the next slot and advances the count. The chunk is count / 1023 taken
    /// before the increment, so slots 0 to 1022 land in chunk 0 and slot 1023 opens chunk 1. The
    /// active chunk count grows when a chunk is first used this refresh; a new list is allocated
    /// only if that chunk never was. Example: count 1023, active 1, allocated 2 returns 1, sets
    /// active to 2 and allocates nothing.
    /// </summary>
    private int IncrementCountAndGetArrayIndex(int i, ref int count, ref int activeArrayCount, ref int arrayCount, ref List<List<Matrix4x4>> trsMatrixArray) {
        int arrayIndex = count / PROP_BLOCK_ARRAY_SIZE;
        count++;
        if (activeArrayCount <= arrayIndex) {
            activeArrayCount++;
            if (arrayCount <= arrayIndex) {
                trsMatrixArray.Add(new List<Matrix4x4>());
                arrayCount++;
            }
        }
        return arrayIndex;
    }

    /// <summary>
    /// Same as above, but a newly allocated chunk also adds a chunk to the shared fixed list, so
    /// that list grows each time any part's fixed lists grow.
    /// </summary>
    private int IncrementCountAndGetArrayIndex(int i, ref int count, ref int activeArrayCount, ref int arrayCount, ref List<List<Matrix4x4>> trsMatrixArray, ref BuildEffectPropBlockList propBlockList) {
        int arrayIndex = count / PROP_BLOCK_ARRAY_SIZE;
        count++;
        if (activeArrayCount <= arrayIndex) {
            activeArrayCount++;
            if (arrayCount <= arrayIndex) {
                trsMatrixArray.Add(new List<Matrix4x4>());
                propBlockList.IncreaseBuildEffectArraySize();
                arrayCount++;
            }
        }
        return arrayIndex;
    }

    /// <summary>
    /// Same as above, but a newly allocated chunk is added to row i of the dynamic list, which ties
    /// the part index to its row.
    /// </summary>
    private int IncrementCountAndGetArrayIndex(int i, ref int count, ref int activeArrayCount, ref int arrayCount, ref List<List<Matrix4x4>> trsMatrixArray, ref DynamicBuildEffectPropBlockList propBlockList) {
        int arrayIndex = count / PROP_BLOCK_ARRAY_SIZE;
        count++;
        if (activeArrayCount <= arrayIndex) {
            activeArrayCount++;
            if (arrayCount <= arrayIndex) {
                trsMatrixArray.Add(new List<Matrix4x4>());
                propBlockList.IncreaseBuildEffectArraySize(i);
                arrayCount++;
            }
        }
        return arrayIndex;
    }

    private int DecrementCountAndGetArrayIndex(int i, ref int count, ref int activeArrayCount, ref int arrayCount, ref List<List<Matrix4x4>> trsMatrixArray) {
        count--;
        int arrayIndex = count / PROP_BLOCK_ARRAY_SIZE;
        if (activeArrayCount > arrayIndex) {
            activeArrayCount--;
        }
        return arrayIndex;
    }
    #endregion

    #region Variations, AxleConnectors, VertBelts
    /// <summary>
    /// Shows only the parts of set index for this source. Every part in the chosen set gets skip
    /// false, every part in another set gets true, and parts in no set keep their flag. Sets run in
    /// order, so a part in several sets ends with the last set's value. Example: sets [2,3] and
    /// [3,4] with index 0 leave 2 shown and 3 and 4 hidden. An out-of-range index changes nothing.
    /// </summary>
    public void SetVariation(IHologramRenderable renderable, int index)
    {
        if (meshVariationSet.Length == 0 || index < 0 || index >= meshVariationSet.Length)
            return;

        int registeredIndex = registeredSources.IndexOf(renderable);

        if (registeredIndex >= 0) {
            for (int i = 0; i < meshVariationSet.Length; i++) {
                bool value = i != index;
                int[] indexArray = meshVariationSet[i].renderableInstanceIndices;
                for (int j = 0; j < indexArray.Length; j++) {
                    renderableInstances[indexArray[j]].skipsArray[registeredIndex] = value;
                }
            }
        }
    }

    /// <summary>
    /// Writes length into the override's scale.y, then stores a matrix rebuilt from the override's
    /// position, rotation and scale as this source's axle matrix for that part. The override entry
    /// is shared, but each source keeps its own matrix, so other sources keep their earlier length.
    /// Example: length 4 with scale (1, 1, 1) gives (1, 4, 1).
    /// </summary>
    public void SetConnectorLength(IHologramRenderable renderable, int index, int length)
    {
        if (axleTrsMatrixOverrides.Length == 0 || index < 0 || index >= axleTrsMatrixOverrides.Length)
            return;

        int registeredIndex = registeredSources.IndexOf(renderable);
        int dataIndex = axleTrsMatrixOverrides[index].renderableDataIndex;

        if (registeredIndex >= 0) {
            Vector3 scale = axleTrsMatrixOverrides[index].scale;
            scale.y = length;
            axleTrsMatrixOverrides[index].scale = scale;
            renderableInstances[dataIndex].axleTrsMatrixArray[registeredIndex] = WELVEREL_Utils.GetTRSMatrixOptimized(axleTrsMatrixOverrides[index].position, axleTrsMatrixOverrides[index].rotation, axleTrsMatrixOverrides[index].scale);
        }
    }

    /// <summary>
    /// Hides or shows the override's axle part for this source through its skip flag; AddInstance
    /// then leaves it out or files it.
    /// </summary>
    public void SetConnectorVisibility(IHologramRenderable renderable, int index, bool visibility)
    {
        if (axleTrsMatrixOverrides.Length == 0 || index < 0 || index >= axleTrsMatrixOverrides.Length)
            return;

        int registeredIndex = registeredSources.IndexOf(renderable);
        int dataIndex = axleTrsMatrixOverrides[index].renderableDataIndex;

        if (registeredIndex >= 0) {
            renderableInstances[dataIndex].skipsArray[registeredIndex] = !visibility;
        }
    }

    /// <summary>
    /// Shows or hides the junction box preview at the start (startHVCConnectorSet) or the end
    /// (endHVCConnectorSet) of the cable for this source, through skipsArray like the other
    /// per-source toggles; skipsArray only exists when useSkips is set, so without it the junction
    /// boxes always show.
    /// </summary>
    public void SetHvcVisibility(IHologramRenderable renderable, bool isStart, bool visibility)
    {
        int registeredIndex = registeredSources.IndexOf(renderable);
        int[] hvcIndices = isStart ? startHVCConnectorSet : endHVCConnectorSet;
        if (registeredIndex >= 0 && useSkips && hvcIndices != null) {
            for (int i = 0; i < hvcIndices.Length; i++) {
                renderableInstances[hvcIndices[i]].skipsArray[registeredIndex] = !visibility;
            }
        }
    }

    /// <summary>
    /// Stores trsMatrix as this source's end matrix on every part in endHVCConnectorSet.
    /// AddInstance uses it without the parent matrix, so it takes the role the parent matrix plays
    /// for plain parts.
    /// </summary>
    public void SetHvcEndTransform(IHologramRenderable renderable, Matrix4x4 trsMatrix)
    {
        int registeredIndex = registeredSources.IndexOf(renderable);
        int[] hvcIndices = endHVCConnectorSet;
        if (registeredIndex >= 0) {
            for (int i = 0; i < hvcIndices.Length; i++) {
                renderableInstances[hvcIndices[i]].hvcEndTrsMatrixArray[registeredIndex] = trsMatrix;
            }
        }
    }

    /// <summary>
    /// With inputBottom set, shows the bottom input pieces and hides the bottom output pieces;
    /// otherwise the reverse. bottomMatrix is stored only for the pieces shown, and the hidden ones
    /// keep their previous matrix while skipped.
    /// </summary>
    public void SetVerticalBeltBottomTransform(IHologramRenderable renderable, Matrix4x4 bottomMatrix, bool inputBottom = false)
    {
        int registeredIndex = registeredSources.IndexOf(renderable);
        if (registeredIndex >= 0) {
            if (inputBottom) {
                int[] inputBottomAxisArray = verticalBeltBottomInputSet;
                for (int i = 0; i < inputBottomAxisArray.Length; i++) {
                    renderableInstances[inputBottomAxisArray[i]].skipsArray[registeredIndex] = false;
                    renderableInstances[inputBottomAxisArray[i]].verticalBeltBottomInputTrsMatrixArray[registeredIndex] = bottomMatrix;
                }
                int[] outputBottomAxisArray = verticalBeltBottomOutputSet;
                for (int i = 0; i < outputBottomAxisArray.Length; i++) {
                    renderableInstances[outputBottomAxisArray[i]].skipsArray[registeredIndex] = true;
                }
            }
            else {
                int[] outputBottomAxisArray = verticalBeltBottomOutputSet;
                for (int i = 0; i < outputBottomAxisArray.Length; i++) {
                    renderableInstances[outputBottomAxisArray[i]].skipsArray[registeredIndex] = false;
                    renderableInstances[outputBottomAxisArray[i]].verticalBeltBottomOutputTrsMatrixArray[registeredIndex] = bottomMatrix;
                }
                int[] inputBottomAxisArray = verticalBeltBottomInputSet;
                for (int i = 0; i < inputBottomAxisArray.Length; i++) {
                    renderableInstances[inputBottomAxisArray[i]].skipsArray[registeredIndex] = true;
                }
            }
        }
    }

    /// <summary>
    /// Top pieces mirror the bottom ones: with inputBottom, the top output pieces get trsMatrix and
    /// are shown when showTop is set, and the top input pieces are hidden; otherwise the reverse.
    /// With showTop false, both top pieces are hidden.
    /// </summary>
    public void SetVerticalBeltTopTransform(IHologramRenderable renderable, Matrix4x4 trsMatrix, bool inputBottom, bool showTop)
    {
        int registeredIndex = registeredSources.IndexOf(renderable);
        if (registeredIndex >= 0) {
            if (inputBottom) {
                int[] outputTopAxisArray = verticalBeltTopOutputSet;
                for (int i = 0; i < outputTopAxisArray.Length; i++) {
                    renderableInstances[outputTopAxisArray[i]].skipsArray[registeredIndex] = !showTop;
                    renderableInstances[outputTopAxisArray[i]].verticalBeltTopOutputTrsMatrixArray[registeredIndex] = trsMatrix;
                }
                int[] inputTopAxisArray = verticalBeltTopInputSet;
                for (int i = 0; i < inputTopAxisArray.Length; i++) {
                    renderableInstances[inputTopAxisArray[i]].skipsArray[registeredIndex] = true;
                }
            }
            else {
                int[] inputTopAxisArray = verticalBeltTopInputSet;
                for (int i = 0; i < inputTopAxisArray.Length; i++) {
                    renderableInstances[inputTopAxisArray[i]].skipsArray[registeredIndex] = !showTop;
                    renderableInstances[inputTopAxisArray[i]].verticalBeltTopInputTrsMatrixArray[registeredIndex] = trsMatrix;
                }
                int[] outputTopAxisArray = verticalBeltTopOutputSet;
                for (int i = 0; i < outputTopAxisArray.Length; i++) {
                    renderableInstances[outputTopAxisArray[i]].skipsArray[registeredIndex] = true;
                }
            }
        }
    }

    /// <summary>
    /// Fills the middle pieces for this source's direction with middleSegmentCount matrices,
    /// stacked one unit apart along the bottom matrix's local up, and hides and empties the other
    /// direction. A count of zero empties and hides the chosen direction as well.
    /// </summary>
    public void SetVerticalBeltMiddleSegments(IHologramRenderable renderable, int middleSegmentCount, Matrix4x4 bottomMatrix, bool inputBottom)
    {
        int registeredIndex = registeredSources.IndexOf(renderable);
        if (registeredIndex >= 0) {
            Matrix4x4 middleMatrix = bottomMatrix * Matrix4x4.Translate(Vector3.up);
            int[] middleUpSet;
            int[] middleDownSet;
            if (inputBottom) {
                middleUpSet = verticalBeltMiddleUpSet;
                for (int i = 0; i < middleUpSet.Length; i++) {
                    // Restarted for each part so every part in the set gets the same stack.
                    // Example: a count of 3 stores bottom × T(up), bottom × T(up)² and bottom ×
                    // T(up)³, one, two and three units above the bottom in its own space.
                    middleMatrix = bottomMatrix * Matrix4x4.Translate(Vector3.up);
                    renderableInstances[middleUpSet[i]].skipsArray[registeredIndex] = middleSegmentCount == 0;
                    renderableInstances[middleUpSet[i]].verticalBeltMiddleUpTrsMatrixArray[registeredIndex].Clear();
                    for (int j = 0; j < middleSegmentCount; j++) {
                        renderableInstances[middleUpSet[i]].verticalBeltMiddleUpTrsMatrixArray[registeredIndex].Add(middleMatrix);
                        middleMatrix *= Matrix4x4.Translate(Vector3.up);
                    }
                }
                middleDownSet = verticalBeltMiddleDownSet;
                for (int i = 0; i < middleDownSet.Length; i++) {
                    renderableInstances[middleDownSet[i]].skipsArray[registeredIndex] = true;
                    renderableInstances[middleDownSet[i]].verticalBeltMiddleDownTrsMatrixArray[registeredIndex].Clear();
                }
            }
            else {
                // The same stacking for the downward pieces, after which the upward pieces are
                // hidden and emptied.
                middleDownSet = verticalBeltMiddleDownSet;
                for (int i = 0; i < middleDownSet.Length; i++) {
                    middleMatrix = bottomMatrix * Matrix4x4.Translate(Vector3.up);
                    renderableInstances[middleDownSet[i]].skipsArray[registeredIndex] = middleSegmentCount == 0;
                    renderableInstances[middleDownSet[i]].verticalBeltMiddleDownTrsMatrixArray[registeredIndex].Clear();
                    for (int j = 0; j < middleSegmentCount; j++) {
                        renderableInstances[middleDownSet[i]].verticalBeltMiddleDownTrsMatrixArray[registeredIndex].Add(middleMatrix);
                        middleMatrix *= Matrix4x4.Translate(Vector3.up);
                    }
                }
                middleUpSet = verticalBeltMiddleUpSet;
                for (int i = 0; i < middleUpSet.Length; i++) {
                    renderableInstances[middleUpSet[i]].skipsArray[registeredIndex] = true;
                    renderableInstances[middleUpSet[i]].verticalBeltMiddleUpTrsMatrixArray[registeredIndex].Clear();
                }
            }
        }
    }
    #endregion
}
