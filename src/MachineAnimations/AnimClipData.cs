/*
 * Plays one baked clip held in animationData by turning a time in seconds into two neighbouring
 * frame indices plus the fraction between them, then passing those to the clip asset to pose a
 * matrix span, transforms or gpuiRefs, and optionally lights. Each SetToTime pair computes two
 * frame streams: an unlooped one that moves through the clip once, and a looped one that repeats
 * the clip's loopable section when numLoops is above one. The short overloads only drop the frame
 * outputs. Init chooses whether the legacy path drives gpuiRefs or xfms. GetClosestNumLoops and
 * GetLoopedDuration convert between a wanted duration and a loop count.
 */
using UnityEngine;
using System;

namespace MachineAnimations
{
    [Serializable]
    public class AnimClipData
    {
        protected bool isValid;
        /// <summary>
        /// Not serialized, so it is set only by Init; until Init receives a non-null array, the
        /// legacy SetToTime drives xfms.
        /// </summary>
        [NonSerialized] private GpuiPrefabSettings[] gpuiRefs = null;
        [NonSerialized] private bool useGpui = false;
        /// <summary>
        /// When true, both SetToTime variants also call SetLightsToTime with lightIndices and the
        /// caller's lightProxies array.
        /// </summary>
        public bool useLights;

        public AnimClipScriptableObject animationData;
        /// <summary>
        /// Passed with the caller's matrix span to SetMatrixToTime; only the span-based SetToTime
        /// reads it.
        /// </summary>
        public int[] matrixIndices;
        public Transform[] xfms;
        public int[] lightIndices;
        public Light[] lights;

        /// <summary>
        /// Holds when a clip asset is set and it has exactly one keyframe property per transform in
        /// xfms.
        /// </summary>
        public bool IsValid()
        {
            return animationData != null && animationData.keyframeProperties.Length == xfms.Length;
        }

        /// <summary>
        /// A null array switches the legacy SetToTime back to driving xfms.
        /// </summary>
        public void Init(GpuiPrefabSettings[] newGpuiRefs)
        {
            gpuiRefs = newGpuiRefs;
            useGpui = newGpuiRefs != null;
        }

        /// <summary>
        /// numLoops defaults to 0, which takes the same single-play branch as 1; the frame outputs
        /// are discarded.
        /// </summary>
        public bool SetToTime(Span<Matrix4x4> dynamicLocalMatrices, ref MachineLightProxy[] lightProxies, float time, int numLoops = 0)
        {
            int _a, _b;
            return SetToTime(dynamicLocalMatrices, ref lightProxies, time, numLoops, out _a, out _b);
        }

