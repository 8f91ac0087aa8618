/*
 * Serializable spawn data: position, rotation, tier, spawn index and a debug ID string.
 */
using UnityEngine;

[System.Serializable]
public struct PlayerSpawnInfo
{
    public Vector3 pos;
    public Quaternion rot;
    public int tier;
    public int spawnIndex;
    public string debugId;
}
