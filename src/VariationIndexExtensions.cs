/*
 * Maps a VariationIndex value to a zero-based slot number for variations 1 to 32, and gives -1 for
 * None, Everything and any other value.
 */
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using UnityEngine;

public static class VariationIndexExtensions
{
    /// <summary>
    /// Converts the bitfield index to a singular index. -1 means all indexes.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [MustUseReturnValue]
    public static int ToSingleIndex(this VariationIndex index)
    {
        // Variation_N returns N - 1, so Variation_17 gives 16 and Variation_32 gives 31. The
        // Variation_32 arm sits among the lower entries but follows the same rule. None,
        // Everything and any value not named here all return -1, so a caller cannot tell those
        // cases apart from the result alone.
        return index switch
        {
            VariationIndex.None => -1,
            VariationIndex.Variation_1 => 0,
            VariationIndex.Variation_2 => 1,
            VariationIndex.Variation_3 => 2,
            VariationIndex.Variation_4 => 3,
            VariationIndex.Variation_5 => 4,
            VariationIndex.Variation_6 => 5,
            VariationIndex.Variation_7 => 6,
            VariationIndex.Variation_8 => 7,
            VariationIndex.Variation_9 => 8,
            VariationIndex.Variation_10 => 9,
            VariationIndex.Variation_11 => 10,
            VariationIndex.Variation_12 => 11,
            VariationIndex.Variation_13 => 12,
            VariationIndex.Variation_14 => 13,
            VariationIndex.Variation_15 => 14,
            VariationIndex.Variation_16 => 15,
            VariationIndex.Variation_32 => 31,
            VariationIndex.Variation_17 => 16,
            VariationIndex.Variation_18 => 17,
            VariationIndex.Variation_19 => 18,
            VariationIndex.Variation_20 => 19,
            VariationIndex.Variation_21 => 20,
            VariationIndex.Variation_22 => 21,
            VariationIndex.Variation_23 => 22,
            VariationIndex.Variation_24 => 23,
            VariationIndex.Variation_25 => 24,
            VariationIndex.Variation_26 => 25,
            VariationIndex.Variation_27 => 26,
            VariationIndex.Variation_28 => 27,
            VariationIndex.Variation_29 => 28,
            VariationIndex.Variation_30 => 29,
            VariationIndex.Variation_31 => 30,
            VariationIndex.Everything => -1,
            _ => -1
        };
    }
}
