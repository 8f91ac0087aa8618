/*
 * Tracks whether a machine's particle effect ought to be playing, separately from whether a
 * ParticleSystem is attached. When no system is attached, Play and UpdateParticleState record the
 * request in playingWithoutInstance. AssignParticleSystem then starts playback, and
 * ForgetParticleSystem turns the current playing flag back into a pending request. Init resets
 * every field except myProxy.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

[System.Serializable]
public struct MachineParticleState
{

	public bool hasParticleInstance;
	public ParticleSystem particleInstance;
	public bool playing;
	public bool playingWithoutInstance;
	public int prevParticleStreamingIndex;
	public int particleStreamingTruthIndex;
	public MachineParticleProxy myProxy;
    public void Init()
    {
		prevParticleStreamingIndex = -1;
		particleStreamingTruthIndex = -1;
        hasParticleInstance = false;
        playingWithoutInstance = false;
        playing = false;
        particleInstance = null;
    }

    public void Clear()
    {
	    // Stopping before forgetting leaves playing false, so the request that
	    // ForgetParticleSystem carries over is cleared. The reverse order would keep it.
	    Stop();
        ForgetParticleSystem();
    }

    public void PlayOneShot()
	{
		// A one-shot changes no flag, so without an attached system it is dropped, not saved.
		if (hasParticleInstance)
		{
			particleInstance.Play();
		}
	}
	
	public void Play()
	{
		if (hasParticleInstance)
		{
			if (!playing)
			{
				particleInstance.Play();
			}
			playing = true;
			playingWithoutInstance = false;
		}
		else
		{
			playingWithoutInstance = true;
		}
	}

	public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
	{
		if (hasParticleInstance)
		{
			if (playing)
			{
				particleInstance.Stop(withChildren, stopBehavior);
			}
			playing = false;
			playingWithoutInstance = false;
		}
		else
		{
			playingWithoutInstance = false;
		}
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public void UpdateParticleState(bool turnOn, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting) {
		if (hasParticleInstance)
		{
			if (!playing & turnOn)
			{
				particleInstance.Play();
				playing = true;
			}
			else if (playing && !turnOn)
			{
				particleInstance.Stop(true, stopBehavior);
				playing = false;
			}
			playingWithoutInstance = false;
		}
		else
		{
			playingWithoutInstance = turnOn;
		}
	}
	
	public void AssignParticleSystem(ParticleSystem instance)
	{
		particleInstance = instance;
		hasParticleInstance = true;

		if (playingWithoutInstance)
		{
			Play();
		}
	}

	public void ForgetParticleSystem()
	{
		particleInstance = null;
		hasParticleInstance = false;
		// Example: playing is true, the system is forgotten, then a new one is assigned.
		// playingWithoutInstance is true, so Play runs, and because playing is now false it starts
		// the new system.
		playingWithoutInstance = playing;
		playing = false;
	}

}
