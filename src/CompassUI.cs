/*
 * Draws a heading strip, a depth readout and waypoint markers for the local player each frame. The
 * camera yaw slides the compass strip, and each waypoint is placed by its direction's yaw relative
 * to that heading. Other networked players get live-tracked waypoints keyed by network id, which
 * are removed when those players are gone. Environmental waypoints with durations tick down, can
 * be extended via UpdateTimers, and are recycled once expired.
 */
using TMPro;
using UnityEngine;
using System.Collections.Generic;

public class CompassUI : MonoBehaviour {

    [Header("Compass Properties")]
    public float degreesToDistance;
    public float waypointFadeoffDistance;
    public float waterLevelHeight;
    [Space(10)]
    public Vector3 originNCoordinates;
    public Vector3 originWCoordinates;

    [Header("GPS Properties")]
    public float metersPerLongLatLine = 70000f;
    /// <summary>
    /// Added to world height for the depth readout: y = 10400 with the default shows "Depth:
    /// -9.0m".
    /// </summary>
    public float depthOffset = -10409f;
    
    [Header("Local Assigns")]
    public Canvas myCanvas;
    public CanvasGroup canvasGroup;
    public RectTransform topLevelRect;
    public RectTransform compassTransform;
    public RectTransform waypointContainerTransform;
    [Space(10)]
    public CompassWaypoint compassWaypointPrefab;
    [Space(10)]
    public TextMeshProUGUI depthText;

    [Header("Runtime Variables")]
    public List<CompassWaypoint> waypoints = new List<CompassWaypoint>();
    /// <summary>
    /// Player markers live apart from environmental ones and are updated by network id, not by
    /// timers.
    /// </summary>
    public Dictionary<uint, CompassWaypoint> playerWaypoints = new Dictionary<uint, CompassWaypoint>();

    public float angleOffset;
    float originNDegrees;
    float originWDegrees;

    string updateNamesMatching = "";
    /// <summary>
    /// Extra time applied once in the next Update to waypoints whose name matches, then reset to
    /// zero.
    /// </summary>
    float timeToAdd;

    #region Overrides
    private void Start() {
        UIManager.instance.RegisterNonMenuCanvas(myCanvas, topLevelRect, false);
        UIManager.instance.compassUI = this;
        // Degrees plus minutes/60 plus seconds/3600, e.g. (12, 30, 0) gives 12.5.
        originNDegrees = originNCoordinates.x + originNCoordinates.y / 60f + originNCoordinates.z / 3600f;
        originWDegrees = originWCoordinates.x + originWCoordinates.y / 60f + originWCoordinates.z / 3600f;
    }

    private void Update() {
        // Without a local player the whole compass is hidden and nothing else updates.
        if (Player.instance == null) {
            canvasGroup.alpha = 0f;
            return;
        } else {
            canvasGroup.alpha = 1f;
        }

        // compass gauge
        float angle = Player.instance.cam.transform.eulerAngles.y + angleOffset;
        // Wraps negatives up, then mod 360, giving [0, 360): yaw 350 plus offset 20 gives 10.
        for (; angle < 0; angle += 360);
        angle %= 360;
        // Higher headings shift the strip further left, bringing that heading to the centre.
        float xOffset = angle * degreesToDistance;
        compassTransform.anchoredPosition = Vector2.left * xOffset;

        // depth meter
        if (depthText != null) {
            float depth = Player.instance.transform.position.y + depthOffset;
            depthText.SetLocFormatString("Depth: {0}m", depth.ToString("F1"));
        }

        // waypoints
        HashSet<CompassWaypoint> queuedForDelete = new HashSet<CompassWaypoint>();

        // players gps logic
        HashSet<uint> playerWpIds = new HashSet<uint>(playerWaypoints.Keys);
        // In replay mode no player is marked as seen, so every player waypoint is removed below.
        if (FlowManager.isReplayMode == false) {
            foreach (var player in GameState.instance.allPlayers.Values) {
                // The local player gets no marker for itself.
                if (player == Player.instance.networkedPlayer) { continue; }

                // Each player seen is struck from the id set, so only ids of absent players
                // remain.
                if (playerWpIds.Contains(player.netId)) {
                    playerWpIds.Remove(player.netId);
                    playerWaypoints[player.netId].position = player.display.transform.position;
                } else {
                    AddPlayerWaypoint(player.netId, player.display.transform.position, player.display.displayNameRichText);
                }
                UpdateWaypointAngle(playerWaypoints[player.netId], angle);
            }
        }

        // clean out players who have disconnected
        foreach (uint playerId in playerWpIds) {
            // Ids left over belong to players no longer present; their markers are queued and
            // dropped from the dictionary.
            queuedForDelete.Add(playerWaypoints[playerId]);
            playerWaypoints.Remove(playerId);
        }

        // environmental waypoints logic
        foreach (CompassWaypoint waypoint in waypoints) {
            // Markers without a duration stay until removed externally.
            UpdateWaypointAngle(waypoint, angle);
            if (waypoint.hasDuration) {
                waypoint.timeElapsed += Time.deltaTime;
                // A pending UpdateTimers extension applies to every matching timed waypoint in
                // this frame only.
                if (waypoint.waypointName == updateNamesMatching) {
                    waypoint.duration += timeToAdd;
                }
                if (waypoint.timeElapsed >= waypoint.duration) {
                    queuedForDelete.Add(waypoint);
                }
            }
        }

        // delete waypoints
        foreach (CompassWaypoint waypoint in queuedForDelete) {
            // Deletion happens after iteration so the waypoints list is not changed while being
            // enumerated.
            RemoveWaypoint(waypoint);
        }

        // Clearing the extension makes each UpdateTimers call apply once; updateNamesMatching
        // stays but adds nothing.
        timeToAdd = 0;
    }
    #endregion

