/*
 * Base for networked build messages: it carries the machine type and, on a client, passes itself
 * to the local player's builder.
 */
using System;
using Mirror;
using MessagePack;
using UnityEngine;

[Serializable]
public abstract class NetworkBuildInfo : NetworkActionInfo
{
    public abstract NetworkBuildInfo Clone();

    public virtual BuilderInfo.BuilderType builderType
    {
        get;
    }

    public int machineType;

    public override void ProcessOnClient() 
    {
        Player.instance.builder.BuildFromNetworkData(this, true);
    }
}
