/*
 * Serializable holder of lightning settings and of every registered LightningBounds. Its one
 * instance is the lightningManager field on VoxelManager, reached through the static instance
 * property. Each bounds registers itself in Start. PrecalculateLightning then has every bounds
 * scan for strike columns, and CalculateLightningProbability passes a time step to every bounds so
 * each can roll for a strike.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class LightningManager
{
    [SerializeField]
    private int _strikeRadius = 2;
    [SerializeField]
    private int _strikeRange = 5;
    [SerializeField]
    private float _avgStrikesPerSecond = 0.001f;
    public static LightningManager instance { get => VoxelManager.instance.lightningManager; }
    public int strikeRadius { get => _strikeRadius; }
    public int strikeRange { get => _strikeRange; }
    public float averageStrikesPerSecond { get => _avgStrikesPerSecond; }

    List<LightningBounds> allBounds = new List<LightningBounds>();

    #region MonoBehaviour Functions
    public void RegisterBounds(LightningBounds bounds)
    {
        allBounds.Add(bounds);
        Debug.LogFormat("Registering Lightning Bounds {0} to lightning manager", bounds.gameObject.name);
    }

    public void PrecalculateLightning()
    {
        foreach (var bounds in allBounds)
        {
            bounds.FindConductiveVoxels();
        }
    }

    public void SpawnLightningRand()
    {

    }

    /// <summary>
    /// Calculates the probability of lightning striking this frame
    /// </summary>
    /// <param name="dt"></param>
    public void CalculateLightningProbability(float dt)
    {
        foreach (var bounds in allBounds)
        {
            bounds.CalculateLightningProbThisFrame(dt);
        }
    }
    #endregion

}
