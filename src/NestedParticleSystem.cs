/*
 * Requires a ParticleSystem and keeps read-only references to a root system, more systems and
 * transforms.
 */
using NaughtyAttributes;
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class NestedParticleSystem : MonoBehaviour
{
    [ReadOnly]
    public ParticleSystem rootPS;

    [ReadOnly]
    public ParticleSystem[] particleSystems;

    [ReadOnly]
    public Transform[] xfms;
}
