/*
 * Network action that sets whether a memory tree can build. The host applies it locally, relays it
 * to clients, and always reports success.
 */
using Mirror;
using UnityEngine;

public class MemoryTreeCanBuildAction : NetworkAction
{
    public MemoryTreeCanBuildInfo info;

    public MemoryTreeCanBuildAction() : base(NetworkActionType.MemoryTreeCanBuild) { }

    public override NetworkActionInfo GetInfo() => info;

    public override bool ProcessOnHost(NetworkConnectionToClient sender)
    {
        info.ProcessOnClient();
        NetworkMessageRelay.instance.MemoryTreeCanBuildAction(info);

        return true;
    }
}
