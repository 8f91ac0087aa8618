/*
 * Groups a root particle system with the full set it belongs to.
 */
using UnityEngine;

public class PoolableParticleSystem : MonoBehaviour
{
	public ParticleSystem rootParticleSystem;

	public ParticleSystem[] allParticleSystems;
}
