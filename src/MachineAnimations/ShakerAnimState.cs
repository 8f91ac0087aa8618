using UnityEngine;

namespace MachineAnimations
{
    /// <summary>
    /// These values can describe an animation state.
    /// </summary>
    /// <remarks>
    /// We can't store a reference to a class because of the requirements of Unity's job system.
    /// </remarks>
    public struct ShakerAnimState
    {
        public const int NUM_FLOATS = 1;
        public const int NUM_BOOLS = 2;

        public float curCyclePos;
        public bool wasOn;
        public bool needsRefresh;


        /// <summary>
        /// needsRefresh starts true so the first refresh runs even before any change.
        /// </summary>
        public static void Reset(ref float[] floatData, ref bool[] boolData, in int floatIndex, in int boolIndex)
        {
            floatData[floatIndex] = 0.0f;
            boolData[boolIndex] = false;
            boolData[boolIndex + 1] = true;
        }
    }
}
