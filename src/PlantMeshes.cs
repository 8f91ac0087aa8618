/*
 * Pairs a resource with its GPU Instancer prefab prototype.
 */
using GPUInstancer;
using UnityEngine;

[System.Serializable]
public class PlantMeshes
{
    public ResourceInfo associatedResource;
    public GPUInstancerPrefabPrototype prototype;
}