        /// <summary>
        /// Returns true when the upper frame of the unlooped stream ran past the last frame and was
        /// wrapped to frame 0.
        /// </summary>
        public bool SetToTime(Span<Matrix4x4> dynamicLocalMatrices, ref MachineLightProxy[] lightProxies, float time, int numLoops, out int unloopedFrameA, out int loopedFrameA)
        {
            var isLooping = false;
            float flooredFrame;
            float loopedFlooredFrame;
            int uFrameB;
            int lFrameB;

            if (numLoops > 1)
            {
                // Length of the whole played timeline: the clip once, plus one extra copy of the
                // loopable section for each loop beyond the first. Example: numFrames 100, a
                // 30-frame section starting at 20, numLoops 3 and frameRate 20 give (100 + 2*30) /
                // 20 = 8 seconds.
                var loopedDuration = (animationData.numFrames + (numLoops - 1) * animationData.loopableSection.numFrames) / animationData.frameRate;
                // Adding two full durations before the modulo keeps times down to minus two
                // durations positive, because C# % keeps the sign of the left operand. The result
                // is in frames, so time 3.75 gives 19.75 % 8 = 3.75, times 20 = 75.
                loopedFlooredFrame = ((time + loopedDuration * 2) % loopedDuration) * animationData.frameRate;
                flooredFrame = loopedFlooredFrame;
                // End of the repeated section on the extended timeline: 3*30 + 20 = 110 in the
                // example.
                var loopAreaEnd = (numLoops * animationData.loopableSection.numFrames) + animationData.loopableSection.startFrame;
                // Inside the repeats, the unlooped stream crawls through the section once across
                // all loops while the looped stream repeats it. Frame 75 gives (75-20)/3+20 ≈ 38.3
                // unlooped and (75-20)%30+20 = 45 looped. Before startFrame both streams stay on
                // the raw frame.
                if (loopedFlooredFrame > animationData.loopableSection.startFrame && loopedFlooredFrame < loopAreaEnd)
                {
                    flooredFrame = ((loopedFlooredFrame - animationData.loopableSection.startFrame) / numLoops) + animationData.loopableSection.startFrame;
                    loopedFlooredFrame = ((loopedFlooredFrame - animationData.loopableSection.startFrame) % animationData.loopableSection.numFrames) + animationData.loopableSection.startFrame;
                }
                else if (loopedFlooredFrame >= loopAreaEnd)
                {
                    // After the repeats, the extra loops are subtracted so both streams play the
                    // clip's tail: frame 130 becomes 130 - 90 + 30 = 70.
                    loopedFlooredFrame = loopedFlooredFrame - (numLoops * animationData.loopableSection.numFrames) + animationData.loopableSection.numFrames;
                    flooredFrame = loopedFlooredFrame;
                }

                // A and B bracket the fractional frame; on a whole-number frame they are equal.
                unloopedFrameA = WELVEREL_Utils.FloorToInt(flooredFrame);
                uFrameB = WELVEREL_Utils.CeilToInt(flooredFrame);
                loopedFrameA = WELVEREL_Utils.FloorToInt(loopedFlooredFrame);
                lFrameB = WELVEREL_Utils.CeilToInt(loopedFlooredFrame);

                // A B past the last frame wraps to the start: 59.4 with 60 frames gives A 59 and B
                // 0. Only the unlooped stream sets the return flag.
                if (uFrameB >= animationData.numFrames)
                {
                    isLooping = true;
                    uFrameB -= animationData.numFrames;
                }

                if (lFrameB >= animationData.numFrames)
                {
                    lFrameB -= animationData.numFrames;
                }
            }
            else
            {
                // Single play: time is wrapped into one clip duration in the same way, and both
                // streams use the same frame.
                flooredFrame = ((time + animationData.clipDuration * 2) % animationData.clipDuration) * animationData.frameRate;
                unloopedFrameA = WELVEREL_Utils.FloorToInt(flooredFrame);
                uFrameB = WELVEREL_Utils.CeilToInt(flooredFrame);
                if (uFrameB >= animationData.numFrames)
                {
                    isLooping = true;
                    uFrameB -= animationData.numFrames;
                }
                loopedFlooredFrame = flooredFrame;

                loopedFrameA = unloopedFrameA;
                lFrameB = uFrameB;
            }

            if (useLights)
            {
                // Each stream is passed as its fraction between A and B plus its two frame
                // indices, unlooped first and looped second.
                animationData.SetLightsToTime(ref lightIndices, ref lightProxies,
                    flooredFrame - unloopedFrameA, unloopedFrameA, uFrameB,
                    loopedFlooredFrame - loopedFrameA, loopedFrameA, lFrameB);
            }

            // Poses only the caller's span through matrixIndices; xfms is not touched on this
            // path.
            animationData.SetMatrixToTime(dynamicLocalMatrices, in matrixIndices,
                flooredFrame - unloopedFrameA, unloopedFrameA, uFrameB,
                loopedFlooredFrame - loopedFrameA, loopedFrameA, lFrameB);

            return isLooping;
        }

        /// <summary>
        /// This is the Legacy method for animating using xfms list instead of matrix Indices.
        /// </summary>
        public bool SetToTime(ref MachineLightProxy[] lightProxies, float time, int numLoops = 0)
        {
            int _a, _b;
            return SetToTime(ref lightProxies, time, numLoops, out _a, out _b);
        }

