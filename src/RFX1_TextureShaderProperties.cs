/*
 * Eight texture property names, from _MainTex at 0 to _EmissionTex at 7.
 */
using UnityEngine;

public enum RFX1_TextureShaderProperties
{
    _MainTex,
    _DistortTex,
    _Mask,
    _Cutout,
    _CutoutTex,
    _Bump,
    _BumpTex,
    _EmissionTex
}
