/*
 * Animates per-instance shader values held in a single Vector4. The base class advances cycle time
 * in RunAnim, and RefreshAnimRuntime evaluates each property curve at that time. Each entry writes
 * its curve value into one chosen component of the vector, and nothing else changes it here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

namespace MachineAnimations
{
    [System.Serializable]
    public class AnimMaterialData : BaseAnimData, IAnimImplementation
    {
        /// <summary>
        /// One animated float: a curve and the Vector4 component it writes to.
        /// </summary>
        [Serializable]
        public class ShaderFloatPropAnim
        {
            public enum GPUITargetValue
            {
                x,
                y,
                z,
                w,
            }

            [Tooltip("The name of the property preceded by an \"_\", e.g. \"_Progress\"")]
            public string propName;

            public GPUITargetValue overrideGpuiTargetValue;

            public AnimationCurve curve;

            /// <summary>
            /// Writes the curve value only to the selected component, leaving the other three as
            /// they were.
            /// </summary>
            public void Refresh(ref Vector4 gpuiVariationProps, float cyclePos)
            {
                switch (overrideGpuiTargetValue)
                {
                    case GPUITargetValue.x:
                        gpuiVariationProps.x = curve.Evaluate(cyclePos);
                        break;
                    case GPUITargetValue.y:
                        gpuiVariationProps.y = curve.Evaluate(cyclePos);
                        break;
                    case GPUITargetValue.z:
                        gpuiVariationProps.z = curve.Evaluate(cyclePos);
                        break;
                    case GPUITargetValue.w:
                        gpuiVariationProps.w = curve.Evaluate(cyclePos);
                        break;
                }
            }
        }

        //Data
        public List<ShaderFloatPropAnim> shaderFloatProps;

        public override void CheckIsValid()
        {
            isValid = true;
        }

        public override void Reset(ref float[] floatData, ref bool[] boolData, bool isOn = false)
        {
            base.Reset(ref floatData, ref boolData, isOn);
        }

        //Update local, non-main-thread runtime state.  This could the accumulation of the product of time and a scalar.
        public void RunAnim(float dt, bool isOn, ref float[] floatData, ref bool[] boolData)
        {
            UpdateCycles(dt, isOn, ref floatData, ref boolData);
        }

        //Called from the main thread.
        public void RefreshAnimRuntime(ref Vector4 propVariationOverride, ref float[] floatData, ref bool[] boolData)
        {
            GetValues(in floatData, in boolData,
                out float cycleTime, out float timeSincWindup, out bool isRampedUp);

            // Unlike the lights animator, the curve time stays in seconds and is not divided by
            // cycleTime. In ping-pong mode, with a cycle of 2 and an elapsed time of 3, the curve
            // is read at 1.
            float cyclePos = cycleTime;
            if (loop == LoopType.PingPong)
            {
                if (cyclePos > this.cycleTime)
                    cyclePos = (2.0f * this.cycleTime) - cyclePos;
            }

            // Entries apply in list order, so when two target the same component, the later one
            // wins. An empty list leaves the vector unchanged.
            for (int i = 0; i < shaderFloatProps.Count; ++i)
            {
                shaderFloatProps[i].Refresh(ref propVariationOverride, cyclePos);
            }
        }

        public void RefreshAnim(ref Vector4 propVariationOverride, ref float[] floatData, ref bool[] boolData)
        {
            RefreshAnimRuntime(ref propVariationOverride, ref floatData, ref boolData);
        }
    }
}
