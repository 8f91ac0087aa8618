using FMOD.Studio;
using FMODUnity;
using UnityEngine;
using UnityEngine.Video;

/// <summary>
/// Plays a video together with its soundtrack, an FMOD event, so picture and sound start on the
/// same frame (the loading screen's cinematic). The video player sits on the same object.
/// </summary>
[RequireComponent(typeof(VideoPlayer))]
public class FMODVideoSource : MonoBehaviour
{
    [SerializeField] private EventReference audioEvent;

    private VideoPlayer videoPlayer;
    private EventInstance audioInstance;

    /// <summary>
    /// Starts the soundtrack and the video from their beginnings. A soundtrack still playing from
    /// an earlier start is stopped first.
    /// </summary>
    public void StartSyncedVideo()
    {
        if (this.videoPlayer == null)
        {
            this.videoPlayer = GetComponent<VideoPlayer>();
        }

        StopAudio();
        this.audioInstance = RuntimeManager.CreateInstance(this.audioEvent);
        if (this.audioInstance.isValid())
        {
            this.audioInstance.setTimelinePosition(0);
            this.audioInstance.start();
        }

        this.videoPlayer.Play();
    }

    /// <summary>
    /// Fades the soundtrack out and lets it go; the picture keeps playing.
    /// </summary>
    public void StopAudio()
    {
        if (!this.audioInstance.isValid())
        {
            return;
        }

        this.audioInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        this.audioInstance.release();
        this.audioInstance.clearHandle();
    }

    private void OnDestroy()
    {
        StopAudio();
    }
}
