/*
 * Bit mask with one bit per variation, 32 in all, which fills a 32-bit int.
 */
using System;
using UnityEngine;

[Flags]
public enum VariationIndex
{
    //Dictates whether or not a specific variation(bit) should be rendered.
    None = 0,
    /// <summary>
    /// Variation_n is bit n-1; for example, Variation_3 = 1 &lt;&lt; 2 = 4.
    /// </summary>
    Variation_1 = 1 << 0,
    Variation_2 = 1 << 1,
    Variation_3 = 1 << 2,
    Variation_4 = 1 << 3,
    Variation_5 = 1 << 4,
    Variation_6 = 1 << 5,
    Variation_7 = 1 << 6,
    Variation_8 = 1 << 7,
    Variation_9 = 1 << 8,
    Variation_10 = 1 << 9,
    Variation_11 = 1 << 10,
    Variation_12 = 1 << 11,
    Variation_13 = 1 << 12,
    Variation_14 = 1 << 13,
    Variation_15 = 1 << 14,
    Variation_16 = 1 << 15,
    Variation_17 = 1 << 16,
    Variation_18 = 1 << 17,
    Variation_19 = 1 << 18,
    Variation_20 = 1 << 19,
    Variation_21 = 1 << 20,
    Variation_22 = 1 << 21,
    Variation_23 = 1 << 22,
    Variation_24 = 1 << 23,
    Variation_25 = 1 << 24,
    Variation_26 = 1 << 25,
    Variation_27 = 1 << 26,
    Variation_28 = 1 << 27,
    Variation_29 = 1 << 28,
    Variation_30 = 1 << 29,
    Variation_31 = 1 << 30,
    /// <summary>
    /// ~Int32.MaxValue sets only the sign bit, 0x80000000, so this member is negative and equals
    /// int.MinValue.
    /// </summary>
    Variation_32 = ~Int32.MaxValue,
    /// <summary>
    /// ~0 sets all 32 bits, so it equals -1 and contains every variation flag.
    /// </summary>
    Everything = ~0,
}