        /// <summary>
        /// Same frame math as the span overload; only the final pose target differs.
        /// </summary>
        public bool SetToTime(ref MachineLightProxy[] lightProxies, float time, int numLoops, out int unloopedFrameA, out int loopedFrameA)
        {
            var isLooping = false;
            float flooredFrame;
            float loopedFlooredFrame;
            int uFrameB;
            int lFrameB;

            if (numLoops > 1)
            {
                var loopedDuration = (animationData.numFrames + (numLoops - 1) * animationData.loopableSection.numFrames) / animationData.frameRate;
                loopedFlooredFrame = ((time + loopedDuration * 2) % loopedDuration) * animationData.frameRate;
                flooredFrame = loopedFlooredFrame;
                var loopAreaEnd = (numLoops * animationData.loopableSection.numFrames) + animationData.loopableSection.startFrame;
                if (loopedFlooredFrame > animationData.loopableSection.startFrame && loopedFlooredFrame < loopAreaEnd)
                {
                    flooredFrame = ((loopedFlooredFrame - animationData.loopableSection.startFrame) / numLoops) + animationData.loopableSection.startFrame;
                    loopedFlooredFrame = ((loopedFlooredFrame - animationData.loopableSection.startFrame) % animationData.loopableSection.numFrames) + animationData.loopableSection.startFrame;
                }
                else if (loopedFlooredFrame >= loopAreaEnd)
                {
                    loopedFlooredFrame = loopedFlooredFrame - (numLoops * animationData.loopableSection.numFrames) + animationData.loopableSection.numFrames;
                    flooredFrame = loopedFlooredFrame;
                }

                unloopedFrameA = WELVEREL_Utils.FloorToInt(flooredFrame);
                uFrameB = WELVEREL_Utils.CeilToInt(flooredFrame);
                loopedFrameA = WELVEREL_Utils.FloorToInt(loopedFlooredFrame);
                lFrameB = WELVEREL_Utils.CeilToInt(loopedFlooredFrame);

                if (uFrameB >= animationData.numFrames)
                {
                    isLooping = true;
                    uFrameB -= animationData.numFrames;
                }

                if (lFrameB >= animationData.numFrames)
                {
                    lFrameB -= animationData.numFrames;
                }
            }
            else
            {
                flooredFrame = ((time + animationData.clipDuration * 2) % animationData.clipDuration) * animationData.frameRate;
                unloopedFrameA = WELVEREL_Utils.FloorToInt(flooredFrame);
                uFrameB = WELVEREL_Utils.CeilToInt(flooredFrame);
                if (uFrameB >= animationData.numFrames)
                {
                    isLooping = true;
                    uFrameB -= animationData.numFrames;
                }
                loopedFlooredFrame = flooredFrame;

                loopedFrameA = unloopedFrameA;
                lFrameB = uFrameB;
            }

            if (useLights)
            {
                animationData.SetLightsToTime(ref lightIndices, ref lightProxies,
                    flooredFrame - unloopedFrameA, unloopedFrameA, uFrameB,
                    loopedFlooredFrame - loopedFrameA, loopedFrameA, lFrameB);
            }

            // gpuiRefs takes precedence over xfms whenever Init was given a non-null array.
            if (useGpui)
            {
                animationData.SetToTime(gpuiRefs,
                    flooredFrame - unloopedFrameA, unloopedFrameA, uFrameB,
                    loopedFlooredFrame - loopedFrameA, loopedFrameA, lFrameB);
            }
            else
            {
                animationData.SetToTime(xfms,
                    flooredFrame - unloopedFrameA, unloopedFrameA, uFrameB,
                    loopedFlooredFrame - loopedFrameA, loopedFrameA, lFrameB);
            }
            return isLooping;
        }

        /// <summary>
        /// Inverse of GetLoopedDuration: the time left after one full play is divided by
        /// loopDuration and rounded, then one is added for the first play. Example: clipDuration 5,
        /// loopDuration 1.5 and wanted 8 give round(3/1.5)+1 = 3. Any wanted duration up to 5 gives
        /// 0.
        /// </summary>
        public int GetClosestNumLoops(float wantedDuration)
        {
            var wantedClipDuration = wantedDuration - animationData.clipDuration;
            if (wantedClipDuration <= 0)
            {
                return 0;
            }
            return Mathf.RoundToInt(wantedClipDuration / animationData.loopDuration) + 1;
        }

        /// <summary>
        /// Zero and one loops both give clipDuration, and each loop beyond the first adds one
        /// loopDuration, so 3 loops of the example give 5 + 1.5*2 = 8.
        /// </summary>
        public float GetLoopedDuration(int numLoops)
        {
            return animationData.clipDuration + (animationData.loopDuration * Mathf.Max((0), numLoops - 1));
        }
    }
}
