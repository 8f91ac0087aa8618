/*
 * Keeps the compass waypoints for beacons and quests, and the in-world markers keyed by integer
 * id, showing them through UIManager's compass UI and creating or destroying the marker objects.
 * Each add has a matching remove that looks up the stored waypoint or marker, tells the compass or
 * destroys it, and drops the entry. Resource pings are not stored, because they pass a duration to
 * the compass instead.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

[System.Serializable]
public class WaypointManager
{
    public static WaypointManager instance => UIManager.instance.waypointManager;

    /// <summary>
    /// Beacon waypoints are keyed by machine reference so that OnRemoveBeacon can find them;
    /// Dictionary.Add throws if the same beacon is added twice.
    /// </summary>
    Dictionary<MachineInstanceRef<BeaconInstance>, CompassWaypoint> beaconWaypoints = new Dictionary<MachineInstanceRef<BeaconInstance>, CompassWaypoint>();
    Dictionary<QuestData, CompassWaypoint> questWaypoints = new Dictionary<QuestData, CompassWaypoint>();

    Dictionary<uint, CompassWaypoint> nexusWaypoints = new Dictionary<uint, CompassWaypoint>();

    [Header("Beacons")]
    public Sprite questIcon;

    [Header("Resource Veins")]
    public float resourcePingDuration = 30f;

    [Header("In World Markers")]
    public GameObject inWorldMarkerPrefab;
    Dictionary<int, InWorldMarker> inWorldMarkers = new Dictionary<int, InWorldMarker>();

    public void OnPingResource(Transform t, ResourceInfo curResource)
    {
        // Resource pings are temporary: they pass resourcePingDuration and are not kept in any
        // dictionary.
        UIManager.instance.compassUI.AddWaypoint(t.position, curResource.displayName, curResource.sprite, true, resourcePingDuration);
    }

    public void OnAddBeacon(MachineInstanceRef<BeaconInstance> inst)
    {
        var newCompassMarker = UIManager.instance.compassUI.AddWaypoint(inst.gridInfo.BottomCenter, $"Beacon {inst.instanceId}", inst.builderInfo.sprite, false, 0);
        beaconWaypoints.Add(inst, newCompassMarker);
    }

    public void OnRemoveBeacon(MachineInstanceRef<BeaconInstance> inst)
    {
        if (beaconWaypoints.ContainsKey(inst))
        {
            UIManager.instance.compassUI.RemoveWaypoint(beaconWaypoints[inst]);
            beaconWaypoints.Remove(inst);
        }
    }

    public void OnAddQuestBeacon(Vector3 pos, QuestData quest)
    {
        // A quest keeps at most one waypoint; a second add only logs a warning and keeps the first
        // one.
        if (questWaypoints.ContainsKey(quest) == false)
        {
            var newCompassMarker = UIManager.instance.compassUI.AddWaypoint(pos, quest.title, questIcon, false, 0);
            questWaypoints.Add(quest, newCompassMarker);
        }
        else
        {
            Debug.LogWarning("Attempted to add quest beacon from quest " + (quest).name + " but it already exists. This Quest Signal may not have a unique quest assigned.");
        }
    }

    public void OnRemoveQuestBeacon(QuestData quest)
    {
        // Removing a quest with no waypoint does nothing.
        if (questWaypoints.ContainsKey(quest))
        {
            UIManager.instance.compassUI.RemoveWaypoint(questWaypoints[quest]);
            questWaypoints.Remove(quest);
        }
    }

    public void OnAddNexus(MachineInstanceRef<NexusInstance> nexus)
    {
    }

    public void OnRemoveNexus(MachineInstanceRef<NexusInstance> nexus)
    {
    }

    /// <summary>
    /// Returns the marker cached for id, creating it on the first call. customPrefab is used only
    /// then; later calls with the same id only move the existing marker.
    /// </summary>
    public InWorldMarker GetInWorldMarker(int id, Vector3 position, GameObject customPrefab)
    {
        if (!inWorldMarkers.TryGetValue(id, out var inWorldMarker))
        {
            inWorldMarker = GameObject.Instantiate(customPrefab).GetComponent<InWorldMarker>();
            inWorldMarkers.Add(id, inWorldMarker);
            // The new marker is moved into UIManager's scene and stays alive there until it is
            // removed.
            SceneManager.MoveGameObjectToScene(inWorldMarker.gameObject, UIManager.instance.gameObject.scene);

            // A Canvas on the marker is switched to world space and uses the player camera for
            // events.
            if (inWorldMarker.TryGetComponent(out Canvas canvas))
            {
                canvas.renderMode = RenderMode.WorldSpace;
                canvas.worldCamera = Player.instance.cam;
            }
        }

        inWorldMarker.transform.position = position;
        return inWorldMarker;
    }

    public void RemoveInWorldMarker(int id)
    {
        if (inWorldMarkers.TryGetValue(id, out var inWorldMarker))
        {
            GameObject.Destroy(inWorldMarker.gameObject);
            inWorldMarkers.Remove(id);
        }
    }

    public void RemoveAllInWorldMarkers()
    {
        // Each marker object is destroyed first, and then the dictionary is cleared once after the
        // loop, because removing entries while enumerating it would throw.
        foreach (var (id, inWorldMarker) in inWorldMarkers)
        {
            GameObject.Destroy(inWorldMarker.gameObject);
        }

        inWorldMarkers.Clear();
    }
}
