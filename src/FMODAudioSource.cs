/*
 * Wraps one FMOD Studio event for Unity code, creating the event instance lazily on first use and
 * forwarding play, stop, volume, pitch and 3D position calls to it. Init fills the handle,
 * description and 3D flag, and every playback entry point calls it when the handle is invalid.
 * Position comes from an explicit SetPosition value first, then from an assigned Transform, and
 * Update3DParameters pushes it before each start. Because this is a struct, calling a method on a
 * copy changes only that copy's handle and flags.
 */
using System;
using FMOD.Studio;
using FMODUnity;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

[Serializable]
public struct FMODAudioSource
{
    /// <summary>
    /// Local flag set by the Play methods and cleared by Stop or Destroy; it does not query FMOD,
    /// so it stays true after an event ends by itself.
    /// </summary>
    public bool IsPlaying => _isPlaying;

    /// <summary>
    /// Asks FMOD directly; STARTING, SUSTAINING and STOPPING all count as playing.
    /// </summary>
    public bool FMODIsPlaying
    {
        get
        {
            if (!eventInstance.isValid())
                return false;

            PLAYBACK_STATE pb;
            eventInstance.getPlaybackState(out pb);

            return pb != PLAYBACK_STATE.STOPPED;
        }
    }
    public bool IsNull => eventReference.Guid.IsNull;

    public bool Mute
    {
        get
        {
            if (!eventInstance.isValid())
                return false;

            float volume;
            eventInstance.getVolume(out volume);

            return volume == 0f;
        }
        // Creates the instance if needed so muting works before the first play; unmuting always
        // sets volume to 1, not to any earlier Volume value.
        set
        {
            if (!eventInstance.isValid() && !Init())
                return;

            eventInstance.setVolume(value ? 0f : 1f);
        }
    }

    public bool Is3D => eventIs3D;

    public float MaxDistance
    {
        // Returns 100 when there is no instance; otherwise the out parameter overwrites that
        // default with the event's own maximum.
        get
        {
            var maxDistance = 100f;

            if (eventInstance.isValid())
            {
                float minDistanceRet;
                eventInstance.getMinMaxDistance(out minDistanceRet, out maxDistance);
            }

            return maxDistance;
        }
    }

    public float Volume
    {
        get
        {
            if (eventInstance.isValid())
            {
                float volume;
                eventInstance.getVolume(out volume);
                return volume;
            }

            return 1f;
        }
        // Unlike Mute, this does not create an instance, so setting it before the first play has
        // no effect.
        set
        {
            if (eventInstance.isValid())
                eventInstance.setVolume(value);
        }
    }

    public float Pitch
    {
        get
        {
            if (eventInstance.isValid())
            {
                float pitch;
                eventInstance.getPitch(out pitch);
                return pitch;
            }

            return 1f;
        }
        set
        {
            if (eventInstance.isValid())
                eventInstance.setPitch(value);
        }
    }

    public bool IsOneShot
    {
        get
        {
            // Reads eventDescription, which is only filled by Init, so it reports false until an
            // instance exists.
            if (!eventInstance.isValid())
                return false;

            FMOD.RESULT res = eventDescription.isOneshot(out var oneShot);
            return res == FMOD.RESULT.OK && oneShot;
        }
    }

    public EventReference eventReference;

    /// <summary>
    /// Runtime override set by SetPosition; it takes priority over worldPosition in
    /// Update3DParameters.
    /// </summary>
    [NonSerialized]
    public bool hasPosition;
    [NonSerialized]
    public Vector3 position;

    /// <summary>
    /// Set only inside Init when worldPosition is assigned, so a Transform added later is ignored
    /// until a new instance is created.
    /// </summary>
    [NonSerialized]
    public bool hasTransform;
    [FormerlySerializedAs("playbackPosition")]
    public Transform worldPosition;

    public bool randomizePitch;
    [ShowIf("randomizePitch")]
    [AllowNesting]
    public float pitchRandomRange;
    [ShowIf("randomizePitch")]
    [AllowNesting]
    public float playDelay;

    [HideInInspector]
    public EventInstance eventInstance;

    private EventDescription eventDescription;
    private bool eventIs3D;
    private bool _isPlaying;

