using MessagePack;
using System;
using System.Collections.Generic;
using UnityEngine;
using MachineAnimations;

/// <summary>
/// Workflow: Add this script to machine, expand the desired lists, toggle the boolean, and press play to simulate.
/// </summary>
[ExecuteAlways]
public class MachineAnimComponent : MonoBehaviour
{
    public List<AnimRotationData> rotations = new List<AnimRotationData>();
    public List<AnimTranslationData> translations = new List<AnimTranslationData>();
    public List<AnimMaterialData> materialAnims = new List<AnimMaterialData>();
    public List<AnimShakerData> shakers = new List<AnimShakerData>();
    public List<AnimLightsData> lightAnims = new List<AnimLightsData>();

    // Debug variables, only about setting whether they're on or off and displaying the scale on shakers
    [NonSerialized]
    public bool testSimulation;
    [NonSerialized]
    public bool testAsOn = true;
    double lastEditorTime;
    [NonSerialized]
    float _curDt;
    [NonSerialized]
    bool _curIsOn;

    [NonSerialized]
    int _numFloats = -1; // The number of individual floats we need space in our serializable struct for.
    [NonSerialized]
    int _numBools = -1;

    [NonSerialized]
    // We combine all of these into a list so that we can avoid an additional virtual function call to access the implementation.
    // This should also be better for cache locality since it's likely to be more contiguous.
    List<IAnimImplementation> _runtimeCombinedSimList;
    [NonSerialized]
    float[] _edtrFloatArray;
    [NonSerialized]
    bool[] _edtrBoolArray;

    Action<IAnimImplementation> SimulatePreviewAction;
    Action<IAnimImplementation> RefreshPreviewIfValidAction;

    public void RevalidateData()
    {
        UpdateDataCounts();
    }

    /// <summary>
    /// Initializes our anim state struct
    /// </summary>
    public void InitData(ref float[] animStateFloats, ref bool[] animStateBools)
    {
        // Counts and the combined list are built lazily, so InitData works before any explicit
        // RevalidateData.
        if (_numFloats < 0 || _numBools < 0)
        {
            RevalidateData();
        }
        // Arrays are only grown, never shrunk; a larger existing array is reused as it is.
        if (animStateFloats == null || animStateFloats.Length < _numFloats)
        {
            animStateFloats = new float[_numFloats];
        }
        if (animStateBools == null || animStateBools.Length < _numBools)
        {
            animStateBools = new bool[_numBools];
        }

        // Every animation is reset to the off state, whatever testAsOn holds.
        bool initialIsOn = false;
        for (int i=0; i < _runtimeCombinedSimList.Count; i++)
        {
            _runtimeCombinedSimList[i].Reset(ref animStateFloats, ref animStateBools, initialIsOn);
        }
    }

    void UpdateDataCounts()
    {
        // Setup file counts
        _numBools = 0;
        _numFloats = 0;

        if (_runtimeCombinedSimList == null)
        {
            _runtimeCombinedSimList = new List<IAnimImplementation>();
        }
        // Cleared on each pass so that revalidating never adds the same animation twice.
        _runtimeCombinedSimList.Clear();

        
        // Setups up internal counters for how many float/bool regisers we require for the animations
        Action<IAnimImplementation> act = anim =>
        {
            // CheckIsValid must run before IsValid; it refreshes the cached validity that IsValid
            // reads.
            anim.CheckIsValid();
            if (anim.IsValid())
            {
                _runtimeCombinedSimList.Add(anim);
                // Animations are added in the fixed order of RunOnAllComponents: rotations,
                // translations, materials, shakers, lights. Each one reserves its slots from the
                // running totals, so reordering the lists shifts every slot index.
                anim.SetupCounts(ref _numFloats, ref _numBools);
            }
        };

        RunOnAllComponents(act);
    }

    void RunOnAllComponents(Action<IAnimImplementation> func)
    {
        for (int i=0; i <rotations.Count; i++)
        {
            func(rotations[i]);
        }
        for (int i = 0; i < translations.Count; i++)
        {
            func(translations[i]);
        }

        for (int i = 0; i < materialAnims.Count; i++)
        {
            func(materialAnims[i]);
        }
        for (int i = 0; i < shakers.Count; i++)
        {
            func(shakers[i]);
        }

        for (int i = 0; i < lightAnims.Count; i++)
        {
            func(lightAnims[i]);
        }
    }

