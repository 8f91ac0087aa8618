/*
 * Lazily created singleton that keeps one track mesh per cable instance id, instantiated from the
 * track-mesh prefab of the first rail definition passed to Setup. GetMesh reuses and unhides an
 * existing mesh or creates and initialises a new one. EraseForInstance destroys one entry, and
 * ClearAndDestroy destroys all of them and drops the singleton, so the next Setup starts fresh.
 */
using UnityEngine;
using FluffyUnderware.Curvy;
using System.Collections.Generic;

public class MonorailTrackMeshManager
{
    MonorailTrackMesh prefab;
    public Dictionary<uint, MonorailTrackMesh> meshes = new Dictionary<uint, MonorailTrackMesh>();

    public static MonorailTrackMeshManager instance;

    public static void Setup(TransitCableDefinition railDef)
    {
        // Later calls do nothing while an instance exists, even with a different definition.
        if (instance == null)
        {
            instance = new MonorailTrackMeshManager();
            TransitCableVisuals rail = railDef.rawBuilderPrefab as TransitCableVisuals;
            instance.prefab = rail.myTrackMesh;
        }
    }

    public void HideMesh(uint id)
    {
        if (meshes.TryGetValue(id, out MonorailTrackMesh mesh))
        {
            mesh.Hide();
        }
    }

    public MonorailTrackMesh GetMesh(ref TransitCableInstance inst)
    {
        uint id = inst.commonInfo.instanceId;
        if (meshes.TryGetValue(id, out MonorailTrackMesh mesh))
        {
            // A reused mesh is only unhidden. It is not re-initialised, so it keeps the spline
            // points from its earlier Init.
            mesh.Unhide();
            return mesh;
        }

        mesh = GameObject.Instantiate(prefab);
        // The mesh is stored before Init runs, so an id maps to at most one mesh.
        meshes[id] = mesh;
        mesh.Init(ref inst);

        return mesh;
    }

    public static void ClearAndDestroy()
    {
        if (instance != null)
        {
            foreach (var mesh in instance.meshes.Values)
            {
                if (mesh.gameObject != null)
                {
                    mesh.Hide();
                    GameObject.Destroy(mesh.gameObject);
                }
            }

            instance.meshes.Clear();
            // Nulling the instance lets the next Setup build a new manager with a fresh prefab.
            instance = null;
        }
    }

    public void EraseForInstance(uint id)
    {
        if (meshes.TryGetValue(id, out MonorailTrackMesh mesh))
        {
            // The entry is removed before the object is destroyed, so later lookups for this id
            // miss and GetMesh would create a new mesh.
            meshes.Remove(id);
            mesh.Hide();
            GameObject.Destroy(mesh.gameObject);
        }
    }
}
