/*
 * Configures one kind of build effect and also owns that effect's object pool. SetupPool must run
 * before GetNewInstance, which takes an instance from the pool and applies this asset's sizes and
 * positions to its particle systems. Callers pass the instance to SetupBuildEffect and
 * UpdateBuildEffect, which hand this asset to the effect as its timing data, and finally to
 * MarkToKill. TryKillEffects, run every frame, returns queued effects to the pool once their
 * particles have died out.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "PooledBuildEffect_", menuName = "Pooled Build Effect/Default Build Effect")]
public class PooledBuildEffectData : ScriptableObject
{
	public PoolableBuildEffect buildEffectPrefab;

	/// <summary>
	/// Set by SetupPool; GetNewInstance and TryKillEffects rely on it.
	/// </summary>
	private ObjectPool pool;

	/// <summary>
	/// Effects handed to MarkToKill that are waiting for IsAlive to turn false.
	/// </summary>
	private List<PoolableBuildEffect> effectsToKill = new List<PoolableBuildEffect>();

	public bool useLight = true;

	[Header("Build Effect Params")]
	[Tooltip("Color Gradient over lifetime of the Point Light that emits from the rising build effect plane")]
	public Gradient buildPlaneLightColor;

	[Tooltip("Range over lifetime of the Point Light that emits from the rising build effect plane")]
	public AnimationCurve buildPlaneLightRange;

	[Space(10f)]
	public bool useParticleSystems = true;

	/// <summary>
	/// Timings are fractions of curved progress; the belt effect scales the two kill-switch timings
	/// by each segment's start and end.
	/// </summary>
	[Tooltip("Timing for turning off build plane effect")]
	[Range(0f, 1f)]
	public float buildPlaneParticleKillSwitchTiming;

	[Tooltip("Timing for turning off falling cubes effect")]
	[Range(0f, 1f)]
	public float cubeParticleKillSwitchTiming;

	/// <summary>
	/// Progress is divided by this for the plane's position and light sampling, so a value of 0.5
	/// completes the movement at half progress.
	/// </summary>
	[Space(10f)]
	[Tooltip("Time it takes for the rising build plane effect to go from bottom to top")]
	[Range(0f, 1f)]
	public float positionLerpDuration = 0.5f;

	[Tooltip("Timing of Spark burst effect that plays when building is finished")]
	[Range(0f, 1f)]
	public float buildCompleteTiming;

	[Tooltip("Timing of Drop and Smoke effect that plays when building is finished")]
	[Range(0f, 1f)]
	public float dropTiming;

	[Space(10f)]
	public float screenshakeStrength;

	[Range(0f, 1f)]
	public float screenshakeTiming;

	[Space(10f)]
	[Tooltip("Progress Curve for the effect. Linear line means play as normal, but tweak the curve to say prolong the ending of the effect")]
	public AnimationCurve progressCurve;

	[Tooltip("Start point for the rising build plane effect")]
	public Vector3 localStartPos;

	[Tooltip("End point for the rising build plane effect")]
	public Vector3 localEndPos;

	[Header("Custom Modifications")]
	public Vector3 buildEffectSize;

	public ParticleSystem.MinMaxCurve fallingCubesStartSize = new ParticleSystem.MinMaxCurve(0.09f, 0.1f);

	public bool useBuildEffectWindElement;

	[Space(10f)]
	public Vector3 completePosition;

	public Vector3 completeSize;

	public bool useCompleteWindElement;

	[Space(10f)]
	public Vector3 cooloffPosition;

	public Vector3 cooloffSize;

	public ParticleSystem.MinMaxCurve cooloffSmokeStartSize = new ParticleSystem.MinMaxCurve(1f, 2f);

	public ParticleSystem.MinMaxCurve bottomSmokeBurstStartSize = new ParticleSystem.MinMaxCurve(0.5f, 1f);

	public ParticleSystem.MinMaxCurve bottomSmokeEdgesStartSize = new ParticleSystem.MinMaxCurve(1f, 1.5f);

	public void SetupPool(int poolSize)
	{
		ObjectPool.SetupPool(buildEffectPrefab, poolSize);
		// The pool is looked up by the prefab's GameObject after it has been set up.
		pool = ObjectPool.GetPool(buildEffectPrefab.gameObject);
	}

	public PoolableBuildEffect GetNewInstance(Vector3 pos, Quaternion rot)
	{
		PoolableBuildEffect component = pool.InstantiateObject(pos, rot).GetComponent<PoolableBuildEffect>();
		ConfigureEffect(in component);
		return component;
	}

	/// <summary>
	/// Does nothing when particle systems are off, which leaves the pooled instance with whatever
	/// sizes it already had.
	/// </summary>
	private void ConfigureEffect(in PoolableBuildEffect buildEffect)
	{
		if (!useParticleSystems)
		{
			return;
		}
		buildEffect.buildPlanePS.transform.localScale = buildEffectSize;
		buildEffect.buildCompletePS.transform.localPosition = completePosition;
		buildEffect.buildCompletePS.transform.localScale = completeSize;
		buildEffect.cooloffPS.transform.localPosition = cooloffPosition;
		buildEffect.cooloffPS.transform.localScale = cooloffSize;
		ParticleSystem.MainModule cubesMain = buildEffect.fallingCubesPS.main;
		cubesMain.startSize = fallingCubesStartSize;
		// Wind elements are toggled only on prefabs whose flag says they have one.
		if (buildEffect.hasBuildEffectWindElement)
		{
			buildEffect.buildEffectWindElementPS.gameObject.SetActive(useBuildEffectWindElement);
		}
		if (buildEffect.hasCompleteWindElement)
		{
			buildEffect.completeWindElementPS.gameObject.SetActive(useCompleteWindElement);
		}
		ParticleSystem.MainModule smokeMain = buildEffect.cooloffSmokePS.main;
		smokeMain.startSize = cooloffSmokeStartSize;
		ParticleSystem.MainModule burstMain = buildEffect.cooloffBottomSmokeBurstPS.main;
		burstMain.startSize = bottomSmokeBurstStartSize;
		ParticleSystem.MainModule edgesMain = buildEffect.cooloffBottomSmokeEdgesPS.main;
		edgesMain.startSize = bottomSmokeEdgesStartSize;
	}

	/// <summary>
	/// Starts an effect taken from this pool for a building of the given type, building it up or
	/// tearing it down.
	/// </summary>
	public void SetupBuildEffect(in PoolableBuildEffect buildEffect, BuilderInfo info, bool isErasing)
	{
		if (buildEffect != null)
		{
			buildEffect.SetupEffect(isErasing, in info, this);
		}
	}

	/// <summary>
	/// Moves an effect on to the given progress (0 at the start, 1 when done), before this asset's
	/// progress curve is applied by the effect.
	/// </summary>
	public void UpdateBuildEffect(in PoolableBuildEffect buildEffect, BuilderInfo info, float progress)
	{
		if (buildEffect != null)
		{
			buildEffect.UpdateEffect(in progress, in info, this);
		}
	}

	/// <summary>
	/// The cast throws InvalidCastException unless the effect is a PoolableBeltBuildEffect; the
	/// subchain length is always passed as 1.
	/// </summary>
	public void SetupBeltBuildEffectExtraInfo(in PoolableBuildEffect buildEffect, int numBelts, int beltIndex, bool buildBackwards, MachineInstanceRef<ConveyorInstance> instRef)
	{
		PoolableBeltBuildEffect poolableBeltBuildEffect = (PoolableBeltBuildEffect)buildEffect;
		poolableBeltBuildEffect.AdditionalBeltEffectSetup(numBelts, beltIndex, 1, buildBackwards, instRef);
	}

	public void MarkToKill(in PoolableBuildEffect buildEffect)
	{
		// Clearing references first drops the belt effect's conveyor link while the effect may
		// still be fading out.
		if (buildEffect != null)
		{
			buildEffect.ClearReferences();
			effectsToKill.Add(buildEffect);
		}
	}

	public void TryKillEffects()
	{
		// Walks backwards so that RemoveAt does not shift entries not yet visited. Destroyed
		// entries, which Unity compares equal to null, are dropped without touching the pool.
		for (int i = effectsToKill.Count - 1; i >= 0; i--)
		{
			if (effectsToKill[i] == null)
			{
				effectsToKill.RemoveAt(i);
			}
			else if (!effectsToKill[i].IsAlive())
			{
				pool.CleanupObject(effectsToKill[i].gameObject);
				effectsToKill.RemoveAt(i);
			}
		}
	}
}
