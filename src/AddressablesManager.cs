using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Mirror;
using UnityEngine.ResourceManagement.AsyncOperations;

/// <summary>
/// For now, this very simple class just asynchronously loads all defined data files.
/// Could definitely be optimized by using addressable tags, dwelling on later.
/// </summary>
public class AddressablesManager : MonoBehaviour
{
    public static AddressablesManager instance;

    public AddressableIndex loadOnStart;

    // Asset that contains all of our data asset's information in plain fields.
    // (Eg no sprites and only asset refs
    [SerializeField]
    AddressableGroupRuntimeData addressableGroupData;

    /// <summary>
    /// Need some way of keeping track of everything we want to load.
    /// </summary>
    public class AddressableLoadHandle
    {
        public bool loadedOrLoading;
        public int loadsRemaining;

        public bool Loaded => loadedOrLoading && loadsRemaining == 0;
    }

    // Has the associated asset been loaded?
    [SerializeField]
    AddressableLoadHandle[] assetBundleHandles;

    // Maps GUIDs to their loaded asset, so we know it has loaded and can release if needed.
    Dictionary<string, UnityEngine.Object> GUIDToLoadedAsset = new Dictionary<string, UnityEngine.Object>();

    private void Awake()
    {
        // Keeps one manager alive across scene loads; later copies destroy themselves before
        // touching any state.
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
        // Seven slots, one per AddressableIndex value; every loop over handles below assumes this
        // same count.
        assetBundleHandles = new AddressableLoadHandle[7];
        for (int i=0; i<7; i++)
        {
            assetBundleHandles[i] = new AddressableLoadHandle();
        }
    }

    public void Start()
    {
        LoadAtIndex(loadOnStart);
    }

    public void OnDestroy()
    {
        // Only the surviving instance releases everything. A destroyed duplicate must not unload
        // the instance's assets.
        if (this == instance)
        {
            // An empty set releases every loaded index and loads nothing.
            ExclusiveLoad(new HashSet<AddressableIndex>());
            Resources.UnloadUnusedAssets();
        }
    }

    /// <summary>
    /// Loads the indices, releasing all currently loaded not in the hashset.
    /// </summary>
    public void ExclusiveLoad(HashSet<AddressableIndex> toLoad)
    {
        // TestLevels is never bulk loaded, and it is always added to the release set below. The
        // caller's set is modified.
        if (toLoad.Contains(AddressableIndex.TestLevels))
        {
            toLoad.Remove(AddressableIndex.TestLevels);
        }

        HashSet<AddressableIndex> toRelease = new HashSet<AddressableIndex>();
        // Add test levels by default; release when loading world.
        toRelease.Add(AddressableIndex.TestLevels);
        // Determine all currently loaded indices.
        for (int i = 0; i < 7; i++)
        {
            AddressableIndex index = (AddressableIndex)i;
            // Only fully loaded indices are released here, so an index that is still loading and
            // not requested stays marked as loading.
            if (assetBundleHandles[i].Loaded && !toLoad.Contains(index))
            {
                toRelease.Add(index);
            }
        }
        // release and load respectively.
        foreach (AddressableIndex index in toRelease)
        {
            ReleaseAtIndex(index);
        }
        // Load in the requested addressable indices.
        foreach (AddressableIndex index in toLoad)
        {
            LoadAtIndex(index);
        }
    }

