/*
 * Keeps a static reference to itself and sets up a pool for each PooledParticleData listed in
 * GameDefines at Start, using defaultPoolInitSize. Every Update, it lets those assets return
 * finished instances.
 */
using UnityEngine;

public class PooledParticleSystemManager : MonoBehaviour
{
    public static PooledParticleSystemManager instance;
    public int defaultPoolInitSize = 20;

    void Awake()
    {
        instance = this;
    }
    void Start()
    {
        //Setup pools
        foreach(PooledParticleData particleData in GameDefines.instance.pooledParticleData)
        {
            particleData.SetupPool(defaultPoolInitSize);
        }
    }
    void Update()
    {
        foreach(PooledParticleData particleData in GameDefines.instance.pooledParticleData)
        {
            particleData.TryKillParticles();
        }
    }
}
