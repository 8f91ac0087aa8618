/*
 * Instance list for transit depot instances and depot definitions, adding nothing to the base
 * list.
 */
using Mirror;
using UnityEngine;
using UnityEngine.AI;

public class MonorailDepotMachineList : MachineInstanceList<TransitDepotInstance, TransitDepotDefinition>
{
    
}