    public void LoadAtIndex(AddressableIndex index)
    {
        if (index == AddressableIndex.TestLevels)
        {
            Debug.LogError("Test Levels should not be loaded in bulk since there's so much extraneous data.");
            return;
        }

        Debug.Log($"Loading AddressableIndex {index}");

        AddressableLoadHandle handle = assetBundleHandles[(int)index];
        AddressableGroupRuntimeData.BakedLoadData refs = addressableGroupData.bakedReferences[(int)index];

        // The flag is set before any load completes, so a second request during loading is
        // ignored, not duplicated.
        if (handle.loadedOrLoading)
        {
            Debug.LogWarning($"AddressableIndex {index} is already currently loading");
        } else
        {
            handle.loadedOrLoading = true;
            // Starts at the reference count. Each completion or skipped reference decrements it;
            // Loaded becomes true at zero. An empty group counts as loaded at once.
            handle.loadsRemaining = refs.references.Length;
            for (int i = 0; i < refs.references.Length; i++)
            {
                AssetReference assetToLoad = refs.references[i];
                // A GUID already in the map was loaded by another group. It is skipped and counted
                // as done, so one group never loads it twice.
                if (GUIDToLoadedAsset.ContainsKey(assetToLoad.AssetGUID))
                {
                    Debug.LogError("Failed to load asset " + assetToLoad.AssetGUID);
                    handle.loadsRemaining--;
                    continue;
                }
                // When the type is unhandled, no callback is attached and loadsRemaining never
                // reaches zero, so the index never reports Loaded.
                if (LoadAssetFromData(assetToLoad, refs.types[i], out AsyncOperationHandle? op))
                {
                    // gets smaller the more things are recieved so not a race condition
                    op.Value.Completed += operation =>
                    {
                        handle.loadsRemaining--;
                        // If the GUID is already present, for example when two loads of the same
                        // asset both finish, the extra load is released so only one stays held.
                        if (GUIDToLoadedAsset.ContainsKey(assetToLoad.AssetGUID))
                        {
                            Addressables.Release(operation);
                        }
                        else
                        {
                            GUIDToLoadedAsset.Add(assetToLoad.AssetGUID, operation.Result as UnityEngine.Object);
                        }

                        if (handle.loadsRemaining == 0)
                        {
                            Debug.Log($"Finished loading AddressableIndex {index}");
                        }
                    };
                }
            }
        }
    }

    public bool LoadAssetFromData(AssetReference assetRef, AssetReferenceType assetRefType, out AsyncOperationHandle? op)
    {
        switch (assetRefType)
        {
            case AssetReferenceType.CompressedVoxelData:

            op = Addressables.LoadAssetAsync<CompressedVoxelData>(assetRef);
            return true;
					case AssetReferenceType.BiomeDefinition:
            op = Addressables.LoadAssetAsync<BiomeDefinition>(assetRef);
            return true;
            default:
            Debug.LogError($"Unhandled asset ref type {assetRefType}");
            op = null;
            return false;
        }
    }

    public void ReleaseAtIndex(AddressableIndex index)
    {
        Debug.Log($"Unloading AddressableIndex {index}");

        AddressableLoadHandle handle = assetBundleHandles[(int)index];
				AddressableGroupRuntimeData.BakedLoadData refs = addressableGroupData.bakedReferences[(int)index];

        // Clears the state first, so a release during loading also marks the index as not loading.
        handle.loadedOrLoading = false;
        handle.loadsRemaining = 0;

        for (int i=0,c=refs.references.Length; i < c; i++)
        {
            // Only GUIDs that finished loading are released. References still in flight are not in
            // the map and are skipped.
            if (GUIDToLoadedAsset.ContainsKey(refs.references[i].AssetGUID))
            {
                GUIDToLoadedAsset.Remove(refs.references[i].AssetGUID);
                Addressables.Release(refs.references[i]);
            }
        }

        Debug.Log($"Finished unloading AddressableIndex {index}");
    }

    public bool IsLoaded(AddressableIndex index)
    {
        return assetBundleHandles[(int)index].Loaded;
    }

    /// <summary>
    /// The asset a reference points at, once its group has finished loading it; null while it is
    /// not loaded or when it is not a T.
    /// </summary>
    public T GetLoadedAsset<T>(AssetReference assetRef) where T : UnityEngine.Object
    {
        if (assetRef != null && GUIDToLoadedAsset.TryGetValue(assetRef.AssetGUID, out UnityEngine.Object asset))
        {
            return asset as T;
        }
        return null;
    }

    public List<AddressableIndex> GetLoadedIndices()
    {
        List<AddressableIndex> retVal = new List<AddressableIndex>();
        for (int i=0; i < 7; i++)
        {
            if (assetBundleHandles[i].Loaded) retVal.Add((AddressableIndex)i);
        }
        return retVal;
    }
}
