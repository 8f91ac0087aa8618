using System.Collections.Generic;
using UnityEngine;

public class TM_BrokenVoxelInstance : MonoBehaviour
{
    public List<RFX1_ParticleGravityPoint> gravityParticles;
    public ParticleSystem parentParticleSystem;

    /// <summary>
    /// Sets the same target on every listed particle; an empty list changes nothing.
    /// </summary>
    public void SetTargets(Transform target) 
    {
        for (int i = 0; i < gravityParticles.Count; i++)
        {
            gravityParticles[i].target = target;
        }
    }
}
