/*
 * Stores a keyframed clip and applies it to a set of objects and lights. Each property entry is
 * aligned by array index with the caller's Transforms, GPUI settings, matrix slots or light slots.
 * The caller passes two frame pairs, each with a blend fraction: one for the unlooped timeline and
 * one for the looped section. Each property's ignoreLooping flag picks which pair it uses.
 * Playback reads only the cached per-frame float arrays, so these must be filled, one value per
 * frame, before any SetToTime or SetMatrixToTime call.
 */
using System;
using NaughtyAttributes;
using UnityEngine;


namespace MachineAnimations
{
    /// <summary>
    /// Asset holding the clip's frame rate, frame count, per-object transform channels, per-light
    /// channels and the loopable section. It can be created from the Animation asset menu.
    /// </summary>
    [CreateAssetMenu(fileName = "AnimClip_", menuName = "Animation/Anim Clip Scriptable Data")]
    public class AnimClipScriptableObject : ScriptableObject
    {
        /// <summary>
        /// Per-object channels for position, rotation and scale. A group flag enables a group, and
        /// each axis flag inside it enables one keyed axis. In an enabled group, an axis without
        /// keys takes its original value. In a disabled group, every axis keeps whatever the target
        /// already has.
        /// </summary>
        [Serializable]
        public class KeyFrameProperty
        {
            //This is set in editor to match the game object name.
            [HideInInspector]
            public string name;

            /// <summary>
            /// Group and axis flags also drive the ShowIf attributes, so unchecking a group hides
            /// its axis flags and key arrays in the inspector.
            /// </summary>
            [Space(10)]
            public bool usePosition = false;
            [ShowIf("usePosition")]
            public bool useXPos = false;
            /// <summary>
            /// The KeyFrameValue arrays are authoring data. Every playback method below
            /// interpolates the cached arrays instead.
            /// </summary>
            [ShowIf("useXPos")]
            public KeyFrameValue[] xPositions; //linearly interpolate between these values for each frame
            [ShowIf("usePosition")]
            public bool useYPos = false;
            [ShowIf("useYPos")]
            public KeyFrameValue[] yPositions;
            [ShowIf("usePosition")]
            public bool useZPos = false;
            [ShowIf("useZPos")]
            public KeyFrameValue[] zPositions;

            [Space(10)]
            public bool useRotation = false;
            [ShowIf("useRotation")]
            public bool useXRot = false;
            [ShowIf("useXRot")]
            public KeyFrameValue[] xRotations;
            [ShowIf("useRotation")]
            public bool useYRot = false;
            [ShowIf("useYRot")]
            public KeyFrameValue[] yRotations;
            [ShowIf("useRotation")]
            public bool useZRot = false;
            [ShowIf("useZRot")]
            public KeyFrameValue[] zRotations;

            [Space(10)]
            public bool useScale = false;
            [ShowIf("useScale")]
            public bool useXScale = false;
            [ShowIf("useXScale")]
            public KeyFrameValue[] xScales;
            [ShowIf("useScale")]
            public bool useYScale = false;
            [ShowIf("useYScale")]
            public KeyFrameValue[] yScales;
            [ShowIf("useScale")]
            public bool useZScale = false;
            [ShowIf("useZScale")]
            public KeyFrameValue[] zScales;

            /// <summary>
            /// Fallback values for axes that are off inside an enabled group. Rotation is in
            /// degrees, since it goes through Quaternion.Euler. A disabled scale axis in an enabled
            /// group gets 0 unless this is set.
            /// </summary>
            [ShowIf("usePosition")]
            public float originalXPos = 0.0f, originalYPos = 0.0f, originalZPos = 0.0f;
            [ShowIf("useRotation")]
            public float originalXRot = 0.0f, originalYRot = 0.0f, originalZRot = 0.0f;
            [ShowIf("useScale")]
            public float originalXScale = 0.0f, originalYScale = 0.0f, originalZScale = 0.0f;

            /// <summary>
            /// When true, this object follows the unlooped frame pair even while the clip's looping
            /// section plays.
            /// </summary>
            public bool ignoreLooping;

            /// <summary>
            /// One sampled value per frame, indexed directly by frameA and frameB. Both indices
            /// must be below the array length for every enabled axis.
            /// </summary>
            [ReadOnly]
            public float[] cachedXPositions, cachedYPositions, cachedZPositions;
            [ReadOnly]
            public float[] cachedXRotations, cachedYRotations, cachedZRotations;
            [ReadOnly]
            public float[] cachedXScales, cachedYScales, cachedZScales;

