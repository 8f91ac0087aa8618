using System;
using System.Linq;
using UnityEngine;

namespace MachineAnimations
{
    /// <summary>
    /// These values can describe an animation state.
    /// </summary>
    /// <remarks>
    /// We can't store a reference to a class because of the requirements of Unity's job system.
    /// </remarks>
    public struct RotationState
    {
        /// <summary>
        /// Two float slots hold the cycle position and the ramp time; no bool slots are needed.
        /// </summary>
        public const int NUM_FLOATS = 2;
        public const int NUM_BOOLS = 0;

        public float curCyclePos;
        public float curTransitionTime;

        public static void Reset(ref float[] floatData, in int floatIndex)
        {
            floatData[floatIndex] = 0.0f;
            floatData[floatIndex + 1] = 0.0f;
        }
    }

    [System.Serializable]
    public class AnimRotationData : IAnimImplementation
    {
        //Components that will be affected by the animation.
        public Transform xfm;

        //Runtime state.
        //Set up indexes in the arrays that will store dynamic state for this animator.
        [HideInInspector]
        public int floatIndex;
        [HideInInspector]
        public int boolIndex;

        //Configuration

        [Min(0.0f)]
        public float transitionDuration;
        [Range(0.0f, 1.0f)]
        public float initialCyclePos;

        public Vector3 axis = Vector3.up;
        [Min(0.0f)]
        public float revsPerSec = 1.0f;

        /// <summary>
        /// A value of -1 means this part has no dynamic matrix, and the matrix refresh then returns
        /// early.
        /// </summary>
        [SerializeField]
        private int matrixIndex = -1;

        [SerializeField]
        private Vector3 baseScale;

        protected bool isValid;
        public bool IsValid()
        {
            return isValid;
        }
        public void CheckIsValid()
        {
            isValid = (xfm != null);
        }

        public void SetupCounts(ref int floatCount, ref int boolCount)
        {
            if (!IsValid())
                return;
            floatIndex = floatCount; floatCount += RotationState.NUM_FLOATS;
            boolIndex = boolCount; boolCount += RotationState.NUM_BOOLS;
        }

        public void Reset(ref float[] floatData, ref bool[] boolData, bool isOn = false)
        {
            CheckIsValid();
            if (!isValid)
                return;

            // This only logs an out-of-range index; the write that follows will still throw.
            if (floatIndex < 0 || floatIndex + 1 >= floatData.Length)
            {
                Debug.LogError($"Got {floatIndex}/{floatData.Length}");
            }

            RotationState.Reset(ref floatData, floatIndex);
        }

        //Update local, non-main-thread runtime state.  This could the accumulation of the product of time and a scalar.
        public void RunAnim(float dt, bool isOn, ref float[] floatData, ref bool[] boolData)
        {
            // The refs point into the shared array, so updates persist there and no state is kept
            // on the object.
            ref float curCyclePos = ref floatData[floatIndex], curTransitionTime = ref floatData[floatIndex + 1];
            if (isOn)
            {
                if (curTransitionTime < transitionDuration)
                {
                    // Speed is taken at the middle of the step. With transitionDuration 2, dt 0.1
                    // and ramp time 1, the lerp factor is 1.05/2 = 0.525 of revsPerSec. A
                    // transitionDuration of 0 skips this branch when the part is on, because the
                    // ramp time is never below 0.
                    curCyclePos += dt * Mathf.Lerp(0.0f, revsPerSec, (curTransitionTime + (0.5f * dt)) / transitionDuration);
                    curTransitionTime = WELVEREL_Utils.Min(curTransitionTime + dt, transitionDuration);
                }
                else
                {
                    curCyclePos += dt * revsPerSec;
                }
            }
            else if (curTransitionTime > 0.0f)
            {
                curCyclePos += dt * Mathf.Lerp(0.0f, revsPerSec, (curTransitionTime - (0.5f * dt)) / transitionDuration);
                curTransitionTime = WELVEREL_Utils.Max(curTransitionTime - dt, 0.0f);
            }

            // The position is kept in 0..1 revolutions; 1 revolution equals 360 degrees in the
            // refresh.
            while (curCyclePos > 1.0f)
            {
                curCyclePos -= 1.0f;
            }
        }

        //Update main-thread state that don't need to be updated in the job.
        public void RefreshAnim(ref float[] floatData, ref bool[] boolData)
        {
            ref float curCyclePos = ref floatData[floatIndex];
            xfm.localRotation = Quaternion.AngleAxis(curCyclePos * 360.0f, axis);
        }
        public void RefreshAnim(Span<Matrix4x4> localDynamicMatrices, ref float[] floatData)
        {
            if (matrixIndex < 0)
                return;
            
            ref float curCyclePos = ref floatData[floatIndex];
            ref Matrix4x4 localMat = ref localDynamicMatrices[matrixIndex];

            Quaternion q = Quaternion.AngleAxis(curCyclePos * 360.0f, axis);
            // Scale is rebuilt from baseScale on every refresh because the rotation is written
            // over the whole rotation and scale part of the matrix.
            WELVEREL_Utils.SetRotationAndScaleMatrix(ref localMat, q, baseScale.x, baseScale.y, baseScale.z);
        }
    }
}
