/*
 * Player actions Walk, Run, PickaxeImpact, JumpTakeOff, JumpLand and Break, numbered 0 to 5.
 */
using Rewired;
using System.Runtime.CompilerServices;
using UnityEngine;

public enum PlayerAction
{
    Walk,
    Run,
    PickaxeImpact,
    JumpTakeOff,
    JumpLand,
    Break
}
