using GPUInstancer;
using UnityEngine;

/// <summary>
/// Caches the prefab manager on the same GameObject; the LOD dithering handler only logs an error.
/// </summary>
public class GPUISettingsUpdater : MonoBehaviour
{
    GPUInstancerPrefabManager manager;

    // Start is called before the first frame update
    public void Start()
    {
        manager = GetComponent<GPUInstancerPrefabManager>();
    }


    public void OnDestroy()
    { 
    }

    void OnLODDitheringSettingChanged()
    {
	    Debug.LogError("Not implemented");
    }
}
