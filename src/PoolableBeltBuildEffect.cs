/*
 * Drives the build or erase animation of one belt segment in a chain of belts. SetupEffect clears
 * the one-shot stage flags and hides every particle system. AdditionalBeltEffectSetup then gives
 * the segment its slice of overall progress and its conveyor. UpdateEffect, called with raw
 * progress, fires each stage once as the curved value passes its timing, while the cube emitter
 * and build plane follow the conveyor's Bezier path across that slice. While erasing, every stage
 * step is skipped except the one that hides the completion burst.
 */
using UnityEngine;

public class PoolableBeltBuildEffect : PoolableBuildEffect
{
	/// <summary>
	/// Each flag is set once by UpdateEffect and cleared only by SetupEffect, so a reused pooled
	/// instance replays every stage.
	/// </summary>
	private bool startedCubeParticles;

	private bool killedCubeParticles;

	private bool turnedOffCubeParticles;

	private bool startedBuildPlaneParticles;

	private bool killedBuildPlaneParticles;

	private bool turnedOffBuildPlaneParticles;

	private bool playedComplete;

	private bool turnedOffCompleteParticles;

	private bool playedDrop;

	private bool triggeredScreenshake;

	private bool buildBackwards;

	private float startProgress;

	private float endProgress;

	/// <summary>
	/// ClearReferences resets this to the invalid reference, so the IsValid checks in UpdateEffect
	/// stop path placement once the effect is queued for killing.
	/// </summary>
	private MachineInstanceRef<ConveyorInstance> instRef;

	/// <summary>
	/// Reports alive while the cooloff or the completion burst still has particles; the plane and
	/// cubes are not checked.
	/// </summary>
	public override bool IsAlive()
	{
		if (!(cooloffPS.IsAlive() || buildCompletePS.IsAlive()))
		{
			return false;
		}
		return true;
	}

	public override void SetupEffect(bool isErasing, in BuilderInfo info, in PooledBuildEffectData data)
	{
		startedCubeParticles = false;
		killedCubeParticles = false;
		turnedOffCubeParticles = false;
		startedBuildPlaneParticles = false;
		killedBuildPlaneParticles = false;
		turnedOffBuildPlaneParticles = false;
		playedComplete = false;
		turnedOffCompleteParticles = false;
		playedDrop = false;
		triggeredScreenshake = false;
		buildCompletePS.Stop();
		cooloffPS.Stop();
		fallingCubesPS.Stop();
		buildPlanePS.Stop();
		buildPlaneLight.gameObject.SetActive(value: false);
		buildCompletePS.gameObject.SetActive(value: false);
		cooloffPS.gameObject.SetActive(value: false);
		buildPlanePS.gameObject.SetActive(value: false);
		fallingCubesPS.gameObject.SetActive(value: false);
		propBlockData.isErasing = (isErasing ? 1f : 0f);
	}

