/*
 * Random flicker for a light: it jitters the light's transform position and adds an offset to the
 * proxy's intensity. RunAnim only advances the cycle position and the fade time; RefreshAnim picks
 * new random targets and writes the position and intensity. All state lives in private fields, and
 * Reset must run first so the transform and random seed are set. When switched off, the last
 * offset and intensity fade out over a transition scaled by frequency.
 */
using System;
using UnityEngine;

namespace MachineAnimations
{
    /// <summary>
    /// These values can describe an animation state.
    /// </summary>
    /// <remarks>
    /// We can't store a reference to a class because of the requirements of Unity's job system.
    /// </remarks>
    [Obsolete]
    public struct FlickerAnimState
    {
        /// <summary>
        /// Slot counts that SetupCounts reserves in the shared float and bool arrays for each
        /// flicker animator.
        /// </summary>
        public const int NUM_FLOATS = 2;
        public const int NUM_BOOLS = 1;

        public float curCyclePos;
        public float curTransitionTime;
        public bool wasOn;

        /// <summary>
        /// The start position is a fraction of the cycle time. For example, 0.25 with a cycle time
        /// of 4 gives 1.0.
        /// </summary>
        public void Reset(float initialCyclePos = 0.0f, float cycleTime = 0.0f)
        {
            curCyclePos = initialCyclePos * cycleTime;
            wasOn = false;
            curTransitionTime = 0.0f;
        }
    }

    [Obsolete]
    [System.Serializable]
    public class AnimLightFlickerData : IAnimImplementation
    {
        //Components that will be affected by the animation.
        public Light light;
        public int lightIndex;
        [System.NonSerialized]
        public MachineLightProxy proxy;

        //Runtime state.
        //Set up indexes in the arrays that will store dynamic state for this animator.
        [HideInInspector]
        public int floatIndex;
        [HideInInspector]
        public int boolIndex;
        Transform xfm;

        //Configuration

        [HideInInspector, Min(0)]
        public int randomSeed;
        public Vector3 positionStart;

        [Min(0.0f)]
        public float intensityRange = 0.1f;
        [Min(0.0f)]
        public float moveRange = 0.1f;
        [Min(0.000001f)]
        public float frequency = 0.1f;

        private float curTargetIntensity; //The next randomly generated intensity
        private float prevIntensity; //The last randomly generated intensity

        private Vector3 curTargetOffset; //The next randomly generated position offset
        private Vector3 prevOffset; //The last randomly generated position offset

        //These should be set to true if any animators have a translation modifier
        public CurveAxes hasTranslationModifier; 
        /// <summary>
        /// When set, the flicker adds onto the intensity already in the proxy instead of onto
        /// baseIntensity. This lets another animator set the base value.
        /// </summary>
        public bool hasOtherIntensityModifier;

        public float baseIntensity;

        //State
        private float curCyclePos;
        private float curTransitionTime;
        private bool wasOn;
        int curRandomVal;

        protected bool isValid;
        public bool IsValid()
        {
            return isValid;
        }
        public void CheckIsValid()
        {
            isValid = true;
        }

        /// <summary>
        /// Hands out the next free slot indices and advances both counters. An invalid animator
        /// reserves nothing.
        /// </summary>
        public void SetupCounts(ref int floatCount, ref int boolCount)
        {
            if (!IsValid())
                return;
            floatIndex = floatCount; floatCount += FlickerAnimState.NUM_FLOATS;
            boolIndex = boolCount; boolCount += FlickerAnimState.NUM_BOOLS;
        }

        /// <summary>
        /// Takes the transform from the assigned light and restarts the random sequence from
        /// randomSeed, so a given seed repeats the same flicker.
        /// </summary>
        public void Reset(ref float[] floatData, ref bool[] boolData, bool isOn = false)
        {
            CheckIsValid();

            if (light != null)
                xfm = light.transform;

            curTargetIntensity = prevIntensity = 0.0f;
            curTargetOffset = prevOffset = Vector3.zero;
            wasOn = false;
            curRandomVal = randomSeed;

            // A cycle position of 1 makes the next RefreshAnim start a new cycle from the zeroed
            // previous values.
            curCyclePos = 1.0f;
        }