            Vector3[] cachedRotations;

            /// <summary>
            /// Writes the pose into a local matrix. Rotation and scale are written together first,
            /// or scale alone if rotation is off. Translation is written last. If none of the
            /// groups is enabled, the matrix is left untouched.
            /// </summary>
            public void SetMatrixToTime(ref Matrix4x4 localMat,
                float betweenFrameTime, int frameA, int frameB)
            {
                if (useRotation)
                {
                    // When rotation is animated but scale is not, the matrix's current lossy scale
                    // is reused. This keeps the existing scale through the rotation rewrite.
                    Vector3 scales = localMat.lossyScale;
                    if (useScale)
                    {
                        // Linear blend between two cached frames. For example, 2 at frameA, 6 at
                        // frameB and a fraction of 0.25 give 2*0.75 + 6*0.25 = 3.
                        scales.x = useXScale
                            ? cachedXScales[frameA] * (1 - betweenFrameTime) + cachedXScales[frameB] * betweenFrameTime
                            : originalXScale;
                        scales.y = useYScale
                            ? cachedYScales[frameA] * (1 - betweenFrameTime) + cachedYScales[frameB] * betweenFrameTime
                            : originalYScale;
                        scales.z = useZScale
                            ? cachedZScales[frameA] * (1 - betweenFrameTime) + cachedZScales[frameB] * betweenFrameTime
                            : originalZScale;
                    }
                    Vector3 eulerAngles;
                    // Euler angles are blended per component before conversion. Going from 350 to
                    // 10 degrees therefore passes through 180 rather than 0.
                    eulerAngles.x = useXRot
                        ? cachedXRotations[frameA] * (1f - betweenFrameTime) + cachedXRotations[frameB] * betweenFrameTime
                        : originalXRot;
                    eulerAngles.y = useYRot
                        ? cachedYRotations[frameA] * (1f - betweenFrameTime) + cachedYRotations[frameB] * betweenFrameTime
                        : originalYRot;
                    eulerAngles.z = useZRot
                        ? cachedZRotations[frameA] * (1f - betweenFrameTime) + cachedZRotations[frameB] * betweenFrameTime
                        : originalZRot;
                    // Rotation and the chosen scale are set together in one call.
                    WELVEREL_Utils.SetRotationAndScaleMatrix(ref localMat,
                        Quaternion.Euler(eulerAngles),
                        scales.x, scales.y, scales.z);
                }
                else if (useScale)
                {
                    Vector3 scales;
                    scales.x = useXScale
                        ? cachedXScales[frameA] * (1 - betweenFrameTime) + cachedXScales[frameB] * betweenFrameTime
                        : originalXScale;
                    scales.y = useYScale
                        ? cachedYScales[frameA] * (1 - betweenFrameTime) + cachedYScales[frameB] * betweenFrameTime
                        : originalYScale;
                    scales.z = useZScale
                        ? cachedZScales[frameA] * (1 - betweenFrameTime) + cachedZScales[frameB] * betweenFrameTime
                        : originalZScale;

                    // Scale only: the matrix's rotation is not recomputed from any keyframe here.
                    WELVEREL_Utils.SetScaleMatrix(ref localMat, scales);
                }

                // Position is independent of the rotation and scale branches and is applied after
                // them.
                if (usePosition)
                {
                    Vector3 pos;
                    pos.x = useXPos
                        ? cachedXPositions[frameA] * (1 - betweenFrameTime) + cachedXPositions[frameB] * betweenFrameTime
                        : originalXPos;
                    pos.y = useYPos
                        ? cachedYPositions[frameA] * (1 - betweenFrameTime) + cachedYPositions[frameB] * betweenFrameTime
                        : originalYPos;
                    pos.z = useZPos
                        ? cachedZPositions[frameA] * (1 - betweenFrameTime) + cachedZPositions[frameB] * betweenFrameTime
                        : originalZPos;
                    WELVEREL_Utils.SetTranslationMatrix(ref localMat, pos);
                }
            }

            /// <summary>
            /// Poses the reference transform, then copies its resulting local-to-world matrix into
            /// offsetMatrix. refXfm must be assigned, and the copy reflects its parents too.
            /// </summary>
            public void SetToTime(GpuiPrefabSettings gpuiSettings,
                float betweenFrameTime, int frameA, int frameB)
            {
                SetToTime(gpuiSettings.refXfm, betweenFrameTime, frameA, frameB);
                gpuiSettings.offsetMatrix = gpuiSettings.refXfm.localToWorldMatrix;
            }

