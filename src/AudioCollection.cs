/*
 * Drives a group of AudioSources as one unit, scaling each source's volume relative to the level
 * it had at Awake. Play, Stop and the fades act on every listed source. FadeIn and FadeOut share
 * one coroutine slot, so a new fade cancels the running one, and a fade that ends at zero finishes
 * by stopping the sources.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class AudioCollection : MonoBehaviour
{
    [SerializeField] private List<AudioSource> audioSources;
    /// <summary>
    /// Holds the volumes read in Awake, matched to audioSources by index; SetVolume treats them as
    /// each source's full-volume ceiling.
    /// </summary>
    private List<float> maxVolumes;
    private Coroutine fadeRoutine;

    private void Awake()
    {
        maxVolumes = new List<float>();

        foreach(AudioSource audioSource in audioSources)
        {
            maxVolumes.Add(audioSource.volume);
        }
    }

    public void Play()
    {
        foreach(AudioSource audioSource in audioSources)
        {
            if (!audioSource.isPlaying)
            {
                audioSource.Play();
            }
        }

        SetVolume(1);
    }

    public void Stop()
    {
        foreach(AudioSource audioSource in audioSources)
        {
            if (audioSource.isPlaying)
            {
                audioSource.Stop();
            }
        }
    }

    public void FadeIn(float duration)
    {
        Play();
        if (fadeRoutine != null) StopCoroutine(fadeRoutine);
        // StartCoroutine runs Fade up to its first yield at once, so the volume drops back to the
        // start level in the same frame that Play set it to full.
        fadeRoutine = StartCoroutine(Fade(0.0f, 1.0f, duration));
    }

    public void FadeOut(float duration)
    {
        if (fadeRoutine != null) StopCoroutine(fadeRoutine);
        fadeRoutine = StartCoroutine(Fade(1.0f, 0.0f, duration));
    }

    private IEnumerator Fade(float startVolume, float targetVolume, float duration)
    {
        float startTime = Time.time;
        while (WELVEREL_Utils.TimeElapsed(startTime, duration) < 1)
        {
            SetVolume(Mathf.Lerp(startVolume, targetVolume, WELVEREL_Utils.TimeElapsed(startTime, duration)));
            yield return null;
        }

        SetVolume(targetVolume);

        if (targetVolume == 0)
        {
            Stop();
        }
    }

    public void SetVolume(float newVolume)
    {
        newVolume = Mathf.Clamp01(newVolume);

        for (int i = 0; i < audioSources.Count; i++)
        {
            // Maps the 0 to 1 level onto each source's own ceiling: a source captured at 0.8 gets
            // 0.4 when newVolume is 0.5.
            audioSources[i].volume = Mathf.Lerp(0, maxVolumes[i], newVolume);

            // Zero mutes only playing sources; above zero unmutes them.
            if(newVolume <= 0 && audioSources[i].isPlaying)
            {
                audioSources[i].mute = true;
            }
            else if(newVolume > 0)
            {
                audioSources[i].mute = false;
            }
        }
    }

    public void Mute()
    {
        foreach(AudioSource audioSource in audioSources)
        {
            audioSource.mute = true;
        }
    }

    public void Unmute()
    {
        foreach(AudioSource audioSource in audioSources)
        {
            audioSource.mute = false;
        }
    }
}
