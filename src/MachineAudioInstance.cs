/*
 * Wraps one FMOD source per machine sound slot with the flags that StreamedMachineData.UpdateAudio
 * drives. Play, Release and Destroy act only when the current playing state makes them meaningful.
 */
#nullable disable

#nullable disable
[System.Serializable]
public struct MachineAudioInstance
{
  public FMODAudioSource activeAudio;
  public bool isOneShot;
  public bool shouldPlay;
  public bool isCurrentlyPlayingLoop;

  public void Play()
  {
    if (this.activeAudio.IsPlaying)
      return;
    this.activeAudio.Play();
  }

  public void Release()
  {
    if (!this.activeAudio.IsPlaying)
      return;
    this.activeAudio.Stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
  }

  public void Destroy()
  {
    if (!this.activeAudio.IsPlaying)
      return;
    this.activeAudio.Destroy(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
  }

  public bool UpdateShouldPlay(bool newVal)
  {
    // Returns true only on a change, so callers can tell whether the flag flipped.
    if (this.shouldPlay == newVal)
      return false;
    this.shouldPlay = newVal;
    return true;
  }
}
