/*
 * Holds the per-nexus state: owning team, display name and a points refill timer used while the
 * nexus is unowned. RemovePoints takes the points away, and SimUpdate refills them only for Loot
 * nexuses; on the host the respawn is sent as a network action. NetworkAction_SetTeam refuses
 * changes during an active game and otherwise sends a SetNexusTeamAction. SetTeam applies a team
 * locally and refreshes the indicator kept by NexusMachineList.
 */
using System;
using FMOD.Studio;
using UnityEngine;

public struct NexusInstance : IMachineInstance<NexusInstance, NexusDefinition>
{
    public GridInfo gridInfo;
    public PowerInfo powerInfo;
    
    #region Definition stuff
    public CommonMachineInfo commonInfo;
    #endregion
    
    public NexusDefinition myDef { 
        get { return _myDef; } 
        set { _myDef = value; } 
    }
    public FunctionContainerForMachineInstance<NexusInstance> funcStruct { get { return _myDef.funcContainer; } }
    public ref CommonMachineInfo GetCommonInfoRef(ref NexusInstance inst) { return ref inst.commonInfo; }
    public ref GridInfo GetGridInfoRef(ref NexusInstance inst) { return ref inst.gridInfo; }
    public ref PowerInfo GetPowerInfoRef(ref NexusInstance inst) { return ref inst.powerInfo; }
    public GridInfo GetMyGridInfo() { return gridInfo; }
    public void SetMyGridInfo(GridInfo newGridInfo) { gridInfo = newGridInfo; }
    public int numInventories { get { return commonInfo.inventories.Length; } }
    
    public float curEfficiency { get { return funcStruct.getCurEfficiency(ref this); } }

    public void SetGameObjReference(GameObject obj) { commonInfo.refGameObj = obj; }
    
    public NexusDefinition _myDef;

    public EMultiplayerTeam team;
    public string displayName;
    public bool _hasPoints;

    private float _pointsTimer;
    private float _pointsRefillDuration;
    
    private const string ERROR_SET_TEAM_DURING_GAME = "Nexus locked during an active game";

    public void DEBUG_CycleThroughTeams()
    {
        // Steps to the next enum value by its short value, modulo the number of values, so with N
        // values the value N-1 wraps to 0. The change goes through the networked path, so it is
        // refused during a game.
        var nextTeam = (EMultiplayerTeam)(((short)team + 1) % Enum.GetValues(typeof(EMultiplayerTeam)).Length);
        NetworkAction_SetTeam(nextTeam);
    }

    /// <summary>
    /// Fraction of the refill that has elapsed: 0 right after RemovePoints and 1 once SimUpdate
    /// clamps the timer.
    /// </summary>
    public float NormalisedPointsTimer => _pointsTimer / _pointsRefillDuration;
    
    /// <summary>
    /// Copies the nexus fields, then the definition, common, grid and power info through
    /// CommonMachineInfo.
    /// </summary>
    public void CopyFrom(in NexusInstance src)
    {
        team = src.team;
        displayName = src.displayName;
        _hasPoints = src._hasPoints;
        _pointsTimer = src._pointsTimer;
        _pointsRefillDuration = src._pointsRefillDuration;

        CommonMachineInfo.CopyBasicInfoFrom(
            ref this._myDef, ref this.commonInfo, ref this.gridInfo, ref this.powerInfo, 
            in src._myDef, in src.commonInfo, in src.gridInfo, in src.powerInfo
        );
    }
    
    /// <summary>
    /// Refills only while the points are gone and the team is Loot. E.g. after RemovePoints(10)
    /// with dt 0.5, the timer reaches 10 on the twentieth call, is clamped and the points spawn;
    /// after that, _hasPoints makes later calls return early.
    /// </summary>
    public void SimUpdate(float dt)
    {
        if (_hasPoints)
        {
            return;
        }

        if (team != EMultiplayerTeam.Loot)
        {
            return;
        }

        _pointsTimer += dt;
        if (_pointsTimer >= _pointsRefillDuration)
        {
            _pointsTimer = _pointsRefillDuration;
            SpawnPointsNow();
        }
    }

    public void SetTeam(EMultiplayerTeam teamType)
    {
        team = teamType;
        UpdateHUDBeacon();
        
        // myMachineList must be a NexusMachineList, which NexusDefinition.GenerateMachineList
        // creates.
        var nexusMachineList = (NexusMachineList)myDef.myMachineList;
        nexusMachineList.UpdateNexusTeamIcon(commonInfo.index);
    }

    public void RemovePoints(float respawnDelay)
    {
        _hasPoints = false;
        _pointsTimer = 0.0f;
        _pointsRefillDuration = respawnDelay;
    }

    /// <summary>
    /// Sets the flag locally on every peer, but only the host broadcasts the spawn.
    /// </summary>
    public void SpawnPointsNow()
    {
        _hasPoints = true;

        if (GameState.instance.isHost)
        {
            NetworkAction_SpawnPoints();
        }
    }

    public void GetSpawn(out Vector3 position, out Quaternion rotation)
    {
        position = gridInfo.BottomCenter;
        rotation = gridInfo.Rotation;
    }

    public void UpdateHUDBeacon()
    {
    }

    public static void RemoveAllInWorldMarkers()
    {
        var machineList = MachineManager.instance.GetMachineList(MachineTypeEnum.Nexus);
        var count = machineList.GetCurrentArrayCount();
        for (int i = 0; i < count; i++)
        {
            // Skips unused slots in the list's array.
            if (machineList.IsValidIndex(i))
            {
                WaypointManager.instance.RemoveInWorldMarker((int)machineList.GetCommonInfo(i).instanceId);
            }
        }
    }
    
    #region Networking
    public void NetworkAction_SetTeam(EMultiplayerTeam team)
    {
        // While a game runs, shows a translated log message and stops. Otherwise the team is not
        // set here but sent as a network action.
        if (MultiplayerGameState.instance.IsInGame)
        {
            UIManager.instance.systemLog.FlashMessage(ERROR_SET_TEAM_DURING_GAME.TranslateString());
            return;
        }
        
        var info = GetInfo(ENexusActionType.SetTeam);
        info.team = team;

        var action = new SetNexusTeamAction { info = info };
        NetworkMessageRelay.instance.SendNetworkAction(action);
    }
    public void NetworkAction_SpawnPoints()
    {
        var info = GetInfo(ENexusActionType.SpawnPoints);

        // Spawning points reuses the team action type and is told apart by nexusActionType.
        var action = new SetNexusTeamAction { info = info };
        NetworkMessageRelay.instance.SendNetworkAction(action);
    }
    
    private SetNexusTeamInfo GetInfo(ENexusActionType nexusActionType)
    {
        var info = new SetNexusTeamInfo();
        info.machineID = commonInfo.instanceId;
        info.nexusActionType = nexusActionType;

        return info;
    }
    
    #endregion
}
