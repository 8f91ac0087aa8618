/*
 * Abstract base for pooled build effects. It holds the particle systems, light and property-block
 * values that subclasses drive through SetupEffect, UpdateEffect, ClearReferences, IsAlive and
 * PreventScreenShake.
 */
using NaughtyAttributes;
using UnityEngine;

public abstract class PoolableBuildEffect : MonoBehaviour
{
	/// <summary>
	/// Per-effect values written by the subclasses; isErasing and uvBackwards are stored as 1 or 0
	/// floats.
	/// </summary>
	public struct BuildEffectPropBlockData
	{
		public float isErasing;

		public float progress;

		public float uvRescale;

		public float uvOffset;

		public float uvBackwards;

		public float subchainLength;

		public Vector3 startPoint;

		public Vector3 endPoint;
	}

	[Tooltip("Point Light that emits from the rising build effect plane")]
	public Light buildPlaneLight;

	[Tooltip("Rising build effect plane's particle system")]
	public ParticleSystem buildPlanePS;

	public ParticleSystem fallingCubesPS;

	public bool hasBuildEffectWindElement;

	[ShowIf("hasBuildEffectWindElement")]
	public ParticleSystem buildEffectWindElementPS;

	[Tooltip("Spark burst effect that plays in stage 5")]
	public ParticleSystem buildCompletePS;

	public bool hasCompleteWindElement;

	[ShowIf("hasCompleteWindElement")]
	public ParticleSystem completeWindElementPS;

	[Space(10f)]
	[Tooltip("Drop and Smoke effect that plays in stage 6")]
	public ParticleSystem cooloffPS;

	public ParticleSystem cooloffSmokePS;

	public ParticleSystem cooloffBottomSmokeBurstPS;

	public ParticleSystem cooloffBottomSmokeEdgesPS;

	public ParticleSystem[] maskedParticleSystems;

	public BuildEffectPropBlockData propBlockData;

	public abstract void SetupEffect(bool isErasing, in BuilderInfo info, in PooledBuildEffectData data);

	public abstract void UpdateEffect(in float uncurvedProgress, in BuilderInfo info, in PooledBuildEffectData data);

	public abstract void ClearReferences();

	public abstract bool IsAlive();

	public abstract void PreventScreenShake();

	/// <summary>
	/// The struct is a value type, so the caller gets a snapshot that later updates to the effect
	/// do not change.
	/// </summary>
	public void GetPropBlockData(out BuildEffectPropBlockData data)
	{
		data = propBlockData;
	}
}
