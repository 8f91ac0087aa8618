/*
 * Holds hologram material settings as assets. HologramMaterialSet has, for each display state
 * (default, invalid, deconstruct, out of inventory, build effect), a hide flag, a hologram
 * material and a depth-mask material. HologramMaterialListSet stores material arrays and hide
 * flags for those same states, next to an array of sets. Its EqualsCheck tells callers whether
 * that stored array of sets matches a given one.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Serialization;

public class HologramMaterialListSet : ScriptableObject
{
    /// <summary>
    /// Read-only in the inspector; this is the array EqualsCheck compares against.
    /// </summary>
    [ReadOnly] public HologramMaterialSet[] materialSets;

    [Space(10)]
    [ReadOnly] public bool hideOnDefault;
    [ReadOnly] public Material[] defaultMaterialList;

    [Space(10)]
    [ReadOnly] public bool hideOnInvalid;
    [ReadOnly] public Material[] invalidMaterialList;

    [Space(10)]
    [ReadOnly] public bool hideOnDeconstruct;
    [ReadOnly] public Material[] deconstructMaterialList;

    [Space(10)]
    [ReadOnly] public bool hideOnOutOfInventory;
    [ReadOnly] public Material[] outOfInventoryMaterialList;

    [Space(10)]
    [ReadOnly] public bool hideOnBuildEffect;
    [ReadOnly] public Material[] buildEffectMaterialList;

    [Space(10)]
    [ReadOnly] public bool[] useDynamicEmission;

    // Check for equality
    public bool EqualsCheck(HologramMaterialSet[] other)
    {
        // Equal only when both arrays have the same length and the same object at each position,
        // so order matters.
        if (materialSets.Length == other.Length)
        {
            for (int i = 0; i < materialSets.Length; i++)
            {
                // For these UnityEngine.Object types the operator compares object identity, not
                // the materials inside.
                if (materialSets[i] != other[i])
                {
                    return false;
                }
            }
            return true;
        }
        else
        {
            return false;
        }
    }
}

[CreateAssetMenu(fileName = "Hologram Material Set", menuName = "Holograms/Material Set")]
public class HologramMaterialSet : ScriptableObject
{
    public bool useDepthMasks;

    public bool hideOnDefault;
    /// <summary>
    /// HideIf only hides the field in the inspector while the flag is set; the value is still
    /// serialized.
    /// </summary>
    [HideIf("hideOnDefault")] public Material defaultHologram;
    [HideIf("hideOnDefault")] public Material defaultHologramDepthMask;

    [Space(10)]
    public bool hideOnInvalid;
    [HideIf("hideOnInvalid")] public Material invalidHologram;
    [HideIf("hideOnInvalid")] public Material invalidHologramDepthMask;

    [Space(10)]
    public bool hideOnDeconstruct;
    [HideIf("hideOnDeconstruct")] public Material deconstructHologram;
    [HideIf("hideOnDeconstruct")] public Material deconstructHologramDepthMask;

    [Space(10)]
    public bool hideOnOutOfInventory;
    [HideIf("hideOnOutOfInventory")] public Material outOfInventoryHologram;
    [HideIf("hideOnOutOfInventory")] public Material outOfInventoryHologramDepthMask;

    [Space(10)]
    public bool hideOnBuildEffect;
    [HideIf("hideOnBuildEffect")] public Material buildEffectHologram;
    [HideIf("hideOnBuildEffect")] public Material buildEffectHologramDepthMask;
    /// <summary>
    /// A third material that only this state has.
    /// </summary>
    [HideIf("hideOnBuildEffect")] public Material buildEffect;

    [Space(10)]
    public bool useDynamicEmission;
}
