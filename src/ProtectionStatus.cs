/*
 * Four protection flags on separate bits that combine with OR; None is zero.
 */
using System;

[Flags]
public enum ProtectionStatus
{
    None = 0,
    Protected = 1 << 0,
    RestrictedInventory = 1 << 1,
    FixedRecipeSettings = 1 << 2,
    NoMassCollect = 1 << 3
}