        //Update local, non-main-thread runtime state.  This could the accumulation of the product of time and a scalar.
        public void RunAnim(float dt, bool isOn, ref float[] floatData, ref bool[] boolData)
        {
            // On switching off, the fade starts at 1 only if a cycle is partway through. On
            // switching on before the fade has fallen below 0.5, the targets are zeroed and a
            // fresh cycle is forced.
            if (wasOn != isOn)
            {
                wasOn = isOn;
                if (!isOn)
                    curTransitionTime = curCyclePos >= 1.0f ? 0.0f : 1.0f;
                if (isOn && curTransitionTime < 0.5f)
                {
                    curTargetOffset = Vector3.zero;
                    curTargetIntensity = 0.0f;
                    curCyclePos = 1.0f;
                }
            }

            if (isOn)
            {
                curCyclePos += frequency * dt;
                // Capping at 3 means RefreshAnim never has more than two whole cycles to consume.
                // For example, 3.4 becomes 2.4.
                while (curCyclePos > 3.0f)
                {
                    curCyclePos -= 1.0f;
                }
            }
            else
            {
                curTransitionTime -= frequency * dt;
            }
        }

        /// <summary>
        /// Returns the current state scaled into 0 to 1, then steps a 13-bit congruential sequence.
        /// For example, a state of 0 returns 0 and moves to 4153, which next returns about 0.507.
        /// </summary>
        float GetNextRandomValue()
        {
            float value = curRandomVal / 8191f;
            curRandomVal = ((curRandomVal * 97) + 4153) & 8191;
            return value;
        }

        void FindNewValue(ref Vector3 offset, ref float intensity)
        {
            offset.x = GetNextRandomValue() - 0.5f;
            offset.y = GetNextRandomValue() - 0.5f;
            offset.z = GetNextRandomValue() - 0.5f;
            offset = offset.normalized;
            // Direction comes from three centred random values normalized, and length comes from
            // the cube root of a fourth times moveRange. Intensity comes from a fifth, spread over
            // plus or minus half of intensityRange.
            offset = offset * (Mathf.Pow(GetNextRandomValue(), (1.0f / 3.0f)) * moveRange);
            intensity = (GetNextRandomValue() - 0.5f) * intensityRange;
        }

        //Update main-thread state that don't need to be updated in the job.
        public void RefreshAnim(ref float[] floatData, ref bool[] boolData)
        {
            // For a position of 1.4, the old target becomes the previous value, a new target is
            // drawn, and the position becomes 0.4. For 2.3, a fresh previous value and a new
            // target are both drawn, and the position becomes 0.3.
            if (curCyclePos >= 1.0f)
            {
                if (curCyclePos >= 2.0f)
                {
                    FindNewValue(ref prevOffset, ref prevIntensity);
                    curCyclePos -= 1.0f;
                }
                else
                {
                    prevIntensity = curTargetIntensity;
                    prevOffset = curTargetOffset;
                }

                FindNewValue(ref curTargetOffset, ref curTargetIntensity);
                curCyclePos -= 1.0f;
            }

            Vector3 transformOffset;
            // Flagged axes keep the transform's current local position, set by other animators.
            // Unflagged axes reset to positionStart before the offset is added.
            if (hasTranslationModifier == CurveAxes.NONE)
                transformOffset = positionStart;
            else
            {
                transformOffset = xfm.localPosition;
                if ((hasTranslationModifier & CurveAxes.X) != CurveAxes.X)
                    transformOffset.x = positionStart.x;
                if ((hasTranslationModifier & CurveAxes.Y) != CurveAxes.Y)
                    transformOffset.y = positionStart.y;
                if ((hasTranslationModifier & CurveAxes.Z) != CurveAxes.Z)
                    transformOffset.z = positionStart.z;
            }

            if (wasOn)
            {
                xfm.localPosition = transformOffset + WELVEREL_Utils.LerpClamped(prevOffset, curTargetOffset, curCyclePos);
                proxy.intensity = (hasOtherIntensityModifier ? proxy.intensity : baseIntensity) + Mathf.Lerp(prevIntensity, curTargetIntensity, curCyclePos);
            }
            else if (!wasOn && curTransitionTime <= 0.0f)
            {
                xfm.localPosition = transformOffset;
                proxy.intensity = hasOtherIntensityModifier ? proxy.intensity : baseIntensity;
            }
            else
            {
                // Fade-out: the frozen blend between the previous and target values is scaled by
                // the remaining transition time, which falls from 1 toward 0.
                Vector3 newOffset = WELVEREL_Utils.LerpClamped(prevOffset, curTargetOffset, curCyclePos);
                newOffset = WELVEREL_Utils.Multiply(newOffset, curTransitionTime);
                xfm.localPosition = transformOffset + newOffset;

                float newIntesnity = Mathf.Lerp(prevIntensity, curTargetIntensity, curCyclePos);
                newIntesnity = Mathf.Lerp(0.0f, newIntesnity, curTransitionTime);
                proxy.intensity = (hasOtherIntensityModifier ? proxy.intensity : baseIntensity) + newIntesnity;
            }
        }
    }
}
