/*
 * Gives every listed particle system one shared random seed on Awake, so they all emit the same
 * random pattern.
 */
using System.Collections.Generic;
using UnityEngine;

public class SyncParticleRandomSeed : MonoBehaviour
{
    [SerializeField]
    private List<ParticleSystem> ps;

    void Awake()
    {
        uint rndSeed = (uint)(UnityEngine.Random.Range(0, 9999999));
        foreach (var particleSystem in ps)
        {
            bool wasPlaying = false;
            if (particleSystem.isPlaying)
            {
                // Unity rejects seed changes on a playing system, so it is stopped and cleared
                // first and restarted after seeding.
                particleSystem.Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);
                wasPlaying = true;
            }
            particleSystem.randomSeed = rndSeed;
            if (wasPlaying)
                particleSystem.Play(false);
        }
    }
}
