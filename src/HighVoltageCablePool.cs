/*
 * Holds cable and plug materials for each hologram state and an object pool of
 * StreamableHighVoltageCable objects, reached through the static instance set in Awake. Holograms
 * get cable objects from TryGetHVCInstance and give them back through FlagForRecycle. A hologram
 * with a machine instance is queued in flaggedHolograms by instance id and recycled in the next
 * Update. Asking for its cable again before then takes it off that queue. SetMats fills a plug
 * material array and picks the cable material for a state.
 */
using FluffyUnderware.Curvy.Generator.Modules;
using Mirror;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;

public class HighVoltageCablePool : MonoBehaviour
{
    public Material defaultCableMaterial;
    public Material hologramCableMaterial;
    public Material hologramInvalidCableMaterial;
    public Material hologramEraseCableMaterial;
    public Material hologramDepthMaskMaterial;
    public Material hologramInvalidDepthMaskMaterial;
    public Material buildCableMaterial;

    [Space(10)]
    public Material defaultPlugMaterial;
    public Material hologramPlugMaterial;
    public Material hologramInvalidPlugMaterial;
    public Material hologramErasePlugMaterial;
    public Material buildPlugMaterial;

    [Space(10)]
    public static HighVoltageCablePool instance;
    public StreamableHighVoltageCable prefab;

    public ObjectPool highVoltageCablePool;

    /// <summary>
    /// Number of objects the pool is set up with in Start.
    /// </summary>
    public int poolStartSize = 20;

    // prevents AsyncOps from accessing a destroyed object
    public readonly Dictionary<uint, HighVoltageCableHologramData> flaggedHolograms = new Dictionary<uint, HighVoltageCableHologramData>();

    protected void Awake()
    {
        instance = this;
    }

    protected void Start()
    {
        ObjectPool.SetupPool(prefab, poolStartSize);
        highVoltageCablePool = ObjectPool.GetPool(prefab.gameObject);
    }

    protected void Update()
    {
        // handle recycling holograms instantiated during an Addressables callback
        if (flaggedHolograms.Count > 0)
        {
            // Since the dictionary is keyed by instance id, each id is recycled once. It is
            // cleared after the loop, because removing entries while enumerating Values would
            // throw.
            foreach (var flaggedHologram in flaggedHolograms.Values)
            {
                flaggedHologram.RecycleCableInstance();
            }

            flaggedHolograms.Clear();
        }
    }

    public void SetMats(StreamedHologramData.MaterialType materialType, ref Material[] mats)
    {
        // Same as the three-argument overload, with the cable material discarded.
        SetMats(materialType, ref mats, out _);
    }

    public void SetMats(StreamedHologramData.MaterialType materialType, ref Material[] mats, out Material cableMat)
    {
        // None (no hologram) needs only the plug material; every hologram state uses a depth mask
        // in slot 0 and a plug material in slot 1.
        var materialCount = materialType == StreamedHologramData.MaterialType.None ? 1 : 2;

        // A new array is made only when the length differs, so a correctly sized caller array is
        // reused. The ref parameter returns any new array.
        if (mats.Length != materialCount)
        {
            mats = new Material[materialCount];
        }

        switch (materialType)
        {
            case StreamedHologramData.MaterialType.None:
                mats[0] = defaultPlugMaterial;
                cableMat = defaultCableMaterial;
                break;
            case StreamedHologramData.MaterialType.Default:
                mats[0] = hologramDepthMaskMaterial;
                mats[1] = hologramPlugMaterial;
                cableMat = hologramCableMaterial;
                break;
            case StreamedHologramData.MaterialType.BuildEffect:
                mats[0] = hologramDepthMaskMaterial;
                mats[1] = buildPlugMaterial;
                cableMat = buildCableMaterial;
                break;
            case StreamedHologramData.MaterialType.Invalid:
                mats[0] = hologramInvalidDepthMaskMaterial;
                mats[1] = hologramInvalidPlugMaterial;
                cableMat = hologramInvalidCableMaterial;
                break;
            // Any type not listed above gets the erase materials.
            default:
                mats[0] = hologramDepthMaskMaterial;
                mats[1] = hologramErasePlugMaterial;
                cableMat = hologramEraseCableMaterial;
                break;
        }
    }

    public StreamableHighVoltageCable GetHVCInstance()
    {
        return highVoltageCablePool.InstantiateObject().GetComponent<StreamableHighVoltageCable>();
    }

    public StreamableHighVoltageCable TryGetHVCInstance(HighVoltageCableHologramData holo)
    {
        // The existing cable is reused only when both flags are set. Removing the id cancels a
        // pending FlagForRecycle, so the next Update does not recycle the object just handed back.
        if (holo.hasMachineInstance && holo.hasCableInstance)
        {
            flaggedHolograms.Remove(holo.instanceRef._instanceId);
            return holo.currentCableInstance;
        }
        else
        {
            // Otherwise a fresh pooled object is stored on the hologram and marked present.
            holo.currentCableInstance = highVoltageCablePool.InstantiateObject().GetComponent<StreamableHighVoltageCable>();
            holo.hasCableInstance = true;
            return holo.currentCableInstance;
        }
    }

    public void FlagForRecycle(HighVoltageCableHologramData holo)
    {
        // if we have a machine instance, we defer this until next frame
        if (holo.hasMachineInstance)
            flaggedHolograms[holo.instanceRef._instanceId] = holo;
        // otherwise, we can delete immediately
        else
            holo.RecycleCableInstance();
    }

    public void RecycleInstance(StreamableHighVoltageCable inst)
    {
        // Returns the object to the pool rather than destroying it.
        highVoltageCablePool.CleanupObject(inst.gameObject);
    }
}
