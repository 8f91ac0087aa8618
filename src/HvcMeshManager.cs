/*
 * Keeps one BezierCableMesh per cable instance id in a singleton that Setup fills from the cable
 * definition's visuals. GetMesh reuses the mesh already mapped to an id, else takes one from the
 * unused queue, else makes a new copy of the prefab, and rebuilds it from the cable's connections.
 * HideMesh deactivates a mesh and queues it for reuse, while EraseForInstance destroys it.
 * ClearAndDestroy destroys all meshes and clears the singleton so Setup can run again.
 */
using System.Collections.Generic;
using UnityEngine;

public class HvcMeshManager
{
    private BezierCableMesh prefab;
    public Material[] defaultCableMaterials;
    public Material[] eraseCableMaterials;
    
    public static HvcMeshManager instance;
    
    /// <summary>
    /// Only the first call does work; later calls return early until ClearAndDestroy, so later
    /// definitions do not change the prefab or materials. Other members are used through instance,
    /// so Setup must run first.
    /// </summary>
    public static void Setup(HighVoltageCableDefinition railDef)
    {
        if (instance != null)
            return;

        instance = new HvcMeshManager();

        HighVoltageCableVisuals visuals = railDef.rawBuilderPrefab as HighVoltageCableVisuals;

        instance.prefab = visuals.cableMeshPrefab;
        instance.defaultCableMaterials = visuals.defaultCableMaterials;
        instance.eraseCableMaterials = visuals.eraseCableMaterials;
    }
    
    public Dictionary<uint, BezierCableMesh> meshes =  new();
    public Queue<BezierCableMesh> unused = new();

    public void HideMesh(uint id)
    {
        if (meshes.TryGetValue(id, out var path))
        {
            // Collider refs are cleared so a queued mesh no longer points at its old instance.
            path.SetColliderRefs(GenericMachineInstanceRef.INVALID_REFERENCE);
            path.gameObject.ToggleActive(false);
            meshes.Remove(id);
            
            unused.Enqueue(path);
        }
    }

    public void SetMaterialForCableMesh(bool isErasing, uint id)
    {
        if (!meshes.TryGetValue(id, out var path))
            return;

        // Only the renderer is toggled; the mesh stays mapped and active.
        path.renderer.enabled = !isErasing;
    }

    public BezierCableMesh GetMesh(ref HighVoltageCableInstance inst, bool isErasing = false)
    {
        var id = inst.commonInfo.instanceId;
        
        if (!meshes.TryGetValue(id, out var path))
        {
            if (unused.Count > 0)
                path = unused.Dequeue();
            else
                path = UnityEngine.Object.Instantiate(prefab);

            meshes[id] = path;
        }
        // The renderer is re-enabled and the mesh rebuilt on every call, which undoes a renderer
        // hidden by SetMaterialForCableMesh.
        path.renderer.enabled = true;
        
        path.gameObject.ToggleActive(true);
        
        InitMesh(ref inst, path);
            
        return path;
    }

    public void InitMesh(ref HighVoltageCableInstance inst, BezierCableMesh cableMesh)
    {
        const float smallScale = 0.8f;
        const float bigScale = 1.2f;
        
        // Ends are pushed 0.8 along the attach-to-control direction and control handles 1.2 past
        // the control point. Example: attach at the origin, control at (0,0,2) and direction
        // (0,0,1) give p0 (0,0,0.8) and p0Control (0,0,3.2).
        Vector3 p0 = inst.startConn.GetCableAttachPoint() + smallScale * WELVEREL_Utils.DirectionTo(inst.startConn.GetCableAttachPoint(), inst.startConn.GetControlPoint());
        Vector3 p1 = inst.endConn.GetCableAttachPoint() + smallScale * WELVEREL_Utils.DirectionTo(inst.endConn.GetCableAttachPoint(), inst.endConn.GetControlPoint());
        
        Vector3 p0Control = inst.startConn.GetControlPoint() + bigScale * WELVEREL_Utils.DirectionTo(inst.startConn.GetCableAttachPoint(), inst.startConn.GetControlPoint());
        Vector3 p1Control = inst.endConn.GetControlPoint() + bigScale * WELVEREL_Utils.DirectionTo(inst.endConn.GetCableAttachPoint(), inst.endConn.GetControlPoint());
        
        // Handles go in curve order: start, start control, end control, end.
        cableMesh.RebuildForHandles(p0, p0Control, p1Control, p1);

        cableMesh.SetColliderRefs(inst.commonInfo.CreateGenericRef());
        
        cableMesh.gameObject.ToggleActive(true);
    }

    public static void ClearAndDestroy()
    {
        if (instance != null)
        {
            foreach (var mesh in instance.meshes.Values)
            {
                // The checks skip meshes whose objects are already destroyed.
                if (mesh != null && mesh.gameObject != null)
                {
                    mesh.gameObject.ToggleActive(false);
                    UnityEngine.Object.Destroy(mesh.gameObject);
                }
            }
            
            foreach (var mesh in instance.unused)
            {
                if (mesh != null && mesh.gameObject != null)
                {
                    mesh.gameObject.ToggleActive(false);
                    UnityEngine.Object.Destroy(mesh.gameObject);
                }
            }

            instance.meshes.Clear();
            instance.unused.Clear();

            // Reset so the next Setup builds a new manager.
            instance = null;
        }
    }

    public void EraseForInstance(uint id)
    {
        if (meshes.TryGetValue(id, out var cableInst))
        {
            meshes.Remove(id);
            
            cableInst.SetColliderRefs(GenericMachineInstanceRef.INVALID_REFERENCE);
            
            cableInst.gameObject.ToggleActive(false);

            // Destroyed rather than queued, unlike HideMesh.
            UnityEngine.Object.Destroy(cableInst.gameObject);
        }
    }
}
