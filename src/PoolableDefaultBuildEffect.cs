/*
 * Plays the build or erase effect for a single machine. A build plane rises between two local
 * points while cross-section masks step through the builder's atlas, followed by a completion
 * burst, a cooloff drop and a distance-scaled screen shake. SetupEffect resets the one-shot flags
 * and starts the plane, and UpdateEffect advances each stage once as curved progress passes its
 * timing. When the asset turns particle systems off, only the light and screen shake run, and
 * IsAlive reports false at once.
 */
using UnityEngine;

public class PoolableDefaultBuildEffect : PoolableBuildEffect
{
	private bool killedCubeParticles;

	private bool playedComplete;

	private bool turnedOffComplete;

	private bool playedDrop;

	private bool triggeredScreenshake;

	/// <summary>
	/// Copied from the asset in SetupEffect; when it is false, IsAlive returns false immediately so
	/// the pool can reclaim the object.
	/// </summary>
	private bool useParticles = true;

	public override bool IsAlive()
	{
		if (!useParticles || !(cooloffPS.IsAlive() || buildCompletePS.IsAlive()))
		{
			return false;
		}
		return true;
	}

	public override void SetupEffect(bool isErasing, in BuilderInfo info, in PooledBuildEffectData data)
	{
		killedCubeParticles = false;
		playedComplete = false;
		turnedOffComplete = false;
		playedDrop = false;
		triggeredScreenshake = false;
		useParticles = data.useParticleSystems;
		if (data.useParticleSystems)
		{
			buildPlanePS.Stop();
			buildCompletePS.Stop();
			cooloffPS.Stop();
			buildCompletePS.gameObject.SetActive(value: false);
			cooloffPS.gameObject.SetActive(value: false);
		}
		// Start and end points are stored in world space, converted from the asset's local
		// positions through this object's transform.
		propBlockData.startPoint = base.transform.TransformPoint(data.localStartPos);
		propBlockData.endPoint = base.transform.TransformPoint(data.localEndPos);
		propBlockData.isErasing = (isErasing ? 1f : 0f);
		// Masked emitters begin on the first cross-section so they are already set before the
		// first update.
		if (data.useParticleSystems && info.crossSectionAtlas.Length != 0)
		{
			foreach (ParticleSystem particleSystem in maskedParticleSystems)
			{
				ParticleSystem.ShapeModule shape = particleSystem.shape;
				shape.texture = info.crossSectionAtlas[0];
			}
		}
		if (data.useParticleSystems && !isErasing)
		{
			buildPlanePS.gameObject.SetActive(value: true);
			buildPlanePS.Play();
		}
	}

	public override void UpdateEffect(in float uncurvedProgress, in BuilderInfo info, in PooledBuildEffectData data)
	{
		float progress = data.progressCurve.Evaluate(uncurvedProgress);
		propBlockData.progress = progress;
		bool erasing = propBlockData.isErasing > 0.99f;
		if (data.useLight)
		{
			buildPlaneLight.color = data.buildPlaneLightColor.Evaluate(progress / data.positionLerpDuration);
			buildPlaneLight.range = data.buildPlaneLightRange.Evaluate(progress / data.positionLerpDuration);
		}
		// Vector3.Lerp clamps its factor, so once progress reaches positionLerpDuration the plane
		// holds at the end point.
		Vector3 localPosition = Vector3.Lerp(data.localStartPos, data.localEndPos, progress / data.positionLerpDuration);
		if (data.useParticleSystems && !erasing)
		{
			buildPlanePS.transform.localPosition = localPosition;
		}
		if (data.useParticleSystems)
		{
			// Steps through the atlas as progress approaches the cube timing. With 4 slices and a
			// timing of 0.8, progress 0.4 gives floor(0.5 * 4) = 2, and from 0.8 on the result of
			// 4 is clamped to the last slice, 3.
			int atlasIndex = Mathf.Clamp(Mathf.FloorToInt(Mathf.Clamp01(progress / data.cubeParticleKillSwitchTiming) * (float)info.crossSectionAtlas.Length), 0, info.crossSectionAtlas.Length - 1);
			if (info.crossSectionAtlas.Length != 0 && data.useParticleSystems)
			{
				foreach (ParticleSystem particleSystem in maskedParticleSystems)
				{
					ParticleSystem.ShapeModule shape = particleSystem.shape;
					shape.texture = info.crossSectionAtlas[atlasIndex];
				}
			}
		}
		if (data.useParticleSystems && !erasing && !killedCubeParticles && progress >= data.cubeParticleKillSwitchTiming)
		{
			fallingCubesPS.Stop(withChildren: true, ParticleSystemStopBehavior.StopEmitting);
			killedCubeParticles = true;
		}
		// Starting the burst also stops the plane's emission, which ends the rising stage.
		if (data.useParticleSystems && !erasing && !playedComplete && progress >= data.buildCompleteTiming)
		{
			buildCompletePS.gameObject.SetActive(value: true);
			buildCompletePS.Play();
			buildPlanePS.Stop(withChildren: true, ParticleSystemStopBehavior.StopEmitting);
			playedComplete = true;
		}
		if (data.useParticleSystems && playedComplete && !turnedOffComplete && !buildCompletePS.IsAlive())
		{
			buildCompletePS.gameObject.SetActive(value: false);
			turnedOffComplete = true;
		}
		if (data.useParticleSystems && !erasing && !playedDrop && progress >= data.dropTiming)
		{
			cooloffPS.gameObject.SetActive(value: true);
			cooloffPS.Play();
			playedDrop = true;
		}
		if (!triggeredScreenshake && !erasing && progress >= data.screenshakeTiming)
		{
			float t = 1f - Mathf.Clamp01((WELVEREL_Utils.Distance(base.transform.position, Player.instance.transform.position) - 15f) / 30f);
			PerlinScreenShake.instance.AddTrauma(data.screenshakeStrength * t, false);
			triggeredScreenshake = true;
		}
	}

	public override void ClearReferences()
	{
	}

	public override void PreventScreenShake()
	{
		triggeredScreenshake = true;
	}
}
