/*
 * Holds the streamed state shared by every machine type: build, erase and outline flags, overlay
 * and material-property vectors, and particle, collider and port arrays. Reset clears status,
 * streaming indices and colliders, but leaves particles and ports alone. The Init methods size
 * arrays and the Fulfill methods fill them by index, so Init must run before Fulfill. isOnState is
 * a bit set tested with AND.
 */
#nullable disable
using System;
using UnityEngine;

#nullable disable

#nullable disable
[Serializable]
public struct StreamedMachineCommonData
{
  public BuilderInfo type;
  public bool markedForDestruction;
  public bool isBuilding;
  public bool meshVisible;
  public bool showGPUIMeshes;
  public bool inEraseHighlight;
  public bool _usingOutline;
  public Vector4 billboardMatPropState;
  public Matrix4x4 billboardTRSMatrix;
  public MachineStatus status;
  public int lastDisplayedResourceID;
  public MachineParticleState[] particles;
  public bool collidersCurrentlyEnabled;
  public Collider[] colliders;
  public PropStreaming.MachinePortManager.Port[] ports;
  [Tooltip("Used for driving both custom shader parameters for machine meshes as well as overlay color states")]
  public Vector4 materialPropState;
  [Tooltip("Used for driving both custom shader parameters driven by animations that overwrite the normal prop settings when a useVariationBufferOverride flag is set for the mesh")]
  public Vector4 overrideMaterialPropState;
  public int machineStatus;
  public MachineIsOnState isOnState;
  public float curPlayerSqrDist;
  public int prevLightStreamingIndex;
  public int lightStreamingTruthIndex;
  public int prevParticleStreamingIndex;
  public int particleStreamingTruthIndex;
  public int variationIndex;

  public float GetIsOnMaterialProp()
  {
    // 1 when the Material bit of isOnState is set; otherwise 0.
    if (!this.TestIsOnState(MachineIsOnState.Material))
      return 0.0f;
    return 1f;
  }

  public bool TestIsOnState(MachineIsOnState testState)
  {
    return (this.isOnState & testState) != (MachineIsOnState) 0;
  }

  public void InitParticles(int targetParticlesCount)
  {
    // Only grows the array; existing entries keep their state and only the new tail is
    // initialised. Example: 2 existing and a target of 5 resizes to 5 and inits indices 2 to 4. A
    // smaller target changes nothing.
    int oldCount = this.particles == null ? 0 : this.particles.Length;
    if (this.particles == null)
      this.particles = new MachineParticleState[targetParticlesCount];
    else if (oldCount < targetParticlesCount)
      Array.Resize<MachineParticleState>(ref this.particles, targetParticlesCount);
    for (int index = oldCount; index < targetParticlesCount; ++index)
      this.particles[index].Init();
  }

  public void ToggleAllParticles(
    bool shouldBeOn,
    int count,
    ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
  {
    // count comes from the caller and must not exceed the particles array length.
    for (int index = 0; index < count; ++index)
      this.particles[index].UpdateParticleState(shouldBeOn, stopBehavior);
  }

  public void Reset()
  {
    this.status = MachineStatus.None;
    // RefreshOverlayMode compares this id against the incoming resource's uniqueId to detect a
    // change.
    this.lastDisplayedResourceID = -99;
    this.prevLightStreamingIndex = -1;
    this.lightStreamingTruthIndex = -1;
    this.prevParticleStreamingIndex = -1;
    this.particleStreamingTruthIndex = -1;
    this.collidersCurrentlyEnabled = false;
    this.inEraseHighlight = false;
    // Nulling the array lets InitColliders allocate again on the next stream-in.
    this.colliders = (Collider[]) null;
    this.materialPropState = Vector4.zero;
    this.overrideMaterialPropState = Vector4.zero;
  }

  public void InitColliders(int colliderCount)
  {
    // Allocates only once; new arrays start in the enabled state.
    if (this.colliders != null)
      return;
    this.collidersCurrentlyEnabled = true;
    this.colliders = new Collider[colliderCount];
  }

  public void ToggleAllColliders(bool shouldBeOn, bool becauseOfDeconstruction = false)
  {
    // The flag is stored even without an array, so colliders supplied later through
    // FulfillCollider adopt it.
    this.collidersCurrentlyEnabled = shouldBeOn;
    if (this.colliders == null)
      return;
    for (int index = 0; index < this.colliders.Length; ++index)
    {
      if ((UnityEngine.Object) this.colliders[index] != (UnityEngine.Object) null)
      {
        this.colliders[index].enabled = shouldBeOn;
        // On deconstruction, the collider-to-machine mapping is also set to an invalid reference,
        // so lookups by GameObject no longer resolve to this machine.
        if (becauseOfDeconstruction)
        {
          GameObject gameObject = this.colliders[index].gameObject;
          PropStreaming.ColliderInformation colliderInformation;
          if (PropStreaming.MachineColliderManager.gameObjectToColliderInformation.TryGetValue(gameObject, out colliderInformation))
          {
            colliderInformation.MachineInstanceRef = GenericMachineInstanceRef.INVALID_REFERENCE;
            PropStreaming.MachineColliderManager.gameObjectToColliderInformation[gameObject] = colliderInformation;
          }
        }
      }
    }
  }

  public void FulfillCollider(int index, Collider collider)
  {
    this.colliders[index] = collider;
    // A newly supplied collider takes the current enabled state.
    collider.enabled = this.collidersCurrentlyEnabled;
  }

  public void InitPorts(int portCount)
  {
    this.ports = new PropStreaming.MachinePortManager.Port[portCount];
  }

  public void FulfillPort(int index, PropStreaming.MachinePortManager.Port port)
  {
    this.ports[index] = port;
  }

  public void SetPortStatus(int index, PortStatus status)
  {
    this.ports[index].status = (int) status;
  }
}