    /// <summary>
    /// Returns false only when no event is assigned; an already valid handle is kept and returned
    /// as success. Called with another struct's handle, it still overwrites this struct's
    /// description and 3D flag.
    /// </summary>
    private bool Init(ref EventInstance newInstance)
    {
        if (eventReference.Guid.IsNull)
            return false;

        if (!newInstance.isValid() && !eventReference.Guid.IsNull)
        {
            newInstance = RuntimeManager.CreateInstance(eventReference);
            newInstance.getDescription(out eventDescription);
            eventDescription.is3D(out eventIs3D);

            if (worldPosition != null)
                hasTransform = true;
        }

        return true;
    }

    private bool Init()
    {
        return Init(ref eventInstance);
    }

    public void SetPosition(Vector3 position)
    {
        if (!hasPosition || this.position != position)
        {
            this.position = position;
            hasPosition = true;
        }

        if (eventInstance.isValid())
            Update3DParameters();
    }

    public void Update3DParameters()
    {
        // The explicit position wins; with neither source set, no 3D attributes are sent.
        if (hasPosition)
        {
            eventInstance.set3DAttributes(position.To3DAttributes());
            return;
        }

        if (hasTransform)
        {
            eventInstance.set3DAttributes(worldPosition.To3DAttributes());
            return;
        }
    }

    public void PlayRandomClip(bool releaseOnEnd = true)
    {
        var instValid = eventInstance.isValid();

        if (!instValid)
            instValid = Init();

        if (instValid)
        {
            if (randomizePitch)
                eventInstance.setPitch(randomizePitch ? Random.Range(1f - pitchRandomRange, 1f + pitchRandomRange) : 1f);

            Update3DParameters();

            eventInstance.start();
            _isPlaying = true;

            if (releaseOnEnd)
            {
                // Releasing right after start lets FMOD free the event once it finishes, and
                // IsPlaying is cleared at once.
                eventInstance.release();
                _isPlaying = false;
            }
        }
    }

    public void Play()
    {
        var instValid = eventInstance.isValid();

        if (!instValid)
            instValid = Init();

        if (instValid)
        {
            Update3DParameters();
            eventInstance.start();
            _isPlaying = true;
        }
    }

    public void PlayAtRandomStart()
    {
        if (!Init())
            return;

        // Length is in milliseconds and the integer Random.Range excludes its maximum, so a 3000
        // ms event starts somewhere in 0 to 2999 ms; a zero length starts at 0.
        eventDescription.getLength(out var length);
        eventInstance.setTimelinePosition(Random.Range(0, Mathf.Max(0, length)));

        Update3DParameters();
        eventInstance.start();
        _isPlaying = true;
    }

    public void PlayAtPosition(Vector3 position)
    {
        var instValid = eventInstance.isValid();

        if (!instValid)
            instValid = Init();

        if (instValid)
        {
            if (randomizePitch)
                eventInstance.setPitch(randomizePitch ? Random.Range(1f - pitchRandomRange, 1f + pitchRandomRange) : 1f);

            eventInstance.set3DAttributes(position.To3DAttributes());

            // The handle is released right after start and IsPlaying is left unchanged.
            eventInstance.start();
            eventInstance.release();
        }
    }

    /// <summary>
    /// The caller owns newInstance; it is reused if valid and is never released here.
    /// </summary>
    public void PlayNewInstanceAtPosition(ref EventInstance newInstance, Vector3 position)
    {
        if (!newInstance.isValid() && !Init(ref newInstance))
            return;

        newInstance.set3DAttributes(position.To3DAttributes());

        newInstance.start();
    }

    public void Stop(STOP_MODE stopMode = STOP_MODE.IMMEDIATE)
    {
        // Stops without releasing, so the same instance can be played again.
        if (eventInstance.isValid())
        {
            eventInstance.stop(stopMode);
            _isPlaying = false;
        }
    }

    public static bool DestroyInstance(ref EventInstance instToClear, STOP_MODE stopMode = STOP_MODE.IMMEDIATE)
    {
        if (!instToClear.isValid())
            return false;

        // Stop, release, then clear the handle so isValid returns false afterwards; returns false
        // when there was nothing to clear.
        instToClear.stop(stopMode);
        instToClear.release();

        instToClear.clearHandle();

        return true;
    }

    public void Destroy(STOP_MODE stopMode = STOP_MODE.IMMEDIATE)
    {
        if (DestroyInstance(ref eventInstance, stopMode))
            _isPlaying = false;
    }

    /// <summary>
    /// Hands the handle to the caller and clears this struct's copy, so later Stop or Destroy calls
    /// here no longer touch it; the caller becomes responsible for releasing it.
    /// </summary>
    public EventInstance GetInstance()
    {
        EventInstance retInst = eventInstance;
        eventInstance.clearHandle();

        return retInst;
    }
}
