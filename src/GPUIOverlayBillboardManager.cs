using System;
using GPUInstancer;
using UnityEngine;

/// <summary>
/// Collects overlay billboard instances each frame into arrays that are shared with GPU Instancer,
/// and grows them by doubling.
/// </summary>
public class GPUIOverlayBillboardManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake so callers can use it from Start onward; if two instances exist, the last one
    /// to wake wins.
    /// </summary>
    public static GPUIOverlayBillboardManager instance;

    /// <summary>
    /// A matrix that represents the zero matrix.
    /// </summary>
    public static Matrix4x4 zeroMatrix = new Matrix4x4(Vector4.zero, Vector4.zero, Vector4.zero, Vector4.zero);

    /// <summary>
    /// Such a large number that the array will only update outside normal modification ranges.
    /// </summary>
    public int initialArraySize = 1000;

    /// <summary>
    /// Sets the singleton to this object.
    /// </summary>
    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Grabs the prefab.
    /// </summary>
    public GPUInstancerPrefab prefab;

    /// <summary>
    /// Name of the buffer.
    /// </summary>
    string variationPropsBufferName = "_VariationPropsBuffer";

    /// <summary>
    /// Grab the variation buffer.
    /// </summary>
    private Vector4[] variationPropsVarBuffer;

    /// <summary>
    /// The TRS Matrix array.
    /// </summary>
    private Matrix4x4[] trsArray;

    /// <summary>
    /// Cached array size
    /// </summary>
    private int currentArraySize;

    /// <summary>
    /// The value of the affected array index that was zero'd last frame.
    /// </summary>
    private int lastZeroedStartIndex = 999999;

    /// <summary>
    /// The last affected array index from the update step.
    /// </summary>
    private int lastAffectedIndex = 999999;

    /// <summary>
    /// Whether or not we should update buffers this frame.
    /// </summary>
    [NonSerialized]
    public bool needToUpdateBuffers;

    /// <summary>
    /// The end index of the TRS and varBuffer matrix last frame.
    /// </summary>
    private int lastIndex;

    /// <summary>
    /// Initializes all arrays.
    /// </summary>
    void Start()
    {
        // Runs in Start rather than Awake so the prefab manager singleton can exist first.
        InitializeArrays(initialArraySize);
    }

    /// <summary>
    /// Adds to the next X positions in the buffers.
    /// </summary>
    public void SetNextBuffers(Matrix4x4 trsMatrix, Vector4 varProps)
    {
        // If the current array size won't account for the new element, resize
        if (lastIndex >= currentArraySize)
        {
            // Doubling keeps growth rare, for example 1000 to 2000 to 4000. It assumes the current
            // size is greater than zero; with 0, the size stays 0 and the write below would fail.
            ReinitializeArrays(currentArraySize * 2);
        }

        // Set values.
        variationPropsVarBuffer[lastIndex] = varProps;
        trsArray[lastIndex] = trsMatrix;

        // Increment value
        lastIndex++;
    }

    ///<summary>Resets the buffers so we can submit new buffer values for the frame.</summary>
    public void Refresh()
    {
        // Get rid of excess values from last time.
        ZeroOutRestOfTRSMatrixArray();

        // May not be needed to update every frame
        if (needToUpdateBuffers)
        {
            UpdateBuffers();
        }

        // Set update flag.
        needToUpdateBuffers = false;

        // Zero our current index.
        lastIndex = 0;
    }

    #region Helpers
    /// <summary>
    /// Zero's out values of the matrix based on last frames value that we didn't reset to.
    /// </summary>
    private void ZeroOutRestOfTRSMatrixArray()
    {
        // Get start and end zero indices
        int end = Mathf.Min(lastZeroedStartIndex, trsArray.Length);
        // lastIndex still holds this frame's count here, so slots below it keep their new values.
        int start = lastIndex;

        // For each value, set to zero matrix
        for (int i = start; i < end; i++)
        {
            trsArray[i] = zeroMatrix;
        }

        // Update start value.
        lastZeroedStartIndex = lastIndex;
    }

    /// <summary>
    /// Updates the buffers if needed.
    /// </summary>
    private void UpdateBuffers()
    {
        // Update last affected index.
        lastAffectedIndex = Mathf.Min(Mathf.Max(lastAffectedIndex, lastIndex), currentArraySize);

        // Update properties
        GPUInstancerAPI.UpdateVariationFromArray(GameLogic.instance.gpuiPrefabManager, prefab.prefabPrototype, variationPropsBufferName, variationPropsVarBuffer, 0, 0, lastAffectedIndex);

        // Update buffer.
        GPUInstancerAPI.UpdateVisibilityBufferWithMatrix4x4Array(GameLogic.instance.gpuiPrefabManager, prefab.prefabPrototype, ref trsArray, 0, 0, lastAffectedIndex);

        // Set instance count.
        GPUInstancerAPI.SetInstanceCount(GameLogic.instance.gpuiPrefabManager, prefab.prefabPrototype, lastIndex);

        // Sets the last affected to this position.
        lastAffectedIndex = lastIndex;
    }

    /// <summary>
    /// Initializes all the arrays.
    /// </summary>
    /// <param name="arraySize">The size of the arrays.</param>
    private void InitializeArrays(int arraySize)
    {
        // Initialize buffers
        variationPropsVarBuffer = new Vector4[arraySize];
        trsArray = new Matrix4x4[arraySize];

        // Add variation
        GPUInstancerAPI.DefineAndAddVariationFromArray(GameLogic.instance.gpuiPrefabManager, prefab.prefabPrototype, variationPropsBufferName, variationPropsVarBuffer);

        // Add instance with arrays
        GPUInstancerAPI.InitializeWithMatrix4x4Array(GameLogic.instance.gpuiPrefabManager, prefab.prefabPrototype, trsArray);

        // Cache array size.
        currentArraySize = arraySize;
    }

    /// <summary>
    /// Creates new arrays etc. and does a hard-scale.
    /// </summary>
    /// <param name="arraySize">The size of the arrays.</param>
    private void ReinitializeArrays(int arraySize)
    {
        // Resize Arrays
        Array.Resize(ref variationPropsVarBuffer, arraySize);
        // Array.Resize replaces the arrays, so both registrations must be redone to point at the
        // new ones.
        Array.Resize(ref trsArray, arraySize);

        // Reinitialize variation buffer
        GPUInstancerAPI.DefineAndAddVariationFromArray(GameLogic.instance.gpuiPrefabManager, prefab.prefabPrototype, variationPropsBufferName, variationPropsVarBuffer);

        // Reinitialize instance buffer
        GPUInstancerAPI.InitializeWithMatrix4x4Array(GameLogic.instance.gpuiPrefabManager, prefab.prefabPrototype, trsArray);

        // Cache array size
        currentArraySize = arraySize;
    }
    #endregion
}
