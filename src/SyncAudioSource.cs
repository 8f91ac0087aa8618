/*
 * Starts the clip named by clipRef at a random offset, through an FMOD event when one is set or
 * can be taken from the clip, else through the attached AudioSource. In that fallback, LateUpdate
 * pauses and resumes playback on mute and on distance to the player camera; OnDestroy stops the
 * FMOD instance.
 */
using System;
using UnityEngine;

[Obsolete]
[RequireComponent(typeof(AudioSource))]
public class SyncAudioSource : MonoBehaviour
{
    [SerializeField]
    AudioSource audioSource;

    [AudioClipRef]
    [SerializeField]
    string clipRef;

    public FMODAudioSource audioParams;

    [SerializeField]
    bool allowDistancePausing = true;

    void Start()
    {
        var audioClip = AudioManager.instance.GetAudioClip(clipRef);
        if (audioClip != null)
            audioSource.clip = audioClip.audioClip;
        // With no event set in the inspector, the clip's event reference is borrowed and placed at
        // this transform.
        if (audioParams.IsNull)
        {
            Debug.LogWarning(this.name + "'s SyncAudioPlayer does not have an FMOD Event Reference set. Attempting to dynamically set from clip.", this.gameObject);
            audioParams.eventReference = audioClip.eventReference;
            audioParams.worldPosition = this.transform;
            audioParams.position = this.transform.position;
        }

        // Checked again because the borrowed reference may itself be empty.
        if(audioParams.IsNull)
        {
            if (audioSource.clip != null)
            {
                audioSource.Stop();
                audioSource.Play();
                // The offset is set after Play; a 10 s clip starts anywhere from 0 to 9.99 s, and
                // Max keeps clips shorter than 0.01 s at 0.
                audioSource.time = UnityEngine.Random.Range(0, Mathf.Max(0, audioSource.clip.length - 0.01f));
                Debug.LogWarning("SyncAudioPlayer: Playing " + audioClip.audioClip.name + " Through audio listener and not FMOD Studio");
            }
        }
        else
        {
			audioParams.PlayAtRandomStart();
        }
    }

    void LateUpdate()
    {
        if(allowDistancePausing)
        {
            // Distance pausing applies only to the AudioSource path; FMOD playback is left alone.
            if(audioParams.IsNull)
            {
                if (audioSource.isPlaying)
                {
                    if (audioSource.spatialBlend > 0)
                    {
                        // Spatial sources pause when muted or when the camera is beyond
                        // maxDistance; with no Player they pause only on mute.
                        if (audioSource.mute || Player.instance != null && WELVEREL_Utils.Distance(audioSource.transform.position, Player.instance.cam.transform.position) > audioSource.maxDistance)
                        {
                            audioSource.Pause();
                            return;
                        }
                    }
                    else if(audioSource.mute)
                    {
                        audioSource.Pause();
                        return;
                    }
                }
                else
                {
                    if (audioSource.spatialBlend > 0)
                    {
                        // Resuming needs an existing Player within maxDistance, so a spatial
                        // source stays paused while there is no Player.
                        if (!audioSource.mute && Player.instance != null && WELVEREL_Utils.Distance(audioSource.transform.position, Player.instance.cam.transform.position) <= audioSource.maxDistance)
                        {
                            audioSource.UnPause();
                            return;
                        }
                    }
                    else if(!audioSource.mute)
                    {
                        audioSource.UnPause();
                        return;
                    }
                }
            }
        }
    }

    void OnDestroy()
    {
        // Stops the FMOD event at once instead of letting it fade out.
        audioParams.Destroy(FMOD.Studio.STOP_MODE.IMMEDIATE);
    }
}
