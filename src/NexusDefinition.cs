/*
 * Defines nexus machines: icons and colours for the four multiplayer teams plus a loot icon, new
 * instances that start as Loot holding points, and save data that stores team and display name as
 * JSON. Its streamed update refreshes audio and the team indicator through NexusVisuals, and
 * deconstruction removes the nexus from the waypoint manager. The machine list it creates is a
 * NexusMachineList, which NexusInstance and NexusVisuals cast to.
 */
using System;
using FMOD.Studio;
using UnityEngine;
using Unity.Mathematics;
using Unity.Collections;
using System.Runtime.CompilerServices;

public class NexusDefinition : MachineDefinition<NexusInstance, NexusDefinition>
{
    [Header("Nexus")]
    [Tooltip("In-World object instantiated on top of nexuses to indicate their status (team, loot, etc.)")]
    public GameObject teamIndicatorPrefab;
    public GameObject nexusInWorldMarkerPrefab;
    
    [Header("Nexus - Loot")]
    public Sprite lootIcon;
    public Sprite iconWithLoot;
    public Sprite iconWithoutLoot;
    
    [Header("Nexus - Teams")]
    public TeamVisuals team1;
    public TeamVisuals team2;
    public TeamVisuals team3;
    public TeamVisuals team4;

    /// <summary>
    /// Per-team presentation set in the inspector. GetTeamVisuals returns a default value for any
    /// team outside Team_1 to Team_4, with null sprite and string and zeroed colours.
    /// </summary>
    [Serializable]
    public struct TeamVisuals
    {
        public string DisplayName;
        public Sprite Icon;
        
        public Color PrimaryColour;
        public Color SecondaryColour;
    }

    /// <summary>
    /// Loot maps to lootIcon and each team to its own Icon; any other value gives null.
    /// </summary>
    public Sprite GetIconForTeam(EMultiplayerTeam team)
    {
        switch (team)
        {
            case EMultiplayerTeam.Loot:
                return lootIcon;
            case EMultiplayerTeam.Team_1:
                return team1.Icon;
            case EMultiplayerTeam.Team_2:
                return team2.Icon;
            case EMultiplayerTeam.Team_3:
                return team3.Icon;
            case EMultiplayerTeam.Team_4:
                return team4.Icon;
        }
        
        return null;
    }
    
    /// <summary>
    /// Returns fixed labels, not the TeamVisuals DisplayName fields; Loot and any other value give
    /// an empty string.
    /// </summary>
    public string GetDisplayNameForTeam(EMultiplayerTeam team)
    {
        switch (team)
        {
            case EMultiplayerTeam.Team_1:
                return "Team 1";
            case EMultiplayerTeam.Team_2:
                return "Team 2";
            case EMultiplayerTeam.Team_3:
                return "Team 3";
            case EMultiplayerTeam.Team_4:
                return "Team 4";
            default: return "";
        }
    }
    
    public TeamVisuals GetTeamVisuals(EMultiplayerTeam team)
    {
        switch (team)
        {
            case EMultiplayerTeam.Team_1:
                return team1;
            case EMultiplayerTeam.Team_2:
                return team2;
            case EMultiplayerTeam.Team_3:
                return team3;
            case EMultiplayerTeam.Team_4:
                return team4;
        }

        return new TeamVisuals();
    }

    /// <summary>
    /// JSON payload kept in stateJson. Only team and display name are stored here, not the points
    /// state.
    /// </summary>
    [Serializable]
    class NexusSaveData
    {
        public EMultiplayerTeam team;
        public String displayName;
    }

    public override void InitInstance(ref NexusInstance newInstance)
    {
        base.InitInstance(ref newInstance);
        
        // A new nexus starts unowned with points, so SimUpdate does nothing until RemovePoints is
        // called.
        newInstance.team = EMultiplayerTeam.Loot;
        newInstance._hasPoints = true;
    }

    public override MachineTypeEnum GetInstanceType()
    {
        return MachineTypeEnum.Nexus;
    }

    protected override void CacheUpdateDelegates()
    {
        base.CacheUpdateDelegates();
        // Replaces the base delegate so that each streamed update runs UpdateStreamedVisuals.
        updateStates = UpdateStreamedVisuals;
    }
    
    public static void UpdateStreamedVisuals(ref NexusInstance inst, Span<Matrix4x4> dynamicLocalMatrices,
        ref StreamedMachineData<NexusInstance, NexusDefinition> streamedData, float dt)
    {
        streamedData.RefreshAudioState();
        NexusVisuals.StaticUpdateTeam(ref streamedData, ref inst, dynamicLocalMatrices);
    }
    
    public override void OnBuild(MachineInstanceRef<NexusInstance> instRef, in SaveState.BuildableSaveData saveData)
    {
        base.OnBuild(instRef, saveData);
        instRef.Get().UpdateHUDBeacon();
    }

    public override void OnDeconstruct(ref NexusInstance erasedInstance)
    {
        base.OnDeconstruct(ref erasedInstance);
        
        // The marker is keyed by instanceId cast to int, the same key that RemoveAllInWorldMarkers
        // uses.
        WaypointManager.instance.OnRemoveNexus(erasedInstance.CreateRef<NexusInstance>());
        WaypointManager.instance.RemoveInWorldMarker((int)erasedInstance.commonInfo.instanceId);
    }

    public override MachineInstanceList<NexusInstance, NexusDefinition> GenerateMachineList()
    {
        var list = new NexusMachineList();
        list.Init(this);
        return list;
    }

    public override void SaveStateData(ref NexusInstance inst, ref SaveState.BuildableSaveData saveData)
    {
        base.SaveStateData(ref inst, ref saveData);
        var newData = new NexusSaveData();
        newData.team = inst.team;
        newData.displayName = inst.displayName;
        saveData.stateJson = JsonUtility.ToJson(newData);
    }
    public override void LoadStateData(ref NexusInstance inst, in SaveState.BuildableSaveData saveData)
    {
        base.LoadStateData(ref inst, saveData);
        // If parsing gives null, team and displayName keep the values they had before loading.
        var newData = JsonUtility.FromJson<NexusSaveData>(saveData.stateJson);
        if (newData != null)
        {
            inst.team = newData.team;
            inst.displayName = newData.displayName;
        }
    }
}
