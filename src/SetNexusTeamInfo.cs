/*
 * Client side of nexus actions. ProcessOnClient repeats the host's lookup, verification and
 * nexus-type checks. It then sets the team or spawns points now, depending on nexusActionType. A
 * machine that fails any check is ignored, and any other action type does nothing.
 */
using System;
using UnityEngine;

[Serializable]
public class SetNexusTeamInfo : NetworkActionInfo
{
    public uint machineID;
    public ENexusActionType nexusActionType;
    public EMultiplayerTeam team;

    public override void ProcessOnClient()
    {
        if (MachineManager.instance.GetRefFromId(machineID, out IMachineInstanceRef instanceRef)
            && instanceRef.Verify()
            && instanceRef.typeIndex == MachineTypeEnum.Nexus)
        {
            // The ref local makes SetTeam and SpawnPointsNow act on the instance that Get returns
            // by reference, not on a copy.
            ref NexusInstance nexus = ref instanceRef.Cast<NexusInstance>().Get();

            switch (nexusActionType)
            {
                case ENexusActionType.SetTeam:
                    nexus.SetTeam(team);
                    break;
                case ENexusActionType.SpawnPoints:
                    nexus.SpawnPointsNow();
                    break;
            }
        }
    }

    public override string ToString()
    {
        return $"{base.ToString()} SetNexusTeamInfo: tick: {tick}, machineID: {machineID}, team: {team}";
    }
}
