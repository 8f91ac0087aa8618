using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
/// Baked asset references per addressable index, along with the type of each reference.
/// </summary>
[CreateAssetMenu(fileName = "AddressableGroupRuntimeData", menuName = "Addressables/AddressableGroupRuntimeData")]
public class AddressableGroupRuntimeData : ScriptableObject
{
    /// <summary>
    /// Indexed by casting an AddressableIndex to int, so entry order must match the enum values.
    /// </summary>
    public BakedLoadData[] bakedReferences;

    [System.Serializable]
    public class BakedLoadData
    {
        /// <summary>
        /// Parallel to types: references[i] is loaded as the type in types[i], so both arrays must
        /// be the same length.
        /// </summary>
        public AssetReference[] references;
        public AssetReferenceType[] types;
    }
}
