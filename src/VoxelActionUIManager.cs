using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Preview markers of what a terrain tool is about to do: each marked voxel shows whether it will
/// be added or removed. With marker prefabs set, each mark is a pooled marker object at the voxel's
/// centre. Tools mark the voxels of their current target and clear all marks when it changes.
/// </summary>
public class VoxelActionUIManager : MonoBehaviour
{
    public enum VoxelAction
    {
        Add,
        Remove
    }

    [SerializeField]
    private GameObject _addMarkerPrefab;
    [SerializeField]
    private GameObject _removeMarkerPrefab;

    private readonly Dictionary<Vector3Int, VoxelAction> _actions = new Dictionary<Vector3Int, VoxelAction>();
    private readonly Dictionary<Vector3Int, GameObject> _markers = new Dictionary<Vector3Int, GameObject>();
    private readonly Stack<GameObject> _pooledAddMarkers = new Stack<GameObject>();
    private readonly Stack<GameObject> _pooledRemoveMarkers = new Stack<GameObject>();

    /// <summary>
    /// Marks a voxel with an action, replacing any mark it had.
    /// </summary>
    public void SetAction(Vector3Int pos, VoxelAction action)
    {
        if (_actions.TryGetValue(pos, out VoxelAction existing))
        {
            if (existing == action)
            {
                return;
            }
            HideMarker(pos, existing);
        }
        _actions[pos] = action;
        GameObject prefab = action == VoxelAction.Add ? _addMarkerPrefab : _removeMarkerPrefab;
        if (prefab == null)
        {
            return;
        }
        Stack<GameObject> pool = action == VoxelAction.Add ? _pooledAddMarkers : _pooledRemoveMarkers;
        GameObject marker = pool.Count > 0 ? pool.Pop() : Instantiate(prefab, transform);
        marker.transform.position = pos.FromVoxel();
        marker.SetActive(true);
        _markers[pos] = marker;
    }

    /// <summary>
    /// Removes every mark.
    /// </summary>
    public void ClearAllActions()
    {
        foreach (KeyValuePair<Vector3Int, VoxelAction> kvp in _actions)
        {
            HideMarker(kvp.Key, kvp.Value);
        }
        _actions.Clear();
    }

    private void HideMarker(Vector3Int pos, VoxelAction action)
    {
        if (!_markers.TryGetValue(pos, out GameObject marker))
        {
            return;
        }
        _markers.Remove(pos);
        if (marker != null)
        {
            marker.SetActive(false);
            (action == VoxelAction.Add ? _pooledAddMarkers : _pooledRemoveMarkers).Push(marker);
        }
    }
}
