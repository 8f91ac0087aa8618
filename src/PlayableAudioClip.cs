/*
 * Wraps a sound as an FMOD event reference plus an older AudioClip path marked obsolete; the
 * variants subclass replaces the single clip with a list and returns a random entry from it. The
 * three attribute classes are empty PropertyAttribute markers.
 */
using FMODUnity;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class PlayableAudioClip
{
    [System.Obsolete][SerializeField] private AudioClip _audioClip;

    public EventReference eventReference;

    public virtual int numClips => 1;

    public virtual AudioClip audioClip => _audioClip;

    /// <summary>
    /// Always a one-element list, even when _audioClip is unset.
    /// </summary>
    public virtual List<AudioClip> audioClips => new List<AudioClip>() { _audioClip };
}

[System.Serializable]
public class PlayableAudioClipVariants : PlayableAudioClip
{
    [System.Obsolete][SerializeField] private List<AudioClip> _audioClips;

    public override int numClips => _audioClips.Count;

    /// <summary>
    /// Random.Range with int arguments excludes the upper bound, so with 3 clips it returns index
    /// 0, 1 or 2; an empty list gives null.
    /// </summary>
    public override AudioClip audioClip => _audioClips.Count <= 0 ? null : _audioClips[Random.Range(0, _audioClips.Count)];

    /// <summary>
    /// Returns a new list on each call, so callers can change it without touching the serialized
    /// list.
    /// </summary>
    public override List<AudioClip> audioClips => new List<AudioClip>(_audioClips);
}

public class AudioClipRefAttribute : PropertyAttribute { }

public class PlayableAudioClipAttribute : PropertyAttribute { }

public class PlayableAudioClipVariantsAttribute : PropertyAttribute { }
