/*
 * Base component that shows one machine instance of kind T, described by definition V, and passes
 * its visual work to streamed instance data. Setup goes through InitForNewVisuals or, for a
 * hologram-only object, InitForJustHolograms, and GenerateHologramData builds the hologram data
 * that new visuals pick up. UpdateVisuals and UpdateAnims take a time step and refresh the cached
 * instance, audio and animation through streamedInstData. HandleCleanup deactivates the object,
 * drops the reference and clears particles, and SetCachedReference gathers power and streaming
 * details into a debug record.
 */
using System;
using System.Collections.Generic;
using Mirror;
using Unity.Burst;
using Unity.Burst.Intrinsics;
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.Rendering;
using Debug = UnityEngine.Debug;

public abstract class MachineVisuals<T, V> : MachineBasedLogisticsObject where T : struct, IMachineInstance<T, V>, IMachineInstance<T> where V : MachineDefinition<T, V>
{
    [SerializeField]
	protected V _type;
	public V MyType => _type;
	
    /// <summary>
    /// A value copy of the instance, taken by SetCachedReference and UpdateVisuals. Writing to it
    /// does not change the stored instance.
    /// </summary>
    public T cachedInstance;

    [Serializable]
    public class ExtraDebugInfo
    {
        public List<GenericMachineInstanceRef> myPoweredObjects = new List<GenericMachineInstanceRef>();
        public List<int> myConduits = new List<int>();
        public PowerNetwork myNetwork;
        public PowerConduitNode myConduit;
        public StreamedMachineCommonData streamedCommonData;
    }
    
    [System.NonSerialized]
    ExtraDebugInfo debugInfo = null;
    
    public override BuilderInfo BuildInfoType => _type;
    /// <summary>
    /// Starts as a reference of kind NONE, and HasInit reports whether Verify accepts the current
    /// reference.
    /// </summary>
    public MachineInstanceRef<T> myInstRef = new MachineInstanceRef<T>(MachineTypeEnum.NONE);
    public ITypedStreamedMachineInstance<T,V> streamedInstData;

    /// <summary>
    /// When true, HandleCleanup deactivates the GameObject.
    /// </summary>
    public bool useGameObjectActivateWhenStreaming = true;
    
    public override IMachineInstanceRef MyCoreObject
    {
        get => myInstRef;
        set => MachineInstanceRef<T>.TryAssign(ref myInstRef, value);
    }

    public override GenericMachineInstanceRef MyGenericInstRef => myInstRef.AsGeneric();
    public override bool HasInit => myInstRef.Verify();

    public virtual bool ShouldAudioPlay()
    {
        return true;
    }

    public virtual void InitForNewVisuals(ref StreamedMachineData<T, V> visData)
	{
			// Runs before the validity check, so the outline is turned off even when the reference
			// is rejected.
			visData.streamedInstance.SetOutline(false);
        if (!visData.myInstRef.IsValid())
        {
            Debug.LogError($"Invalid instance reference passed in! {visData.myInstRef}", this);
            return;
        }

        streamedHologram = visData.hologramData;
        streamedHologram.MarkHologramStateChanged();
    }

    public override void SetCachedReference(GenericMachineInstanceRef machineRef)
    {
        cachedInstance = machineRef.Get<T>();

        if (debugInfo is null)
        {
            debugInfo = new ExtraDebugInfo();
        }
        // A reference into cachedInstance, so the network read below comes from the copy just
        // taken.
        ref PowerInfo powerInfo = ref cachedInstance.GetPowerInfoRef(ref cachedInstance);
        int conduitIndex = -1;
        // The conduit lookup runs only when GameLogic exists and the type can be a conduit.
        // Otherwise conduitIndex stays -1 and the else branch marks the debug conduit with an
        // invalid reference and index -1.
        if (GameLogic.instance != null && PowerState.CanTypeBePowerConduit(machineRef._typeIndex))
            conduitIndex = PowerState.instance.LookupPowerConduit(machineRef);
        if (conduitIndex >= 0)
        {
            debugInfo.myConduit = PowerState.instance.allConduits[conduitIndex];
            debugInfo.myConduit.RefreshDebugValues();
        }
        else
        {
            debugInfo.myConduit.myRef = GenericMachineInstanceRef.INVALID_REFERENCE;
            debugInfo.myConduit.index = -1;
        }

        PowerNetwork pwrNet = PowerNetwork.GetNetwork(powerInfo.powerNetwork);
        if (pwrNet != null)
        {
            debugInfo.myNetwork = pwrNet;
            debugInfo.myPoweredObjects.Clear();
            debugInfo.myPoweredObjects.AddRange(pwrNet.myPoweredObjects);
            
            debugInfo.myConduits.Clear();
            debugInfo.myConduits.AddRange(pwrNet.myConduits);
        }
        
        if (machineRef.GetStreamedMachineInstance(out IStreamedMachineInstance streamedInst))
        {
            debugInfo.streamedCommonData = streamedInst.GetCommonData();
        }
        else
        {
            debugInfo.streamedCommonData.Reset();
        }
    }

