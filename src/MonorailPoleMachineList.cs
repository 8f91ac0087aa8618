/*
 * Instance list for transit poles. It enables only the one baked collider that matches each pole's
 * height.
 */
using System;
using FluffyUnderware.Curvy.Generator.Modules;
using FluffyUnderware.Curvy;
using FluffyUnderware.DevTools;
using FluffyUnderware.Curvy.Generator;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using Mirror;
using PropStreaming;

public class MonorailPoleMachineList : MachineInstanceList<TransitPoleInstance, TransitPoleDefinition>
{
    public int minHeight;

    protected override void AddCollider(int addedColliderIndex, Span<Matrix4x4> worldMatrices)
    {
        var allowedColliderData = new NativeList<bool>(Allocator.TempJob);
        int numColliders = myArray[addedColliderIndex]._myDef.bakedData.colliderData.Length;

        // Height is counted from minHeight, so collider index i belongs to height minHeight + i.
        // For example, with minHeight 2 and myHeight 4 only collider 2 is allowed. A height
        // outside the baked range enables none.
        int instanceHeight = myArray[addedColliderIndex].myHeight - minHeight;
        for (int i = 0; i < numColliders; ++i)
        {
            bool allowed = instanceHeight == i;
            allowedColliderData.Add(in allowed);
        }

        MachineColliderManager.AddCollider(addedColliderIndex, ref myArray, ref visualsList, ref visualsIndexMapping, allowedColliderData, true, worldMatrices);
    }
}