            /// <summary>
            /// Same blend as the matrix path, but written as local position, rotation and scale.
            /// Each group is applied only if enabled, so disabled groups keep the Transform's
            /// current values.
            /// </summary>
            public void SetToTime(Transform xfm,
                float betweenFrameTime, int frameA, int frameB)
            {
                if (usePosition)
                {
                    Vector3 pos;
                    pos.x = useXPos
                        ? cachedXPositions[frameA] * (1 - betweenFrameTime) + cachedXPositions[frameB] * betweenFrameTime
                        : originalXPos;
                    pos.y = useYPos
                        ? cachedYPositions[frameA] * (1 - betweenFrameTime) + cachedYPositions[frameB] * betweenFrameTime
                        : originalYPos;
                    pos.z = useZPos
                        ? cachedZPositions[frameA] * (1 - betweenFrameTime) + cachedZPositions[frameB] * betweenFrameTime
                        : originalZPos;
                    xfm.localPosition = pos;
                }

                if (useRotation)
                {
                    Vector3 rots;
                    rots.x = useXRot
                        ? cachedXRotations[frameA] * (1f - betweenFrameTime) + cachedXRotations[frameB] * betweenFrameTime
                        : originalXRot;
                    rots.y = useYRot
                        ? cachedYRotations[frameA] * (1f - betweenFrameTime) + cachedYRotations[frameB] * betweenFrameTime
                        : originalYRot;
                    rots.z = useZRot
                        ? cachedZRotations[frameA] * (1f - betweenFrameTime) + cachedZRotations[frameB] * betweenFrameTime
                        : originalZRot;
                    xfm.localRotation = Quaternion.Euler(rots);
                }
                if (useScale)
                {
                    Vector3 scales;
                    scales.x = useXScale
                        ? cachedXScales[frameA] * (1 - betweenFrameTime) + cachedXScales[frameB] * betweenFrameTime
                        : originalXScale;
                    scales.y = useYScale
                        ? cachedYScales[frameA] * (1 - betweenFrameTime) + cachedYScales[frameB] * betweenFrameTime
                        : originalYScale;
                    scales.z = useZScale
                        ? cachedZScales[frameA] * (1 - betweenFrameTime) + cachedZScales[frameB] * betweenFrameTime
                        : originalZScale;
                    xfm.localScale = scales;
                }
            }
        }

        /// <summary>
        /// Per-light channels for range and intensity. Unlike the transform channels, there are no
        /// original fallbacks: a disabled channel leaves the proxy value unchanged.
        /// </summary>
        [Serializable]
        public class LightKeyFrameProperty
        {
            //This is set in editor to match the game object name.
            [HideInInspector]
            public string name;

            [Space(10)]
            public bool useRange = false;
            [ShowIf("useRange")]
            public KeyFrameValue[] ranges; //linearly interpolate between these values for each frame

            [Space(10)]
            public bool useIntensity = false;
            [ShowIf("useIntensity")]
            public KeyFrameValue[] intensities;

            [Space(10)]
            public bool ignoreLooping;

            [ReadOnly]
            public float[] cachedRanges;
            [ReadOnly]
            public float[] cachedIntensities;

            public void SetToTime(ref MachineLightProxy l,
                in float betweenFrameTime, in int frameA, in int frameB)
            {
                if (useRange)
                {
                    // Same linear blend as the transform channels. With frameA equal to frameB,
                    // the result is just that frame's cached value.
                    l.range = cachedRanges[frameA] * (1 - betweenFrameTime) + cachedRanges[frameB] * betweenFrameTime;
                }
                if (useIntensity)
                {
                    l.intensity = cachedIntensities[frameA] * (1 - betweenFrameTime) + cachedIntensities[frameB] * betweenFrameTime;
                }
            }
        }

        [Serializable]
        public class KeyFrameValue
        {
            public int frameNum;
            public float value;
        }

        /// <summary>
        /// Sub-range of frames that the looped frame pair walks through, given as a start frame and
        /// a length.
        /// </summary>
        [Serializable]
        public class LoopableSection
        {
            public int startFrame;
            public int numFrames;
        }