    public void ToggleAllParticles(bool shouldBeOn, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
    {
        if(streamedInstData is null) return;
        // The particle count is the length of the definition's baked particle data.
        streamedInstData.GetCommonData().ToggleAllParticles(shouldBeOn, _type.bakedData.particleData.Length, stopBehavior);
    }
    
    public virtual StreamedHologramData GenerateHologramData(ref StreamedMachineData<T, V> visData)
    {
        visData.hologramData = new StreamedHologramData(visData.type, visData.streamedInstance, visData.myInstRef.AsGeneric());
        // The result is stored in visData and also returned, so both hold the same hologram data.
        visData.hologramData.streamedInstanceRef = visData.streamedInstance;
        visData.hologramData.hasHologramPreview = false;
        return visData.hologramData;
    }

    public virtual void InitForJustHolograms(ref StreamedMachineData<T, V> visData)
    {
            visData.streamedInstance.SetOutline(false);
        // Built from the type alone, with no instance reference, and GPUI meshes are switched off,
        // so only the hologram shows.
        visData.hologramData = new StreamedHologramData(visData.type);
        visData.hologramData.streamedInstanceRef = visData.streamedInstance;

        streamedHologram = visData.hologramData;
        visData.hologramData.hasHologramPreview = false;

        visData.commonData.showGPUIMeshes = false;
        visData.hologramData.MarkHologramStateChanged();
    }

    public virtual void OnBuild()
    {
        UpdateMaterialProps();
    }
	
    public virtual void HandleCleanup()
    {
        if (useGameObjectActivateWhenStreaming)
        {
            gameObject.SetActive(false);
        }

        myInstRef = MachineInstanceRef<T>.INVALID_REFERENCE;

        // StopEmittingAndClear removes particles already emitted at once instead of letting them
        // die out.
        ToggleAllParticles(false, ParticleSystemStopBehavior.StopEmittingAndClear);
    }
    
    public void UpdateAnims(float dt, bool isOn, Span<Matrix4x4> dynamicLocalMatrices)
    {
        // Animations run only when the builder prefab carries anim data. Unlike
        // ToggleAllParticles, this uses streamedInstData without a null check.
        if (_type.rawBuilderPrefab.anims != null)
        {
            streamedInstData.GetStreamedDataRef().RunAnims(_type.rawBuilderPrefab.anims, dt, isOn, dynamicLocalMatrices);
        }
    }
    
    public virtual void UpdateVisuals(ref T machineInstance, float dt, Span<Matrix4x4> dynamicLocalMatrices)
    {
	    cachedInstance = machineInstance;
	    streamedInstData.GetStreamedDataRef().RefreshAudioState();
    }

    public override void CopyAudio(ref MachineFMODSource[] audioSources)
    {
        List<MachineFMODSource> sources = new List<MachineFMODSource>();
        // isOneShot lives on the definition and is rebuilt in step with sources, so index i in
        // each list describes the same source.
        MyType.isOneShot.Clear();
        HelperAudioBuilder(sources, activeAudio);

        audioSources = sources.ToArray();
    }

    public void HelperAudioBuilder(List<MachineFMODSource> audioSources, FMODAudioSource src, bool makeOneShot = false)
    {
        // Null sources are skipped for both lists, which keeps the two lists the same length.
        if (src.IsNull == false)
        {
            var audSrc = new MachineFMODSource();
            audSrc.fmod = src;
            audSrc.isOneShot = makeOneShot;
            audioSources.Add(audSrc);
            MyType.isOneShot.Add(audSrc.isOneShot);
        }
    }

    protected override bool UpdateMaterialProps()
    {
        // Passes the common data by reference so the variation update works on the stored data,
        // and returns that update's result.
        return streamedInstData.UpdateMaterialPropVariations(ref streamedInstData.GetCommonData());
    }
    
    protected override void RefreshOverlayMode(MachineStatus newStatus, ResourceInfo resourceInfo = null)
    {
        streamedInstData.GetStreamedDataRef().RefreshOverlayMode(newStatus, resourceInfo);
    }
}
