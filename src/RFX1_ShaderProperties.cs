/*
 * Members are spelled like shader property names, such as _TintColor, and enum ToString() returns
 * that exact text.
 */
using UnityEngine;

public enum RFX1_ShaderProperties
{
    _TintColor,
    _Cutoff,
    _Color,
    _EmissionColor,
    _MaskPow,
    _Cutout,
    _Speed,
    _BumpAmt,
    _AlphaPow,
    _Distortion,
    _MainColor,
    _CutoutAlphaMul,
}
