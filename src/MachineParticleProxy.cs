/*
 * MonoBehaviour that forwards particle commands to the MachineParticleState it holds, giving scene
 * objects a component through which to drive that state.
 */
using UnityEngine;
using System.Runtime.CompilerServices;
using System;

public class MachineParticleProxy : MonoBehaviour {
	/// <summary>
	/// The state is a struct field, so each forwarded call changes this field in place. Unity does
	/// not serialize it.
	/// </summary>
	[NonSerialized]
	public MachineParticleState state;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
	public void PlayOneShot() {
		state.PlayOneShot();
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public void Play() {
		state.Play();
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public void UpdateParticleState(bool turnOn, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting) {
		state.UpdateParticleState(turnOn, stopBehavior);
	}
	
	public void AssignParticleSystem(ParticleSystem instance) {
		state.AssignParticleSystem(instance);
	}

	public void ForgetParticleSystem() {
		state.ForgetParticleSystem();
	}
}
