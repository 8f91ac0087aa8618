/*
 * Base for build messages that place several machines, with their machine ids and a count to
 * build.
 */
using System;
using System.Collections.Generic;
using Mirror;
using MessagePack;
using UnityEngine;

[Serializable]
public abstract class MultiBuildInfo : NetworkBuildInfo
{
    public abstract int GetQuantityToBuild();

    public List<uint> machineIds;
}
