/*
 * A PlayerTriggerZone variant whose processLocally property always returns true.
 */
using UnityEngine;
using FMOD.Studio;
using FMODUnity;
using System.Runtime.CompilerServices;

public class LocalPlayerTriggerZone : PlayerTriggerZone
{
    public override bool processLocally => true;
}
