/*
 * Instance list for transit cables. Destroying a cable also erases its track mesh.
 */
using Mirror;
using UnityEngine;
using UnityEngine.AI;

public class MonorailRailMachineList : MachineInstanceList<TransitCableInstance, TransitCableDefinition>
{
    public override void Destroy(int index, uint instance, bool showEraseAnimation = true)
    {
        base.Destroy(index, instance, showEraseAnimation);
        // The track mesh is looked up by the same instance id. Nothing happens if that cable never
        // got a mesh.
        MonorailTrackMeshManager.instance.EraseForInstance(instance);
    }
}
