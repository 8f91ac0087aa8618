/*
 * Validates nexus actions on the host. A request fails with a failure message unless the machine
 * ID resolves, verifies and is a nexus. Team changes are also refused once a multiplayer game is
 * in progress. A SetTeam request is applied to the host's nexus here. Every accepted request, of
 * any action type, is then relayed to clients as SetNexusTeamInfo.
 */
using Mirror;

public class SetNexusTeamAction : NetworkAction
{
    public SetNexusTeamInfo info;

    public override NetworkActionInfo GetInfo()
    {
        return info;
    }

    public SetNexusTeamAction() : base(NetworkActionType.SetNexusTeam) {}

    public override bool ProcessOnHost(NetworkConnectionToClient sender)
    {
        bool success = true;

        if (!MachineManager.instance.GetRefFromId(info.machineID, out IMachineInstanceRef instanceRef)
            || !instanceRef.Verify()
            || instanceRef.typeIndex != MachineTypeEnum.Nexus)
        {
            NetworkMessageRelay.instance.SendFailure(sender, actionID);
            return false;
        }

        // Only SetTeam is blocked during a game; other action types still pass.
        if (MultiplayerGameState.instance.IsInGame && info.nexusActionType == ENexusActionType.SetTeam)
        {
            UnityEngine.Debug.LogWarning("Can't change nexus type once a game has started!");
            NetworkMessageRelay.instance.SendFailure(sender, actionID);
            return false;
        }

        // Other action types are not applied on the host here; they are only relayed.
        if (info.nexusActionType == ENexusActionType.SetTeam)
        {
            ref NexusInstance nexus = ref instanceRef.Cast<NexusInstance>().Get();
            nexus.SetTeam(info.team);
        }

        NetworkMessageRelay.instance.SetNexusTeam(info);

        return success;
    }
}
