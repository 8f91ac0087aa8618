/*
 * Inserter visual settings: an animation transform with its matrix index, sound timings for the
 * rotations, arm sound sources, animation timings, and arrow transforms with their indices.
 * CopyAudio gathers the configured sound sources into audioSources and records each one's one-shot
 * flag in MyType.isOneShot in the same order.
 */
using System.Collections.Generic;
using FluffyUnderware.Curvy;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Serialization;

public class InserterVisuals : MachineVisuals<InserterInstance, InserterDefinition>
{
    [SerializeField]
    public Transform resAnimXfm;
    [SerializeField]
    public int resXfmMatrixIndex = 0;
    [Space(10)]
    public InserterInstance.InserterSoundTiming rotateToGiveSoundTiming;
    public InserterInstance.InserterSoundTiming rotateToTakeSoundTiming;

    [FormerlySerializedAs("_extendArmSound")]
    [SerializeField]
    [Space(10)]
    private FMODAudioSource extendArmSound;

    [FormerlySerializedAs("_retractArmSound")]
    [SerializeField]
    private FMODAudioSource retractArmSound;

    [FormerlySerializedAs("_rotateArmSound")]
    [SerializeField]
    private FMODAudioSource rotateArmSound;
    [SerializeField]
    public float timeForGiving = 1.5f;

    [SerializeField]
    public float timeForTaking = 0.46666667f;

    [SerializeField]
    public float fullAnimLength = 2.3666666f;

    [Space(10)]
    public Transform machineInputArrowXfm;
    [ReadOnly]
    public int machineInputArrowIndex;
    public Transform machineOutputArrowXfm;
    [ReadOnly]
    public int machineOutputArrowIndex;


    /// <summary>
    /// Each call rebuilds both lists from scratch. Up to four sources are appended in fixed order:
    /// activeAudio first as not one-shot, then extend, retract and rotate as one-shots. Sources
    /// whose IsNull is true are skipped, so later entries shift but the two lists stay matched.
    /// </summary>
    public override void CopyAudio(ref MachineFMODSource[] audioSources)
    {
        var totalActiveSources = new List<MachineFMODSource>();
        MyType.isOneShot.Clear();

        void HelperAudioBuilder(List<MachineFMODSource> totalActiveSources, FMODAudioSource src, bool isOneShot)
        {
            if (!src.IsNull)
            {
                totalActiveSources.Add(new MachineFMODSource { fmod = src, isOneShot = isOneShot });
                MyType.isOneShot.Add(isOneShot);
            }
        }

        HelperAudioBuilder(totalActiveSources, activeAudio, false);
        HelperAudioBuilder(totalActiveSources, extendArmSound, true);
        HelperAudioBuilder(totalActiveSources, retractArmSound, true);
        HelperAudioBuilder(totalActiveSources, rotateArmSound, true);

        audioSources = totalActiveSources.ToArray();
    }
}
