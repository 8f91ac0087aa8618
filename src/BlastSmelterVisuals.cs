/*
 * Blast smelter visuals that run the base cleanup and then stop every particle system from
 * emitting.
 */
using UnityEngine;

public class BlastSmelterVisuals : MachineVisuals<BlastSmelterInstance, BlastSmelterDefinition>
{
    public override void HandleCleanup()
    {
        base.HandleCleanup();

        //stop particles
        for (int i = 0; i < particleSystems.Length; i++)
        {
            particleSystems[i].UpdateParticleState(false, ParticleSystemStopBehavior.StopEmitting); 
        }
    }
}
