/*
 * Drives the teleporter pad's particle effects. After the base visual update, the need-power
 * effect follows the cached instance's power warning, and OnTeleportTo plays the arrival effect.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using FMODUnity;
using UnityEngine;

public class TeleporterPadVisuals : MachineVisuals<TeleporterPadInstance, TeleporterPadDefinition>
{
	[Space(10)]
	[SerializeField] private ParticleSystem needPowerEffect;
	[SerializeField] private ParticleSystem teleportToEffect;

	[SerializeField] private List<Collider> stepColliders = new();
	
	public TeleporterPadInstance debugTeleporter;

	/// <summary>
	/// Passed by reference to UpdateParticleSystem together with the wanted state, so playback is
	/// tracked between updates.
	/// </summary>
	private bool needPowerEffectIsPlaying;
	
	public override void UpdateVisuals(ref TeleporterPadInstance machineInstance, float dt,
		Span<Matrix4x4> dynamicLocalMatrices)
	{
		base.UpdateVisuals(ref machineInstance, dt, dynamicLocalMatrices);

		WELVEREL_Utils.UpdateParticleSystem(needPowerEffect, ref needPowerEffectIsPlaying,
			cachedInstance.powerInfo.showPowerWarning);
	}

	public void OnTeleportTo()
	{
		teleportToEffect.Play();
	}
}