    #region External Functions
    public CompassWaypoint AddWaypoint(Vector3 pos, string waypointName, Sprite waypointSprite = null, bool hasDuration = false, float duration = 0) {
        CompassWaypoint waypoint = Instantiate(compassWaypointPrefab, waypointContainerTransform);
        waypoint.Init(pos, waypointName, waypointSprite, hasDuration, duration);
        waypoints.Add(waypoint);
        return waypoint;
    }
    /// <summary>
    /// Adding an id that already has a marker throws, so Update calls this only for unseen ids.
    /// </summary>
    public void AddPlayerWaypoint(uint id, Vector3 pos, string playerName) {
        CompassWaypoint waypoint = Instantiate(compassWaypointPrefab, waypointContainerTransform);
        waypoint.Init(pos, playerName, null, false, 0);
        playerWaypoints.Add(id, waypoint);
    }
    /// <summary>
    /// Also used for player markers; they are not in the list, so removal there does nothing and
    /// only recycling happens.
    /// </summary>
    public void RemoveWaypoint(CompassWaypoint waypoint) {
        waypoints.Remove(waypoint);
        WELVEREL_Utils.Recycle(waypoint);
    }
    /// <summary>
    /// Only the latest call before the next Update takes effect.
    /// </summary>
    public void UpdateTimers(string nameToUpdate, float time) {
        timeToAdd = time;
        updateNamesMatching = nameToUpdate;
    }
    #endregion

    #region Core Logic
    void UpdateWaypointAngle(CompassWaypoint waypoint, float compassAngle) {
        // Direction yaw minus heading: a waypoint at yaw 10 with heading 30 gives -20, wrapped
        // below to 340.
        float waypointAngle = angleOffset + Quaternion.FromToRotation(Vector3.forward, waypoint.direction).eulerAngles.y - compassAngle;
        for (; waypointAngle < 0; waypointAngle += 360)
            ;
        waypointAngle %= 360;
        float waypointOffset = waypointAngle * degreesToDistance;
        // Moves right as the relative angle grows, mirroring the leftward shift of the strip.
        waypoint.rectTransform.anchoredPosition = Vector2.right * waypointOffset;
    }
    #endregion
}

/// <summary>
/// Serializable bundle of a waypoint's name, distance, icon and layout references.
/// </summary>
[System.Serializable]
public class WaypointUI {
    public TextMeshProUGUI nameText;
    public TextMeshProUGUI distanceText;
    public UnityEngine.UI.Image img;
    public RectTransform rectTransform;
    public CanvasGroup canvasGroup;

    #region External Functions
    public void Set(string name, Sprite sprite) {
        nameText.text = name;
        img.sprite = sprite;
    }
    /// <summary>
    /// F0 rounds to whole meters, e.g. 12.6 shows "13m".
    /// </summary>
    public void UpdateDistance(float distance) {
        distanceText.text = string.Format("{0}m", distance.ToString("F0"));
    }
    #endregion
}