	public override void UpdateEffect(in float uncurvedProgress, in BuilderInfo info, in PooledBuildEffectData data)
	{
		float progress = data.progressCurve.Evaluate(uncurvedProgress);
		propBlockData.progress = progress;
		// Erase mode is read back from the float that SetupEffect stored.
		bool erasing = propBlockData.isErasing > 0.99f;
		// Cubes start once progress reaches the segment start scaled by the cube timing. Example:
		// 4 belts at index 1 give a start of 0.25 and an end of 0.5; with a timing of 0.8, cubes
		// start at 0.2 and stop at 0.4.
		if (!startedCubeParticles && !(progress < startProgress * data.cubeParticleKillSwitchTiming) && instRef.IsValid() && !erasing)
		{
			ConveyorInstance conveyorInstance = instRef.Get();
			// Maps that window onto 0..1 along the belt: in the example, progress 0.3 gives (0.3 -
			// 0.2) / (0.8 * 0.25) = 0.5, the middle of the belt.
			float t = Mathf.Clamp01((progress - data.cubeParticleKillSwitchTiming * startProgress) / (data.cubeParticleKillSwitchTiming * (endProgress - startProgress)));
			conveyorInstance.RunBezier(t, out var position, out var rotation);
			fallingCubesPS.transform.position = position;
			fallingCubesPS.transform.rotation = rotation;
			fallingCubesPS.gameObject.SetActive(value: true);
			fallingCubesPS.Play();
			startedCubeParticles = true;
		}
		if (startedCubeParticles && !killedCubeParticles && !(progress < endProgress * data.cubeParticleKillSwitchTiming) && !erasing)
		{
			fallingCubesPS.Stop(withChildren: true, ParticleSystemStopBehavior.StopEmitting);
			killedCubeParticles = true;
		}
		if (killedCubeParticles && !turnedOffCubeParticles && !erasing)
		{
			fallingCubesPS.gameObject.SetActive(value: false);
			turnedOffCubeParticles = true;
		}
		// Keeps moving the emitter along the belt while cubes are still due.
		if (startedCubeParticles && !killedCubeParticles && instRef.IsValid() && !erasing)
		{
			ConveyorInstance cubeConveyor = instRef.Get();
			float cubeT = Mathf.Clamp01((progress - data.cubeParticleKillSwitchTiming * startProgress) / (data.cubeParticleKillSwitchTiming * (endProgress - startProgress)));
			cubeConveyor.RunBezier(cubeT, out var cubePosition, out var cubeRotation);
			fallingCubesPS.transform.position = cubePosition;
			fallingCubesPS.transform.rotation = cubeRotation;
		}
		// Starting the plane also asks the vegetation engine's global volume to rebuild its
		// instanced elements, as the completion burst does.
		if (!startedBuildPlaneParticles && !(progress < startProgress * data.buildPlaneParticleKillSwitchTiming) && !erasing)
		{
			buildPlanePS.gameObject.SetActive(value: true);
			buildPlanePS.Play();
			buildPlaneLight.gameObject.SetActive(value: true);
			startedBuildPlaneParticles = true;
			TheVegetationEngine.TVEManager.Instance.globalVolume.rebuildInstancedElements = true;
		}
		if (startedBuildPlaneParticles && !killedBuildPlaneParticles && !(progress < endProgress * data.buildPlaneParticleKillSwitchTiming) && !erasing)
		{
			buildPlanePS.Stop(withChildren: true, ParticleSystemStopBehavior.StopEmitting);
			buildPlaneLight.gameObject.SetActive(value: false);
			killedBuildPlaneParticles = true;
		}
		// Unlike the cube object, the plane object is hidden only after its last particles have
		// died.
		if (killedBuildPlaneParticles && !turnedOffBuildPlaneParticles && !buildPlanePS.IsAlive() && !erasing)
		{
			buildPlanePS.gameObject.SetActive(value: false);
			turnedOffBuildPlaneParticles = true;
		}
		// Keeps the plane on the belt using the plane timing, turned 180 degrees about Y for
		// segments that build backwards.
		if (startedCubeParticles && !killedBuildPlaneParticles && instRef.IsValid() && !erasing)
		{
			ConveyorInstance planeConveyor = instRef.Get();
			float planeT = Mathf.Clamp01((progress - data.buildPlaneParticleKillSwitchTiming * startProgress) / (data.buildPlaneParticleKillSwitchTiming * (endProgress - startProgress)));
			planeConveyor.RunBezier(planeT, out var planePosition, out var planeRotation);
			buildPlanePS.transform.position = planePosition;
			buildPlanePS.transform.rotation = planeRotation;
			if (buildBackwards)
			{
				buildPlanePS.transform.rotation *= Quaternion.Euler(0f, 180f, 0f);
			}
			buildPlaneLight.color = data.buildPlaneLightColor.Evaluate(progress / data.positionLerpDuration);
			buildPlaneLight.range = data.buildPlaneLightRange.Evaluate(progress / data.positionLerpDuration);
		}
		// The burst, cooloff and shake use the chain's overall progress rather than this segment's
		// slice.
		if (!playedComplete && !(progress < data.buildCompleteTiming) && !erasing)
		{
			buildCompletePS.gameObject.SetActive(value: true);
			buildCompletePS.Play();
			playedComplete = true;
			TheVegetationEngine.TVEManager.Instance.globalVolume.rebuildInstancedElements = true;
		}
		if (playedComplete && !turnedOffCompleteParticles && !buildCompletePS.IsAlive())
		{
			buildCompletePS.gameObject.SetActive(value: false);
			turnedOffCompleteParticles = true;
		}
		if (!playedDrop && !(progress < data.dropTiming) && !erasing)
		{
			cooloffPS.gameObject.SetActive(value: true);
			cooloffPS.Play();
			playedDrop = true;
		}
		if (!triggeredScreenshake && !(progress < data.screenshakeTiming) && !erasing)
		{
			// The shake fades with distance to the player: full within 15 units, half at 30, and
			// none from 45 on, since (d - 15) / 30 is clamped to 0..1.
			float shakeFactor = 1f - Mathf.Clamp01((WELVEREL_Utils.Distance(base.transform.position, Player.instance.transform.position) - 15f) / 30f);
			PerlinScreenShake.instance.AddTrauma(data.screenshakeStrength * shakeFactor, false);
			triggeredScreenshake = true;
		}
	}

	public override void ClearReferences()
	{
		instRef = MachineInstanceRef<ConveyorInstance>.INVALID_REFERENCE;
	}

	/// <summary>
	/// Called after SetupEffect. Belt beltIndex of numBelts gets the 1/numBelts slice of both UVs
	/// and progress, starting at beltIndex/numBelts; the UV flip and start point are stored in
	/// propBlockData.
	/// </summary>
	public void AdditionalBeltEffectSetup(int numBelts, int beltIndex, int subchainLength, bool buildBackwards, MachineInstanceRef<ConveyorInstance> instRef)
	{
		propBlockData.uvRescale = numBelts;
		propBlockData.uvOffset = (float)beltIndex / (float)numBelts;
		propBlockData.uvBackwards = (buildBackwards ? 1f : 0f);
		propBlockData.subchainLength = subchainLength;
		propBlockData.startPoint = instRef.gridInfo.BottomCenter;
		startProgress = 1f / (float)numBelts * (float)beltIndex;
		endProgress = startProgress + 1f / (float)numBelts;
		this.buildBackwards = buildBackwards;
		this.instRef = instRef;
	}

	public override void PreventScreenShake()
	{
		triggeredScreenshake = true;
	}
}
