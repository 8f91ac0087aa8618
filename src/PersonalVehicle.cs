/*
 * Equipment type with no per-frame behaviour; its OnUpdate is empty.
 */
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;

public class PersonalVehicle : Equipment
{
    protected override void OnUpdate()
    {
    }
}
