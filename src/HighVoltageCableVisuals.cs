/*
 * Prefab-side visuals for a high voltage cable. It holds the cable mesh prefab, the cable
 * materials and the two dynamic matrix indices that HvcMeshManager and HighVoltageCableMachineList
 * read, creates the cable's hologram data, and gathers its audio sources.
 */
using FluffyUnderware.Curvy.Generator.Modules;
using System.Collections.Generic;
using FMODUnity;
using Unity.Mathematics;
using UnityEngine;

public class HighVoltageCableVisuals : MachineVisuals<HighVoltageCableInstance, HighVoltageCableDefinition>
{
    public Transform startPtXfm;
    public Transform endPtXfm;
    
    [Space(10)]
    public Material[] defaultCableMaterials;
    public Material[] eraseCableMaterials;

    [Space(10)]
    public BezierCableMesh cableMeshPrefab;
        
    [Header("Audio")]
    [SerializeField] FMODAudioSource endPtActiveAudio;

    public int startConnIndex;
    public int endConnIndex;

    public override StreamedHologramData GenerateHologramData(ref StreamedMachineData<HighVoltageCableInstance, HighVoltageCableDefinition> visData)
    {
        // The new hologram data is stored on visData and also returned, with its streamed instance
        // set and preview turned off.
        visData.hologramData = new HighVoltageCableHologramData(visData.type, visData.streamedInstance, visData.myInstRef.AsGeneric());
        visData.hologramData.streamedInstanceRef = visData.streamedInstance;
        visData.hologramData.hasHologramPreview = false;
        return visData.hologramData;
    }

    public override void CopyAudio(ref MachineFMODSource[] audioSources)
    {
        List<MachineFMODSource> tempList = new List<MachineFMODSource>();
        // isOneShot is cleared before rebuilding. activeAudio is added first and endPtActiveAudio
        // second, so the array keeps that order.
        MyType.isOneShot.Clear();

        HelperAudioBuilder(tempList, activeAudio);
        HelperAudioBuilder(tempList, endPtActiveAudio);

        audioSources = tempList.ToArray();
    }
}
