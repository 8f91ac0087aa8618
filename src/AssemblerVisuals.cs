/*
 * Unity component for the assembler's visuals. It holds serialized references for the resource
 * animation, laser and quench particle proxies, FMOD audio sources, and animation frame numbers.
 * CopyAudio rebuilds the audio source array in a fixed order, passing false for the active and
 * laser sources. HandleCleanup also switches off every laser particle proxy.
 */
using UnityEngine;
using FMODUnity;
using System.Collections.Generic;



public class AssemblerVisuals : MachineVisuals<AssemblerInstance, AssemblerDefinition>
{
  [Space(10)]
  [SerializeField] Transform resAnimXfm;
  [SerializeField] public int resAnimMatrixIndex;
  [SerializeField] public MachineParticleProxy[] laserParticles;
  [SerializeField] public MachineParticleProxy[] quenchParticles;
  [SerializeField] public int[] laserParticleIndices;
  [SerializeField] public int[] quenchParticleIndices;

  /// <summary>
  /// Frame numbers within the assembler animation.
  /// </summary>
  public const int armExtendSoundFrame = 1;
  public const int armRetractSoundFrame = 166;
  public const int startLasersFrame = 40;
  public const int endLasersFrame = 165;
  public const int quenchFrame = 225;

  [SerializeField] FMODAudioSource pressAudio;
  [SerializeField] FMODAudioSource armExtendAudio;
  [SerializeField] FMODAudioSource armRetractAudio;
  [SerializeField] FMODAudioSource laserAudio;

  public override void CopyAudio(ref MachineFMODSource[] audioSources)
  {
    var audioList = new List<MachineFMODSource>();
    // Cleared first so the list built below starts fresh on every call.
    MyType.isOneShot.Clear();
    HelperAudioBuilder(audioList, activeAudio, false);
    HelperAudioBuilder(audioList, armExtendAudio);
    HelperAudioBuilder(audioList, armRetractAudio);
    HelperAudioBuilder(audioList, laserAudio, false);
    HelperAudioBuilder(audioList, pressAudio);
    audioSources = audioList.ToArray();
  }
  public override void HandleCleanup()
  {
    base.HandleCleanup();
    for (int i = 0; i < laserParticles.Length; i++)
    {
      // Runs after base cleanup so no laser effect stays on.
      laserParticles[i].UpdateParticleState(false);
    }
  }

}
