using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows how damaged voxels are: each cracked voxel has a crack amount from 0 (intact, no cracks)
/// to 1 (about to break) and, when a crack prefab is set, one pooled crack object at the voxel's
/// centre. An amount of 0 or less removes the voxel's cracks.
/// </summary>
public class VoxelCracksManager : MonoBehaviour
{
    [SerializeField]
    private GameObject _crackPrefab;

    private readonly Dictionary<Vector3Int, float> _crackAmounts = new Dictionary<Vector3Int, float>();
    private readonly Dictionary<Vector3Int, GameObject> _crackObjs = new Dictionary<Vector3Int, GameObject>();
    private readonly Stack<GameObject> _pooledObjs = new Stack<GameObject>();

    /// <summary>
    /// Sets a voxel's crack amount directly, e.g. from the build-up progress of a dig.
    /// </summary>
    public void SetCracks(Vector3Int coord, float amount)
    {
        amount = Mathf.Clamp01(amount);
        if (amount <= 0f)
        {
            RemoveCracks(coord);
            return;
        }
        _crackAmounts[coord] = amount;
        if (_crackPrefab != null && !_crackObjs.ContainsKey(coord))
        {
            GameObject obj = _pooledObjs.Count > 0 ? _pooledObjs.Pop() : Instantiate(_crackPrefab, transform);
            obj.transform.position = coord.FromVoxel();
            obj.SetActive(true);
            _crackObjs[coord] = obj;
        }
    }

    /// <summary>
    /// Sets a voxel's cracks from its remaining integrity: the share of its full integrity that is
    /// gone. No material, no integrity left or an unbreakable material remove the cracks.
    /// </summary>
    public void SetCracks(Vector3Int coord, int integrity, VoxelMaterial type)
    {
        if (type == null || integrity <= 0 || type.IsUnbreakable())
        {
            RemoveCracks(coord);
            return;
        }
        int fullIntegrity = type.isOre
            ? AppliedVoxelChanges.instance.OrePerVoxelIntegrity
            : Mathf.Max(type.minStartIntegrity, type.maxStartIntegrity);
        if (fullIntegrity <= 0 || integrity >= fullIntegrity)
        {
            RemoveCracks(coord);
            return;
        }
        SetCracks(coord, 1f - (float)integrity / fullIntegrity);
    }

    public void RemoveCracks(Vector3Int coord)
    {
        _crackAmounts.Remove(coord);
        if (_crackObjs.TryGetValue(coord, out GameObject obj))
        {
            _crackObjs.Remove(coord);
            if (obj != null)
            {
                obj.SetActive(false);
                _pooledObjs.Push(obj);
            }
        }
    }

    /// <summary>
    /// True while any voxel shows cracks.
    /// </summary>
    public bool HasActiveObjs()
    {
        return _crackAmounts.Count > 0;
    }
}