    // Action wrapper func
    void SimulatePreviewIfValid(IAnimImplementation anim)
    {
        if (anim.IsValid())
        {
            anim.RunAnim(_curDt, _curIsOn, ref _edtrFloatArray, ref _edtrBoolArray);
        }
    }

    /// <summary>
    /// Runs anim transform evaluation.
    /// 
    /// Useful to simulate preview while paused.
    /// 
    /// See also <seealso cref="RefreshAnim(Span{Matrix4x4}, ref Vector4, ref StreamedAnimStateForMachines)"/>
    /// </summary>
    public void RunAnim(float dt, bool isOn, ref StreamedAnimStateForMachines animState)
    {
        // A null list means RevalidateData never ran. The state arrays are rebuilt here before
        // simulating, and an error is logged.
        if (_runtimeCombinedSimList == null)
        {
            Debug.LogError("Uninitialized data for " + name, gameObject);
            RevalidateData();
            InitData(ref animState.floatData, ref animState.boolData);
        }
        for (int e = 0; e < _runtimeCombinedSimList.Count; e++)
        {
            _runtimeCombinedSimList[e].RunAnim(dt, isOn, ref animState.floatData, ref animState.boolData);
        }
    }

    /// <summary>
    /// Sets the necessary transforms and scalars to represent the internal float and bool states
    /// </summary>
    public void RefreshAnim(Span<Matrix4x4> localDynamicMatrices, ref Vector4 propVariationOverride, ref StreamedAnimStateForMachines animState)
    {
        // Iterates every entry in each list, not only the valid ones in the combined list, so
        // invalid entries are still asked to refresh.
        for (int i=0, c = rotations.Count; i < c; i++)
        {
            rotations[i].RefreshAnim(localDynamicMatrices, ref animState.floatData);
        }
        for (int i = 0, c = translations.Count; i < c; i++)
        {
            translations[i].RefreshAnim(localDynamicMatrices, ref animState.floatData, ref animState.boolData);
        }

        for (int i = 0, c = materialAnims.Count; i < c; i++)
        {
            materialAnims[i].RefreshAnim(ref propVariationOverride, ref animState.floatData, ref animState.boolData);
        }
        for (int i = 0, c = shakers.Count; i < c; i++)
        {
            shakers[i].RefreshAnim(localDynamicMatrices, ref animState.floatData, ref animState.boolData);
        }

        for (int i = 0, c = lightAnims.Count; i < c; i++)
        {
            lightAnims[i].RefreshAnim(ref animState.lightProxies, ref animState.floatData, ref animState.boolData);
        }
    }

    /// <summary>
    /// Adds all tranmsforms that could be animated.
    /// </summary>
    /// <param name="dynamicXfms"></param>
    public void AddAllDynamicTransforms(HashSet<Transform> dynamicXfms)
    {
        for (int i=0, c=rotations.Count; i < c; i++)
        {
            dynamicXfms.Add(rotations[i].xfm);
        }
        for (int i = 0, c = translations.Count; i < c; i++)
        {
            dynamicXfms.Add(translations[i].xfm);
        }
        for (int i = 0, c = shakers.Count; i < c; i++)
        {
            dynamicXfms.Add(shakers[i].xfm);
        }
    }

    /// <summary>
    /// Removes any animation data that is missing a transform component reference.
    /// </summary>
    public void PruneInvalid()
    {
        // Ensure all are revalidated and then prune based on their validity.
        RunOnAllComponents(anim => anim.CheckIsValid());
        for (int i=0;i<rotations.Count; i++)
        {
            // Decrementing i after RemoveAt revisits the index that the next element shifted into.
            if (!rotations[i].IsValid()) rotations.RemoveAt(i--);
        }
        for (int i = 0; i < translations.Count; i++)
        {
            if (!translations[i].IsValid()) translations.RemoveAt(i--);
        }
        for (int i = 0; i < materialAnims.Count; i++)
        {
            if (!materialAnims[i].IsValid()) materialAnims.RemoveAt(i--);
        }
        for (int i = 0; i < shakers.Count; i++)
        {
            if (!shakers[i].IsValid()) shakers.RemoveAt(i--);
        }
        for (int i = 0; i < lightAnims.Count; i++)
        {
            if (!lightAnims[i].IsValid()) lightAnims.RemoveAt(i--);
        }

        // Removed entries change slot counts, so the counts and the combined list are rebuilt.
        RevalidateData();
    }

}