        /// <summary>
        /// Integer frame count divided by a float rate gives seconds. For example, 120 frames at 30
        /// gives 4. A zero frameRate yields infinity or NaN rather than an exception.
        /// </summary>
        public float clipDuration => numFrames / frameRate;
        public float loopDuration => loopableSection.numFrames / frameRate;
        public float frameRate;
        public int numFrames;
        [Space(10)]

        public KeyFrameProperty[] keyframeProperties;
        public LightKeyFrameProperty[] lightKeyframeProperties;
        [Space(10)]

        public LoopableSection loopableSection;

        /// <summary>
        /// Drives xfms[i] from keyframeProperties[i]. xfms needs at least as many entries as there
        /// are properties, and ignoreLooping picks the frame pair for each one.
        /// </summary>
        public void SetToTime(Transform[] xfms,
            float betweenUnloopedFramePosition, int unloopedFrameA, int unloopedFrameB,
            float betweenLoopedFramePosition, int loopedFrameA, int loopedFrameB)
        {

            for (int index = 0; index < keyframeProperties.Length; ++index)
            {
                if (keyframeProperties[index].ignoreLooping)
                {
                    keyframeProperties[index].SetToTime(xfms[index], betweenUnloopedFramePosition, unloopedFrameA, unloopedFrameB);
                }
                else
                {
                    keyframeProperties[index].SetToTime(xfms[index], betweenLoopedFramePosition, loopedFrameA, loopedFrameB);
                }
            }
        }

        /// <summary>
        /// lightIndices[i] maps light property i to its slot in lightProxies. The proxy is passed
        /// by reference, so the array element itself is updated.
        /// </summary>
        public void SetLightsToTime(ref int[] lightIndices, ref MachineLightProxy[] lightProxies,
            float betweenUnloopedFramePosition, int unloopedFrameA, int unloopedFrameB,
            float betweenLoopedFramePosition, int loopedFrameA, int loopedFrameB)
        {

            for (int index = 0; index < lightKeyframeProperties.Length; ++index)
            {
                if (lightKeyframeProperties[index].ignoreLooping)
                {
                    lightKeyframeProperties[index].SetToTime(ref lightProxies[lightIndices[index]],
                        in betweenUnloopedFramePosition, in unloopedFrameA, in unloopedFrameB);
                }
                else
                {
                    lightKeyframeProperties[index].SetToTime(ref lightProxies[lightIndices[index]],
                        in betweenLoopedFramePosition, in loopedFrameA, in loopedFrameB);
                }
            }
        }

        /// <summary>
        /// Same routing as the Transform overload, with each entry's reference transform posed and
        /// its matrix captured.
        /// </summary>
        public void SetToTime(GpuiPrefabSettings[] gpuiSettings,
            float betweenUnloopedFramePosition, int unloopedFrameA, int unloopedFrameB,
            float betweenLoopedFramePosition, int loopedFrameA, int loopedFrameB)
        {
            for (int index = 0; index < keyframeProperties.Length; ++index)
            {
                if (keyframeProperties[index].ignoreLooping)
                {
                    keyframeProperties[index].SetToTime(gpuiSettings[index], betweenUnloopedFramePosition, unloopedFrameA, unloopedFrameB);
                }
                else
                {
                    keyframeProperties[index].SetToTime(gpuiSettings[index], betweenLoopedFramePosition, loopedFrameA, loopedFrameB);
                }
            }
        }

        /// <summary>
        /// matrixIndices[i] maps property i to a span slot. The ref into the span updates that
        /// matrix in place.
        /// </summary>
        public void SetMatrixToTime(Span<Matrix4x4> dynamicLocalMatrices, in int[] matrixIndices, float betweenUnloopedFramePosition, int unloopedFrameA, int unloopedFrameB, float betweenLoopedFramePosition, int loopedFrameA, int loopedFrameB)
        {
            for (int index = 0; index < keyframeProperties.Length; ++index)
            {
                // A negative slot means this property has no matrix, so it is skipped.
                if (matrixIndices[index] < 0)
                    continue;

                if (keyframeProperties[index].ignoreLooping)
                {
                    keyframeProperties[index].SetMatrixToTime(ref dynamicLocalMatrices[matrixIndices[index]], betweenUnloopedFramePosition, unloopedFrameA, unloopedFrameB);
                }
                else
                {
                    keyframeProperties[index].SetMatrixToTime(ref dynamicLocalMatrices[matrixIndices[index]], betweenLoopedFramePosition, loopedFrameA, loopedFrameB);
                }
            }
        }
    }
}
