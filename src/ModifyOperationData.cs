using UnityEngine;

/// <summary>
/// A simple struct to serialize different fields pertaining to the result of a chunk modification
/// </summary>
[System.Serializable]
public struct ModifyOperationData
{
    public Vector3Int minCoord;
    public Vector3Int maxCoord;
    public bool isSubtractOperation;

    /// <summary>
    /// NonSerialized: Unity does not save skip, so it reads false after loading.
    /// </summary>
    [System.NonSerialized]
    public bool skip;
}
