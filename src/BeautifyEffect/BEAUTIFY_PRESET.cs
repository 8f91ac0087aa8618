/*
 * Preset strengths are spaced by tens from 10 to 40, plus Custom at 999. No member is 0, so
 * default(BEAUTIFY_PRESET) matches no named value.
 */
using UnityEngine;

namespace BeautifyEffect
{
    public enum BEAUTIFY_PRESET
    {
        Soft = 10,
        Medium = 20,
        Strong = 30,
        Exaggerated = 40,
        Custom = 999
    }
}
