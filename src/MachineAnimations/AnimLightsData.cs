/*
 * Drives a light proxy's intensity, range and colour from curves sampled at the normalized cycle
 * position, which the base class advances in RunAnim. Intensity is additionally scaled by the
 * ramp-up or wind-down factor; range and colour are not. Reset decides which curves are active
 * before base state is reset, so it must run before refreshing.
 */
using System;
using UnityEngine;

namespace MachineAnimations
{
    [System.Serializable]
    public class AnimLightsData : BaseAnimData, IAnimImplementation
    {
        public int lightIndex;

        [SerializeField]
        protected AnimationCurve intensityCurve;
        [SerializeField]
        protected AnimationCurve rangeCurve;
        [SerializeField]
        protected bool toggleLightOff;
        [SerializeField]
        protected AnimationCurve redCurve;
        [SerializeField]
        protected AnimationCurve greenCurve;
        [SerializeField]
        protected AnimationCurve blueCurve;

        [SerializeField]
        protected float baseIntensity;
        [SerializeField]
        protected float baseRange;

        bool hasRangeCurve;
        bool hasIntensityCurve;
        CurveAxes colorCurves;

        public override void CheckIsValid()
        {
            isValid = true;
        }
        public override void Reset(ref float[] floatData, ref bool[] boolData, bool isOn = false)
        {
            // Intensity and range count as active with a single key, but a colour channel needs at
            // least two keys. A one-key colour curve is therefore ignored.
            hasRangeCurve = rangeCurve.keys.Length > 0;
            hasIntensityCurve = intensityCurve.keys.Length > 0;
            colorCurves = CurveAxes.NONE;
            if (redCurve.keys.Length > 1)
                colorCurves |= CurveAxes.X;
            if (greenCurve.keys.Length > 1)
                colorCurves |= CurveAxes.Y;
            if (blueCurve.keys.Length > 1)
                colorCurves |= CurveAxes.Z;

            base.Reset(ref floatData, ref boolData, isOn);
        }

        //Update local, non-main-thread runtime state.  This could the accumulation of the product of time and a scalar.
        public void RunAnim(float dt, bool isOn, ref float[] floatData, ref bool[] boolData)
        {
            UpdateCycles(dt, isOn, ref floatData, ref boolData);
        }


        //Update main-thread state that don't need to be updated in the job.
        public void RefreshAnim(ref float[] floatData, ref bool[] boolData)
        {
            float cycleTime, timeSincWindup;
            bool isRampedUp;
            GetValues(in floatData, in boolData, out cycleTime, out timeSincWindup, out isRampedUp);

            float cyclePos = cycleTime / this.cycleTime;
            if (loop == LoopType.PingPong)
            {
                if (cycleTime > this.cycleTime)
                {
                    cyclePos = (2.0f * this.cycleTime) - cycleTime;

                    cyclePos = cyclePos / this.cycleTime;
                }
            }

            float rampedPos = timeSincWindup / (isRampedUp ? this.rampUpDuration : this.windDownDuration);
            if (isRampedUp)
                rampedPos = 1.0f - rampedPos;
        }

        public void RefreshAnim(ref MachineLightProxy[] lightProxies, ref float[] floatData, ref bool[] boolData)
        {
            // Binds to the array slot by reference, so the writes below update
            // lightProxies[lightIndex] itself.
            ref MachineLightProxy proxy = ref lightProxies[lightIndex];

            float cycleTime, timeSincWindup;
            bool isRampedUp;
            GetValues(in floatData, in boolData, out cycleTime, out timeSincWindup, out isRampedUp);

            // Elapsed time is divided by the cycle length. In ping-pong mode, time past one cycle
            // is mirrored: with a cycle of 2 and an elapsed time of 3, 4 - 3 = 1, giving 0.5.
            float cyclePos = cycleTime / this.cycleTime;
            if (loop == LoopType.PingPong)
            {
                if (cycleTime > this.cycleTime)
                {
                    cyclePos = (2.0f * this.cycleTime) - cycleTime;

                    cyclePos = cyclePos / this.cycleTime;
                }
            }

            // While ramping up, the factor is 1 minus the elapsed fraction; otherwise it is the
            // fraction itself. For example, 0.5 s into a 2 s ramp-up gives 0.75.
            float rampedPos = timeSincWindup / (isRampedUp ? this.rampUpDuration : this.windDownDuration);
            if (isRampedUp)
                rampedPos = 1.0f - rampedPos;

            // Only intensity is multiplied by the ramp factor; range follows its curve directly.
            if (hasIntensityCurve)
                proxy.intensity = baseIntensity * intensityCurve.Evaluate(cyclePos) * rampedPos;
            if (hasRangeCurve)
                proxy.range = baseRange * rangeCurve.Evaluate(cyclePos);

            if (colorCurves != CurveAxes.NONE)
            {
                // When all three channels are animated, the colour restarts from white, which also
                // sets alpha to 1. Otherwise the existing colour is kept and only the animated
                // channels are overwritten.
                proxy.color = (colorCurves == (CurveAxes.X | CurveAxes.Y | CurveAxes.Z)) ? Color.white : proxy.color;
                if ((colorCurves & CurveAxes.X) != 0)
                    proxy.color.r = redCurve.Evaluate(cyclePos);
                if ((colorCurves & CurveAxes.Y) != 0)
                    proxy.color.g = greenCurve.Evaluate(cyclePos);
                if ((colorCurves & CurveAxes.Z) != 0)
                    proxy.color.b = blueCurve.Evaluate(cyclePos);
            }
        }
    }
}
