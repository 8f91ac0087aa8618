/*
 * Byte-sized flags over material, audio, anims and FX; All combines the four bits as 15.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

[Flags]
public enum MachineIsOnState : byte
{
    None = 0,
    Material = 1,
    Audio = 2,
    Anims = 4,
    FX = 8,
    All = Material | Audio | Anims | FX,
}
