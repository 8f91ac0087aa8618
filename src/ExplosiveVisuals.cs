/*
 * Scene-side visuals for an explosive: the mesh transform that UpdateTransforms moves, two
 * one-shot sounds and the particle list played by TriggerDetonationFx.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base explosive visual class. Think console card loading.
/// </summary>
public class ExplosiveVisuals : MachineVisuals<ExplosiveInstance, ExplosiveDefinition>
{
    [SerializeField]
    public Transform meshXfm;

    [Header("Audio")]
    public FMODAudioSource rockBurst;
    public FMODAudioSource explosion;

    public override void CopyAudio(ref MachineFMODSource[] audioSources)
    {
        var list = new List<MachineFMODSource>();
        // isOneShot is cleared so it gets refilled only by the three calls below.
        MyType.isOneShot.Clear();
        // Order matters: idle, rock burst and explosion match the ExplosiveAudioSrcs values 0, 1
        // and 2.
        HelperAudioBuilder(list, activeAudio, makeOneShot: false);
        HelperAudioBuilder(list, rockBurst, makeOneShot: true);
        HelperAudioBuilder(list, explosion, makeOneShot: true);
        audioSources = list.ToArray();
    }

    [Header("Vfx")]
    public List<PooledParticleData> explodeFX = new List<PooledParticleData>();
    
}
