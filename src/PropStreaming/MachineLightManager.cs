/*
 * Runs the lights attached to streamed machines. Each visible machine owns one row in a shared
 * pool of light records. A light in that row may use a pooled Unity Light, a fast light sent to
 * UL_Renderer, or both. Each frame, PrepMachineLights swaps each builder's two index buffers, and
 * the update methods then run once per visible machine. They carry each row over from its position
 * in the previous frame or allocate a new one. ExecuteCleanupMachineLights then frees the rows
 * whose previous positions were passed over or never reached. GenerateFastLightData walks the
 * current buffers to add fast lights that fade with distance from the camera. All state is static,
 * is built lazily on first use, and is cleared by Shutdown.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace PropStreaming
{
    /// <summary>
    /// Every field is static, so one set of trackers, light rows and pooled Unity lights serves all
    /// machine types at once.
    /// </summary>
    public class MachineLightManager
    {
        /// <summary>
        /// Per-builder bookkeeping stored by value in the trackers array. Every caller reaches it
        /// through a ref local, so changes land in the array; a plain copy would update nothing.
        /// </summary>
        private struct InstanceTracker
        {
            /// <summary>
            /// False in the default array entries, which is how callers tell that a builder has not
            /// yet had its first lit machine.
            /// </summary>
            public bool setup;
            /// <summary>
            /// Count of machines recorded in the previous-frame buffer, copied from currentCount by
            /// PrepMachineLights.
            /// </summary>
            public int prevCount;
            /// <summary>
            /// Count of machines recorded so far this frame, which is also the next write position
            /// in the current buffer.
            /// </summary>
            public int currentCount;
            /// <summary>
            /// Counts rows newly allocated this frame and is reset to zero by PrepMachineLights.
            /// </summary>
            public int addedMachineCount;
            /// <summary>
            /// Positions in the previous-frame buffer whose machines were passed over this frame.
            /// ExecuteCleanupMachineLights frees them and then empties the list.
            /// </summary>
            public List<int> indicesToCleanup;
            /// <summary>
            /// currentCount + currToPrevOffset is the previous-frame position expected for the next
            /// machine. A new machine lowers it by one because it takes a current slot without
            /// using a previous one, and passed-over previous entries raise it.
            /// </summary>
            public int currToPrevOffset;
            /// <summary>
            /// One of the two buffer indices is 0 and the other is 1. Setup assigns them and
            /// PrepMachineLights only swaps them.
            /// </summary>
            public int prevBufferIndex;
            public int currentBufferIndex;
            public BuilderInfo builderInfo;
            /// <summary>
            /// Squared so they can be compared directly with curPlayerSqrDist without a square
            /// root.
            /// </summary>
            public float sqrMinLightDistance;
            public float sqrMaxLightDistance;
            /// <summary>
            /// Two arrays of truth row indices, one for the previous frame and one for the current
            /// frame. ResizeBuffers keeps them the same length.
            /// </summary>
            public int[][] instancesBuffer;

            /// <summary>
            /// Called lazily by the update methods the first time a builder has a lit machine. It
            /// sizes the buffers, squares the distance limits and registers this builder's cookie
            /// textures in the global table.
            /// </summary>
            public void Setup(BuilderInfo builderInfo)
            {
                setup = true;
                prevCount = 0;
                currentCount = 0;
                currToPrevOffset = 0;
                instancesBuffer = new int[2][];
                prevBufferIndex = 0;
                currentBufferIndex = 1;
                indicesToCleanup = new List<int>();

                // For example, a minLightDistance of 20 is stored as 400.
                sqrMinLightDistance = builderInfo.minLightDistance * builderInfo.minLightDistance;
                sqrMaxLightDistance = builderInfo.maxLightDistance * builderInfo.maxLightDistance;

                this.builderInfo = builderInfo;
                for (int i = 0; i < 2; i++)
                {
                    instancesBuffer[i] = new int[INITIAL_INSTANCE_ARRAY_COUNT];
                }

                for (int i = 0; i < builderInfo.bakedData.lightData.Length; i++)
                {
                    // Taken by ref so that the cookieID written below lands in the builder's own
                    // baked array, which the create methods later read to pick the texture.
                    ref BakedMachineLightData data = ref builderInfo.bakedData.lightData[i];

                    if (data.useCookie)
                    {
                        bool found = false;
                        // A linear search over the registered cookies, so a texture shared by
                        // several builders gets one ID. The cost grows with the number of distinct
                        // cookies but is paid only once per builder.
                        for (int j = 0; j <= lastUsedCookieIndex; j++)
                        {
                            if (globalCookieTextureLookup[j] == data.cookie)
                            {
                                data.cookieID = j;
                                found = true;
                            }
                        }

                        if (!found)
                        {
                            // lastUsedCookieIndex starts at -1, so the first new cookie lands in
                            // slot 0.
                            lastUsedCookieIndex++;

                            // The table grows to ten slots past the new index. For example, a
                            // table of length 8 receiving index 8 becomes length 18.
                            if (globalCookieTextureLookup.Length <= lastUsedCookieIndex)
                            {
                                System.Array.Resize(ref globalCookieTextureLookup, lastUsedCookieIndex + 10);
                            }

                            globalCookieTextureLookup[lastUsedCookieIndex] = data.cookie;
                            data.cookieID = lastUsedCookieIndex;
                        }
                    }
                }
            }

            /// <summary>
            /// Array.Resize keeps the existing entries up to the new length and replaces the array
            /// stored in instancesBuffer[i]. A ref local aliasing that element then sees the new
            /// array, which is why callers hold these buffers by ref.
            /// </summary>
            public void ResizeBuffers(int newSize)
            {
                int prevLength = instancesBuffer[0].Length;
                for (int i = 0; i < 2; i++)
                {
                    System.Array.Resize(ref instancesBuffer[i], newSize);
                }
            }
        }

        /// <summary>
        /// One entry per buildable, indexed by buildableUID. Every UID that reaches the update
        /// methods must therefore be below the number of buildable resources.
        /// </summary>
        private static InstanceTracker[] trackers;

        /// <summary>
        /// The starting number of truth rows. ResizeTruth doubles the count when freeIndices runs
        /// out.
        /// </summary>
        private const int MACHINE_LIGHT_POOL_COUNT = 1024;
        /// <summary>
        /// The starting length for both per-builder index buffers and the Unity light pool array.
        /// </summary>
        private const int INITIAL_INSTANCE_ARRAY_COUNT = 32;
        /// <summary>
        /// -1 means no cookie is registered yet.
        /// </summary>
        private static int lastUsedCookieIndex = -1;

        //holds big table of all possible cookie textures, used to speed up checking
        private static Texture[] globalCookieTextureLookup;

        private static bool setup = false;

        private static int[][] builderInfoLookups; //lookups by machine type enum to the builderInfo UID
        /// <summary>
        /// A snapshot taken once at setup. Its length sizes trackers and the starting cookie table.
        /// </summary>
        private static BuilderInfo[] allBuilderInfo;

        // lookup is MachineLightPool Count * DefaultLength
        private static LightInstance[][] truth;
        /// <summary>
        /// Truth rows not currently owned by a machine. Create pops from it, while ClearIndex and
        /// ResizeTruth push to it.
        /// </summary>
        private static Stack<int> freeIndices;
        private static HashSet<int> usedLightIndices;

        /// <summary>
        /// Unit +Z. Rotating it by a light's rotation gives that light's forward direction, one
        /// unit long.
        /// </summary>
        private static readonly Vector3 FORWARD_VECTOR = new Vector3(0.0f, 0.0f, 1.0f);

        /// <summary>
        /// Makes TONS of assumptions that need triple checking. In particular, we need to be 100% sure that each machine builder has a valid setup prior to running any of the machine light code.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void SetupIfNeeded()
        {
            // The first call builds every static table. Later calls return at once until Shutdown
            // clears the flag.
            if (setup == false)
            {
                setup = true;

                //Setup builder info lookups
                builderInfoLookups = new int[34][];

                // trackers and the cookie table are both sized from this array's length.
                allBuilderInfo = GameDefines.instance.buildableResources.ToArray();
                trackers = new InstanceTracker[allBuilderInfo.Length];
                globalCookieTextureLookup = new Texture[allBuilderInfo.Length];
                lastUsedCookieIndex = -1;

                // Temporary groups with 34 slots, indexed by the instance type cast to int. Every
                // buildable's type value must be below 34.
                List<int>[] tempLookups = new List<int>[34];
                for (int i = 0; i < 34; i++)
                {
                    tempLookups[i] = new List<int>();
                }

                for (int i = 0; i < allBuilderInfo.Length; i++)
                {
                    // Collects buildable UIDs by machine type, so per-type passes visit only the
                    // matching builders.
                    tempLookups[(int)allBuilderInfo[i].GetInstanceType()].Add(allBuilderInfo[i].buildableUID);
                }

                for (int i = 0; i < tempLookups.Length; i++)
                {
                    if (tempLookups[i] != null)
                    {
                        builderInfoLookups[i] = tempLookups[i].ToArray();
                    }
                    else
                    {
                        builderInfoLookups[i] = new int[] { };
                    }
                }

                // Only the outer array is allocated here. Each row is created when a machine first
                // gets lights.
                truth = new LightInstance[MACHINE_LIGHT_POOL_COUNT][];
                freeIndices = new Stack<int>();
                usedLightIndices = new HashSet<int>();
                // Pushes 0 through 1023, so the first pop returns 1023.
                for (int i = 0; i < MACHINE_LIGHT_POOL_COUNT; i++)
                {
                    freeIndices.Push(i);
                }

                // The template is disabled, black, has zero intensity and range, casts no shadows,
                // and survives scene loads. Pooled clones therefore start dark until a create
                // method writes their real values.
                GameObject go = new GameObject("Light Template");
                Object.DontDestroyOnLoad(go);
                Light light = go.AddComponent<Light>();
                light.enabled = false;
                light.color = Color.black;
                light.intensity = 0.0f;
                light.range = 0.0f;
                light.bounceIntensity = 0.0f;
                light.shadows = LightShadows.None;

                unityLightPool = new UnityLightPool();
                unityLightPool.Setup(light);

                // Reads the current quality setting once now and subscribes to later changes.
                // Shutdown removes the subscription.
                OnMachineLightSettingsChanged();
                SettingsMenu.RegisterCallbackOnSettingChanged(SettingsOptions.LightQuality, OnMachineLightSettingsChanged);
            }
        }

        /// <summary>
        /// New rows stay null until a create method fills them. For example, growing from 1024 to
        /// 2048 pushes indices 1024 through 2047 onto the free stack.
        /// </summary>
        private static void ResizeTruth(int newSize)
        {
            int prevLength = truth.Length;
            System.Array.Resize(ref truth, newSize);
            for (int i = prevLength; i < newSize; i++)
            {
                freeIndices.Push(i);
            }
        }

        private static HashSet<int> cleanedUpIndices = new HashSet<int>();

        /// <summary>
        /// One light of one machine. A truth row holds one of these for each baked light of the
        /// machine's builder.
        /// </summary>
        public struct LightInstance
        {
            /// <summary>
            /// The last world position taken from a matrix, used for distance tests in
            /// GenerateFastLightData. It starts at STREAMING_DEFAULT_POSITION, so the first matrix
            /// update counts as movement.
            /// </summary>
            public Vector3 cachedPosition;
            /// <summary>
            /// The point handed to UL_Renderer. It equals cachedPosition for point lights and sits
            /// one unit ahead along the light's forward direction for spot lights.
            /// </summary>
            public Vector3 cachedFastLightPosition;
            /// <summary>
            /// The last computed activation state. Comparing against it lets Light.enabled be
            /// written only when the state flips.
            /// </summary>
            public bool active;

            public bool hasFastLight;
            public FastLightInstance fastLight;

            public bool hasUnityLight;
            /// <summary>
            /// An index into unityLightPool.allItems, written by InstantiateObject.
            /// </summary>
            public int unityLightID;

            /// <summary>
            /// Lets ClearIndex reach the owning machine's common data to reset its streaming
            /// indices.
            /// </summary>
            public GenericMachineInstanceRef instRef;
            public bool isInUse;
            /// <summary>
            /// When true, the light stays off whatever its proxy intensity is. The variation form
            /// sets it from the builder's light variation mask.
            /// </summary>
            public bool skip;

            /// <summary>
            /// The matrix form reads position, and rotation for spot lights, from the given matrix.
            /// It then pushes proxy color, intensity and range to the Unity light and the fast
            /// light, writing only values that differ from their caches.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void UpdateLights(ref MachineLightProxy proxy, ref BakedMachineLightData data, in Matrix4x4 matrix, in bool cullLight, in float lightDimming)
            {
                WELVEREL_Utils.GetPositionFast(matrix, out Vector3 pos);
                // A light is on only when it is not distance-culled, its proxy intensity is
                // positive, and it is not skipped by variation.
                bool shouldActivate = !cullLight && proxy.intensity > 0 && !skip;

                if (hasUnityLight)
                {
                    // Taken by ref into the pool array so that the cached fields written below
                    // persist in the pool entry.
                    ref UnityLightInstance lightInstance = ref unityLightPool.allItems[unityLightID];

                    // Turning off happens here, before the property writes, while turning on waits
                    // until after them, so a light switched on in this call already carries its
                    // new transform, color, intensity and range.
                    if (!shouldActivate && shouldActivate != active)
                    {
                        lightInstance.light.enabled = shouldActivate;
                    }

                    // Transform writes happen only on movement, and rotation is checked only for
                    // spot lights. The spot light's cachedFastLightPosition is refreshed below
                    // every update.
                    if (cachedPosition != pos)
                    {
                        lightInstance.xfm.position = pos;

                        if (data.isSpotLight)
                        {
                            // The rotation is compared with the pool entry's cache so the
                            // transform is written only when the spot light actually turned.
                            Quaternion rot = matrix.rotation;
                            if (lightInstance.cachedRotation != rot)
                            {
                                lightInstance.xfm.rotation = rot;
                                lightInstance.cachedRotation = rot;
                                if (hasFastLight)
                                {
                                    cachedFastLightPosition = pos + lightInstance.cachedRotation * FORWARD_VECTOR;
                                }
                            }
                        }
                    }

                    if (lightInstance.cachedColor != proxy.color)
                    {
                        lightInstance.light.color = proxy.color;
                        lightInstance.cachedColor = proxy.color;
                    }

                    // The comparison uses the dimmed product, so a change in either proxy
                    // intensity or distance dimming triggers a write. For example, intensity 2 at
                    // dimming 0.5 is stored as 1.
                    if (lightInstance.cachedIntensity != proxy.intensity * lightDimming)
                    {
                        lightInstance.cachedIntensity = proxy.intensity * lightDimming;
                        lightInstance.light.intensity = lightInstance.cachedIntensity;
                    }

                    if (lightInstance.cachedRange != proxy.range)
                    {
                        lightInstance.light.range = proxy.range;
                        lightInstance.cachedRange = proxy.range;
                    }

                    if (shouldActivate && shouldActivate != active)
                    {
                        lightInstance.light.enabled = shouldActivate;
                    }
                }

                if (hasFastLight)
                {
                    // Both caches start at default zero values in a new row, so the first call
                    // recomputes the color whenever the proxy color or intensity is nonzero. The
                    // fast light uses linear color and no distance dimming.
                    if (fastLight.cachedIntensity != proxy.intensity || fastLight.cachedSRGBColor != proxy.color)
                    {
                        fastLight.color = proxy.intensity * data.intensityMultiplier * proxy.color.linear;
                        fastLight.cachedIntensity = proxy.intensity;
                        fastLight.cachedSRGBColor = proxy.color;
                    }

                    // Spot fast lights take a fixed base range of 3.0 instead of the proxy range.
                    // The final range is that base times rangeMultiplier.
                    float fastLightRange = (data.isSpotLight) ? 3.0f : proxy.range;
                    if (fastLight.cachedRange != fastLightRange)
                    {
                        fastLight.cachedRange = fastLightRange;
                        fastLight.range = data.rangeMultiplier * fastLight.cachedRange;
                    }
                }

                //Update state info
                active = shouldActivate;
                // Refreshed on every call, so the next call's movement test compares against this
                // frame's position.
                cachedPosition = pos;

                // Point lights use their own position for the fast light. Spot lights use a
                // position offset along their forward direction.
                if (!data.isSpotLight)
                {
                    cachedFastLightPosition = cachedPosition;
                }
                else if (hasFastLight)
                {
                    cachedFastLightPosition = pos + matrix.rotation * FORWARD_VECTOR;
                }
            }

            /// <summary>
            /// This form does not read a matrix and leaves the transform and cached positions
            /// alone. Static lights use it when static meshes are not being updated, so they keep
            /// the position from their last matrix update.
            /// </summary>
            public void UpdateLights(ref MachineLightProxy proxy, ref BakedMachineLightData data, in bool cullLight, in float lightDimming)
            {
                bool shouldActivate = !cullLight && proxy.intensity > 0 && !skip;

                if (hasUnityLight)
                {
                    ref UnityLightInstance lightInstance = ref unityLightPool.allItems[unityLightID];

                    if (!shouldActivate && shouldActivate != active)
                    {
                        lightInstance.light.enabled = shouldActivate;
                    }

                    if (lightInstance.cachedColor != proxy.color)
                    {
                        lightInstance.light.color = proxy.color;
                        lightInstance.cachedColor = proxy.color;
                    }

                    if (lightInstance.cachedIntensity != proxy.intensity * lightDimming)
                    {
                        lightInstance.cachedIntensity = proxy.intensity * lightDimming;
                        lightInstance.light.intensity = lightInstance.cachedIntensity;
                    }

                    if (lightInstance.cachedRange != proxy.range)
                    {
                        lightInstance.light.range = proxy.range;
                        lightInstance.cachedRange = proxy.range;
                    }

                    if (shouldActivate && shouldActivate != active)
                    {
                        lightInstance.light.enabled = shouldActivate;
                    }
                }

                if (hasFastLight)
                {
                    if (fastLight.cachedIntensity != proxy.intensity || fastLight.cachedSRGBColor != proxy.color)
                    {
                        fastLight.color = proxy.intensity * data.intensityMultiplier * proxy.color.linear;
                        fastLight.cachedIntensity = proxy.intensity;
                        fastLight.cachedSRGBColor = proxy.color;
                    }

                    float fastLightRange = (data.isSpotLight) ? 3.0f : proxy.range;
                    if (fastLight.cachedRange != fastLightRange)
                    {
                        fastLight.cachedRange = fastLightRange;
                        fastLight.range = data.rangeMultiplier * fastLight.cachedRange;
                    }
                }

                //Update state info
                active = shouldActivate;
            }
        }

        /// <summary>
        /// Adds a fast light for every active instance within range of the camera. It reads each
        /// builder's current buffer and currentCount, so it must run after the update calls and
        /// before the next PrepMachineLights, which resets currentCount to zero.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void GenerateFastLightData()
        {
            // Nothing is built before the first update call, so the tables below would not exist
            // yet.
            if (setup == false)
            {
                return;
            }

            // Set by OnMachineLightSettingsChanged from the light quality setting.
            if (skipAllMachineLights)
            {
                return;
            }

            Vector3 point = UL_Renderer.currentCameraPosition;

            float sqrDist, minRange, maxRange, t;

            for (int i = 0; i < 34; i++)
            {
                // When the specific-skip flag is set, the machine types listed in SkipMachineLight
                // add no fast lights. Their Unity lights are not affected here.
                if (skipSpecificMachineLights && SkipMachineLight(i)) continue;

                int[] indexLookup = builderInfoLookups[i];
                int currIndex;
                //draw all the static setups
                for (int j = 0; j < indexLookup.Length; j++)
                {
                    currIndex = indexLookup[j];
                    ref InstanceTracker tracker = ref trackers[currIndex];
                    // A builder whose tracker was never set up has had no lit machine yet, so it
                    // has no buffers to read.
                    if (tracker.setup == false)
                    {
                        continue;
                    }

                    ref int[] indexArray = ref tracker.instancesBuffer[tracker.currentBufferIndex];
                    ref BakedMachineLightData[] bakedData = ref tracker.builderInfo.bakedData.lightData;
                    for (int l = 0; l < bakedData.Length; l++)
                    {
                        for (int m = 0; m < tracker.currentCount; m++)
                        {
                            // indexArray[m] picks the machine's truth row, and l picks the baked
                            // light within it. Every row of a builder has bakedData.Length
                            // entries.
                            ref LightInstance light = ref truth[indexArray[m]][l];

                            // active holds the result of the last UpdateLights call, so culled,
                            // zero-intensity and variation-skipped lights are left out here as
                            // well.
                            if (light.hasFastLight == false || light.active == false)
                            {
                                continue;
                            }

                            sqrDist = WELVEREL_Utils.SqrDistance(point, light.cachedPosition);
                            // Both sides are squared, so no square root is needed. For example, a
                            // maxRange of 20 compares against 400.
                            maxRange = light.fastLight.maxRange * light.fastLight.maxRange;
                            if (sqrDist > maxRange)
                            {
                                continue;
                            }

                            minRange = light.fastLight.minRange * light.fastLight.minRange;
                            if (sqrDist < minRange)
                            {
                                // Inside minRange the light is added at full color.
                                UL_Renderer.Add(in light.cachedFastLightPosition, in light.fastLight.range, in light.fastLight.color, false);
                            }
                            else
                            {
                                // t falls linearly in squared distance from 1 at minRange to 0 at
                                // maxRange, and the color is scaled by t cubed. For example, with
                                // min 10, max 20 and the camera at distance 15: t = 1 - (225 -
                                // 100) / (400 - 100) ≈ 0.583, and t³ ≈ 0.198.
                                t = 1.0f - ((sqrDist - minRange) / (maxRange - minRange));
                                UL_Renderer.Add(in light.cachedFastLightPosition, in light.fastLight.range, light.fastLight.color * t * t * t, false);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lists the machine types whose fast lights GenerateFastLightData leaves out when
        /// skipSpecificMachineLights is set.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static bool SkipMachineLight(int machineTypeIndex)
        {
            MachineTypeEnum machineType = (MachineTypeEnum)machineTypeIndex;

            return  machineType == MachineTypeEnum.ResearchCore ||
                    machineType == MachineTypeEnum.Conveyor ||
                    machineType == MachineTypeEnum.Inserter ||
                    machineType == MachineTypeEnum.Chest ||
                    machineType == MachineTypeEnum.Thresher ||
                    machineType == MachineTypeEnum.TransitPole;
        }

        /// <summary>
        /// Both flags are rewritten together from a single setting read, so at most one of them is
        /// true.
        /// </summary>
        private static bool skipSpecificMachineLights = false;
        private static bool skipAllMachineLights = false;
        public static void OnMachineLightSettingsChanged()
        {
            string str = SettingsMenu.GetStringSettingValue(SettingsOptions.LightQuality);
            // A match with option entry 2 sets the specific-skip flag and a match with entry 3
            // sets the skip-all flag. Any other value clears both.
            skipSpecificMachineLights = str == SettingsMenu.lightQualityOptions[2];
            skipAllMachineLights = str == SettingsMenu.lightQualityOptions[3];
        }

        private static UnityLightPool unityLightPool;
        /// <summary>
        /// Returns at once if setup never ran. Otherwise it destroys the pool's parent object
        /// together with the pooled light objects under it and drops the static tables.
        /// </summary>
        public static void Shutdown()
        {
            if (!setup)
                return;

            trackers = null;

            if (unityLightPool.parentXfm != null)
            {
                Object.Destroy(unityLightPool.parentXfm.gameObject);
            }
            unityLightPool = null;
            SettingsMenu.UnregisterCallbackOnSettingChanged(SettingsOptions.LightQuality, OnMachineLightSettingsChanged);
            globalCookieTextureLookup = null;
            lastUsedCookieIndex = -1;
            // Clearing the flag makes the next SetupIfNeeded rebuild the lookups, trackers, truth
            // rows and light pool from scratch.
            setup = false;
        }

        #region Cleanup Stuff

        /// <summary>
        /// Must run after every update call for this machine type in a frame. It frees the rows of
        /// previous-frame positions that no current machine claimed, using positions in the
        /// previous-frame buffer.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ExecuteCleanupMachineLights(GPUI_Manager.MachineGpuiUpdateType updateMode, MachineTypeEnum machineType)
        {
            SetupIfNeeded();

            //Get our list of builder info that matches this machine type
            ref int[] indexLookups = ref builderInfoLookups[(int)machineType];
            int currIndex;

            for (int i = 0; i < indexLookups.Length; i++)
            {
                currIndex = indexLookups[i];

                ref InstanceTracker tracker = ref trackers[currIndex];
                if (tracker.setup == false)
                {
                    continue;
                }

                // There are two cases. Either previous positions at or past the expected cursor
                // were never reached this frame, or passed-over positions were queued during the
                // updates.
                if (tracker.currentCount + tracker.currToPrevOffset < tracker.prevCount || tracker.indicesToCleanup.Count > 0)
                {
                    ref BakedMachineLightData[] bakedData = ref tracker.builderInfo.bakedData.lightData;
                    ref int[] lastFrameIndices = ref tracker.instancesBuffer[tracker.prevBufferIndex];
                    ref int[] currFrameIndices = ref tracker.instancesBuffer[tracker.currentBufferIndex];

                    int indexToCleanup;
                    for (int j = 0; j < tracker.indicesToCleanup.Count; j++)
                    {
                        indexToCleanup = tracker.indicesToCleanup[j];

                        // Queued values are positions in the previous-frame buffer, not truth row
                        // indices.
                        ClearIndex(indexToCleanup,  ref tracker, ref lastFrameIndices, ref bakedData);
                    }

                    // For example, if five machines were recorded last frame and the cursor ended
                    // at currentCount 3 with offset 1, position 4 is cleared because its machine
                    // never showed up this frame.
                    for (int j = tracker.currentCount + tracker.currToPrevOffset; j < tracker.prevCount; ++j)
                    {
                        //cleanup whats left
                        ClearIndex(j, ref tracker, ref lastFrameIndices, ref bakedData);
                    }
                }

                // Emptied each frame for every set-up tracker, so stale positions never carry into
                // the next frame.
                tracker.indicesToCleanup.Clear();
            }
        }

        /// <summary>
        /// Must run once per frame for this machine type, before its update calls. It turns this
        /// frame's buffer into the previous one and restarts the counters.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void PrepMachineLights(GPUI_Manager.MachineGpuiUpdateType updateMode, MachineTypeEnum machineType)
        {
            SetupIfNeeded();

            //Get our list of builder info that matches this machine type
            ref int[] indexLookups = ref builderInfoLookups[(int)machineType];
            int currIndex;

            for (int i = 0; i < indexLookups.Length; i++)
            {
                currIndex = indexLookups[i];

                ref InstanceTracker tracker = ref trackers[currIndex];
                if (tracker.setup == false)
                {
                    continue;
                }

                tracker.prevCount = tracker.currentCount;
                tracker.currentCount = 0;
                tracker.addedMachineCount = 0;
                tracker.currToPrevOffset = 0;
                // After the swap, the buffer being written was last filled two frames ago. It is
                // overwritten from position 0 as machines arrive.
                int temp = tracker.prevBufferIndex;
                tracker.prevBufferIndex = tracker.currentBufferIndex;
                tracker.currentBufferIndex = temp;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void ClearIndex(in int indexToCleanup, ref InstanceTracker instanceTracker, ref int[] buffer, ref BakedMachineLightData[] lightData)
        {
            // The row goes back to the free stack. Its array is not cleared here; a create method
            // replaces it when the row is reused.
            freeIndices.Push(buffer[indexToCleanup]);

            //reset our light instance truth index, as its reserved for a potentially new streaming instance
            if (truth[buffer[indexToCleanup]].Length > 0 && truth[buffer[indexToCleanup]][0].instRef.GetStreamedMachineInstance(out IStreamedMachineInstance instRef))
            {
                // Setting both indices to -1 sends the machine down the new-instance path on its
                // next update, so it gets a fresh row.
                ref StreamedMachineCommonData commonInfo = ref instRef.GetCommonData();
                commonInfo.lightStreamingTruthIndex = -1;
                commonInfo.prevLightStreamingIndex = -1;
            }

            // Loops over the builder's baked lights, which matches the row length allocated at
            // creation.
            for (int l = 0; l < lightData.Length; l++)
            {
                ref LightInstance inst = ref truth[buffer[indexToCleanup]][l];
                if (inst.hasUnityLight)
                {
                    // Returns the Unity light to the pool, which also disables it.
                    unityLightPool.CleanupObject(ref unityLightPool.allItems[inst.unityLightID]);
                }
                truth[buffer[indexToCleanup]][l].isInUse = false;
            }
        }
        #endregion

        #region Light Variation Code:

        /// <summary>
        /// Records one visible machine in the current buffer and updates its lights. Machine lights
        /// are matched to the previous frame by position: a match keeps the row, while a jump
        /// forward queues the skipped previous positions for cleanup. The only difference from
        /// UpdateMachineLights is that new rows honour the builder's light variation mask.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void UpdateMachineLightsWithVariations<MachType, MachDef>(GPUI_Manager.MachineGpuiUpdateType updateMode, MachineTypeEnum machineType, in GenericMachineInstanceRef instRef, BuilderInfo builderInfo, System.Span<Matrix4x4> worldMatrices, ref StreamedMachineData<MachType, MachDef> visData) where MachType : struct, IMachineInstance<MachType, MachDef>, IMachineInstance<MachType> where MachDef : MachineDefinition<MachType, MachDef>
        {
            // An early return leaves the machine out of the current buffer this frame. Its
            // previous position is then freed, either as a skipped position or as a trailing one.
            if (Player.instance.cheats.hideMachineLights || builderInfo.bakedData.hasLightData == false) return;

            SetupIfNeeded();
            ref InstanceTracker instanceTracker = ref trackers[builderInfo.buildableUID];

            if (instanceTracker.setup == false)
            {
                // The first lit machine of a builder sets up its tracker.
                instanceTracker.Setup(builderInfo);
            }

            ref int[] lastFrameIndices = ref instanceTracker.instancesBuffer[instanceTracker.prevBufferIndex];
            ref int[] curFrameIndices = ref instanceTracker.instancesBuffer[instanceTracker.currentBufferIndex];
            ref BakedMachineLightData[] bakedData = ref builderInfo.bakedData.lightData;

            // A negative value marks a machine that has never had lights or whose row was freed by
            // ClearIndex.
            if (visData.commonData.prevLightStreamingIndex < 0)
            {
                //Spawning new instance
                instanceTracker.currToPrevOffset--;
                CreateLightInstanceWithVariations<MachType, MachDef>(ref builderInfo, ref bakedData, ref instanceTracker, ref curFrameIndices, instRef, ref visData);
                instanceTracker.addedMachineCount++;
            }
            else if (visData.commonData.prevLightStreamingIndex != (instanceTracker.currentCount + instanceTracker.currToPrevOffset))
            {
                //Didn't spawn new, need to cleanup a few, or put it in its spot
                int count = visData.commonData.prevLightStreamingIndex - (instanceTracker.currentCount + instanceTracker.currToPrevOffset);
                // For example, at currentCount 1 and offset 0 a machine previously at position 3
                // gives count 2. Positions 1 and 2 are queued for cleanup and the offset becomes
                // 2. If count is negative, nothing is queued and the offset moves back.
                for (int i = instanceTracker.currentCount + instanceTracker.currToPrevOffset; i < instanceTracker.currentCount + instanceTracker.currToPrevOffset + count; ++i)
                {
                    instanceTracker.indicesToCleanup.Add(i);
                }
                instanceTracker.currToPrevOffset += count;
                //Put at my spot
                curFrameIndices[instanceTracker.currentCount] = visData.commonData.lightStreamingTruthIndex;
            }
            else
            {
                // The machine sits exactly at the expected previous position, so its row is
                // carried over unchanged.
                curFrameIndices[instanceTracker.currentCount] = visData.commonData.lightStreamingTruthIndex;
            }

            // Static lights read their matrix only when this update includes static meshes.
            bool useWorldMatrix = (updateMode & GPUI_Manager.MachineGpuiUpdateType.StaticMeshes) != 0;
            UpdateLightTransform(ref bakedData, ref instanceTracker, ref truth[curFrameIndices[instanceTracker.currentCount]], builderInfo, useWorldMatrix, worldMatrices, ref visData);
            // Saves this frame's position so the next frame's matching can compare against it.
            visData.commonData.prevLightStreamingIndex = instanceTracker.currentCount;

            instanceTracker.currentCount++;

            // The buffer grows right after the increment so the next write index fits. For
            // example, length 32 becomes 64 once currentCount reaches 32.
            if (curFrameIndices.Length <= instanceTracker.currentCount)
            {
                //already got null ref checked, just resize
                instanceTracker.ResizeBuffers(instanceTracker.currentCount * 2);
            }
        }

        /// <summary>
        /// Allocates a truth row for a new machine, takes a pooled Unity light for each baked light
        /// that uses one, and seeds the light values from the animation proxies. Lights left out of
        /// the chosen variation get skip set.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CreateLightInstanceWithVariations<MachType, MachDef>(ref BuilderInfo builderInfo, ref BakedMachineLightData[] bakedData, ref InstanceTracker instanceTracker, ref int[] buffer, GenericMachineInstanceRef instRef, ref StreamedMachineData<MachType, MachDef> visData) where MachType : struct, IMachineInstance<MachType, MachDef>, IMachineInstance<MachType> where MachDef : MachineDefinition<MachType, MachDef>
        {
            // buffer aliases the tracker's array element, so it sees the array that ResizeBuffers
            // puts in its place.
            while (instanceTracker.currentCount >= buffer.Length)
            {
                instanceTracker.ResizeBuffers(buffer.Length * 2);
            }
            // Doubles the truth rows until at least one free index exists.
            while (freeIndices.Count <= 0)
            {
                ResizeTruth(truth.Length * 2);
            }
            buffer[instanceTracker.currentCount] = freeIndices.Pop();

            // Stores the row on the machine so later frames can put it back into the current
            // buffer.
            visData.commonData.lightStreamingTruthIndex = buffer[instanceTracker.currentCount];

            // A fresh array, so every field of every light starts at its default value.
            truth[buffer[instanceTracker.currentCount]] = new LightInstance[bakedData.Length];

            int variationIndex = instRef.GetCommonInfo().variationIndex;
            // A negative variation index falls back to variation 0.
            variationIndex = variationIndex < 0 ? 0 : variationIndex;
            ref bool[] variationMask = ref builderInfo.lightVariationMask[variationIndex];
            bool hasVariations = builderInfo.hasVariations;

            for (int i = 0; i < bakedData.Length; i++)
            {
                ref LightInstance inst = ref truth[buffer[instanceTracker.currentCount]][i];
                ref BakedMachineLightData data = ref bakedData[i];
                ref MachineLightProxy bakedLightData = ref visData.animState.lightProxies[i];

                inst.instRef = instRef;
                inst.isInUse = true;
                // The mask is read only when the builder has variations; otherwise every light is
                // used.
                inst.skip = hasVariations ? !variationMask[i] : false;
                // The default position makes the first matrix update see movement and write the
                // transform.
                inst.cachedPosition = FactorySimManager.STREAMING_DEFAULT_POSITION;

                if (data.useUnityLight)
                {
                    inst.hasUnityLight = true;
                    // The whole row and the index are passed so the pool can write unityLightID
                    // into this element, which inst aliases.
                    unityLightPool.InstantiateObject(ref truth[buffer[instanceTracker.currentCount]], in i);
                    ref UnityLightInstance lightInstance = ref unityLightPool.allItems[inst.unityLightID];

                    lightInstance.xfm.position = FactorySimManager.STREAMING_DEFAULT_POSITION;
                    // active starts false, so the first update that activates the light flips
                    // Light.enabled on.
                    inst.active = false;

                    // A pooled light keeps whatever settings its previous user left behind. Each
                    // property below is compared with its cache and written only when it differs.
                    if (lightInstance.isSpotLight != data.isSpotLight)
                    {
                        lightInstance.light.type = (data.isSpotLight) ? LightType.Spot : LightType.Point;
                        lightInstance.isSpotLight = data.isSpotLight;
                    }

                    if (lightInstance.cachedColor != bakedLightData.color)
                    {
                        lightInstance.light.color = bakedLightData.color;
                        lightInstance.cachedColor = bakedLightData.color;
                    }

                    if (lightInstance.cachedIntensity != bakedLightData.intensity)
                    {
                        lightInstance.light.intensity = bakedLightData.intensity;
                        lightInstance.cachedIntensity = bakedLightData.intensity;
                    }

                    if (lightInstance.cachedRange != bakedLightData.range)
                    {
                        lightInstance.light.range = bakedLightData.range;
                        lightInstance.cachedRange = bakedLightData.range;
                    }

                    if (data.isSpotLight && lightInstance.cachedAngle != data.angle)
                    {
                        lightInstance.light.spotAngle = data.angle;
                        lightInstance.cachedAngle = data.angle;
                    }

                    // Cookies are looked up by the cookieID assigned in InstanceTracker.Setup. A
                    // light that no longer uses a cookie has it removed and its cached ID reset to
                    // -1.
                    if (data.useCookie)
                    {
                        if (lightInstance.hasCookie == false)
                        {
                            lightInstance.light.cookie = globalCookieTextureLookup[data.cookieID];
                            lightInstance.cachedCookieID = data.cookieID;
                            lightInstance.hasCookie = true;
                        }
                        else if (lightInstance.cachedCookieID != data.cookieID)
                        {
                            lightInstance.light.cookie = globalCookieTextureLookup[data.cookieID];
                            lightInstance.cachedCookieID = data.cookieID;
                        }
                    }
                    else if (lightInstance.hasCookie == true)
                    {
                        lightInstance.light.cookie = null;
                        lightInstance.hasCookie = false;
                        lightInstance.cachedCookieID = -1;
                    }
                }
                else
                {
                    inst.hasUnityLight = false;
                }

                if (data.useFastLight)
                {
                    inst.hasFastLight = true;

                    // Seeds the fast light from the baked proxy values. UpdateLights recomputes it
                    // when proxy intensity or color differs from the zero caches.
                    inst.fastLight.color = bakedLightData.color * bakedLightData.intensity * data.intensityMultiplier;
                    inst.fastLight.range = bakedLightData.range * data.rangeMultiplier;
                    inst.fastLight.minRange = data.minRange;
                    inst.fastLight.maxRange = data.maxRange;
                }
                else
                {
                    inst.hasFastLight = false;
                }
            }
        }

        /// <summary>
        /// Works out distance culling and dimming once per machine, then updates each baked light
        /// with or without a matrix depending on whether it is static and whether static meshes are
        /// being updated.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void UpdateLightTransform<MachType, MachDef>(ref BakedMachineLightData[] bakedData, ref InstanceTracker instanceTracker, ref LightInstance[] truthInstance, BuilderInfo builderInfo, in bool updateStatics, System.Span<Matrix4x4> worldMatrices, ref StreamedMachineData<MachType, MachDef> visData) where MachType : struct, IMachineInstance<MachType, MachDef>, IMachineInstance<MachType> where MachDef : MachineDefinition<MachType, MachDef>
        {
            // Culling applies only to builders that have Unity lights and only beyond the maximum
            // light distance.
            bool cullLight = builderInfo.bakedData.hasUnityLights && (visData.commonData.curPlayerSqrDist > instanceTracker.sqrMaxLightDistance);

            // Dimming falls linearly in squared distance between the two limits. For example, with
            // limits 400 and 1600 and a player at 900, dimming = 1 - 500 / 1200 ≈ 0.583. Inside
            // the minimum it is 1.0.
            float lightDimming = (!cullLight && visData.commonData.curPlayerSqrDist > instanceTracker.sqrMinLightDistance) ? 1.0f - (visData.commonData.curPlayerSqrDist - instanceTracker.sqrMinLightDistance) / (instanceTracker.sqrMaxLightDistance - instanceTracker.sqrMinLightDistance) : 1.0f;

            for (int i = 0, count = bakedData.Length; i < count; ++i)
            {
                ref BakedMachineLightData bakedInst = ref bakedData[i];
                // Static lights read the matrix only when static meshes are being updated, and
                // non-static lights read it on every call.
                if (updateStatics && bakedInst.isStatic)
                {
                    truthInstance[i].UpdateLights(ref visData.animState.lightProxies[i], ref bakedInst, in worldMatrices[bakedInst.matrixIndex], in cullLight, in lightDimming);
                }
                else if (bakedInst.isStatic)
                {
                    truthInstance[i].UpdateLights(ref visData.animState.lightProxies[i], ref bakedInst, in cullLight, in lightDimming);
                }
                else if (!bakedInst.isStatic)
                {
                    truthInstance[i].UpdateLights(ref visData.animState.lightProxies[i], ref bakedInst, in worldMatrices[bakedInst.matrixIndex], in cullLight, in lightDimming);
                }
                else if (!bakedInst.isParamsStatic)
                {
                    truthInstance[i].UpdateLights(ref visData.animState.lightProxies[i], ref bakedInst, in cullLight, in lightDimming);
                }
            }
        }
        #endregion

        #region Regular Updaterino

        //We need to ditch null checks, and just assume they are valid
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void UpdateMachineLights<MachType, MachDef>(GPUI_Manager.MachineGpuiUpdateType updateMode, MachineTypeEnum machineType, in GenericMachineInstanceRef instRef, BuilderInfo builderInfo, System.Span<Matrix4x4> worldMatrices, ref StreamedMachineData<MachType, MachDef> visData) where MachType : struct, IMachineInstance<MachType, MachDef>, IMachineInstance<MachType> where MachDef : MachineDefinition<MachType, MachDef>
        {
            // Follows the same matching flow as UpdateMachineLightsWithVariations, except that new
            // rows never skip lights.
            if (builderInfo.bakedData.hasLightData == false || Player.instance.cheats.hideMachineLights) return;

            SetupIfNeeded();
            ref InstanceTracker instanceTracker = ref trackers[builderInfo.buildableUID];

            if (instanceTracker.setup == false)
            {
                instanceTracker.Setup(builderInfo);
            }

            ref int[] curFrameIndices = ref instanceTracker.instancesBuffer[instanceTracker.currentBufferIndex];
            ref BakedMachineLightData[] bakedData = ref builderInfo.bakedData.lightData;

            if (visData.commonData.prevLightStreamingIndex < 0)
            {
                //Spawning new instance
                instanceTracker.currToPrevOffset--;
                CreateLightInstance<MachType, MachDef>(ref bakedData, ref instanceTracker, ref curFrameIndices, instRef, ref visData);
                instanceTracker.addedMachineCount++;
            }
            else if (visData.commonData.prevLightStreamingIndex != (instanceTracker.currentCount + instanceTracker.currToPrevOffset))
            {
                //Didn't spawn new, need to cleanup a few, or put it in its spot
                int count = visData.commonData.prevLightStreamingIndex - (instanceTracker.currentCount + instanceTracker.currToPrevOffset);
                // Previous positions from the cursor up to this machine's old position are queued
                // for cleanup. The offset then jumps so the following machines are matched from
                // here.
                for (int i = instanceTracker.currentCount + instanceTracker.currToPrevOffset; i < instanceTracker.currentCount + instanceTracker.currToPrevOffset + count; ++i)
                {
                    instanceTracker.indicesToCleanup.Add(i);
                }
                instanceTracker.currToPrevOffset += count;
                //Put at my spot
                curFrameIndices[instanceTracker.currentCount] = visData.commonData.lightStreamingTruthIndex;
            }
            else
            {
                curFrameIndices[instanceTracker.currentCount] = visData.commonData.lightStreamingTruthIndex;
            }

            bool useWorldMatrix = (updateMode & GPUI_Manager.MachineGpuiUpdateType.StaticMeshes) != 0;
            UpdateLightTransform(ref bakedData, ref instanceTracker, ref truth[curFrameIndices[instanceTracker.currentCount]], builderInfo, useWorldMatrix, worldMatrices, ref visData);
            // Saves this frame's position for the next frame's matching.
            visData.commonData.prevLightStreamingIndex = instanceTracker.currentCount;

            instanceTracker.currentCount++;

            if (curFrameIndices.Length <= instanceTracker.currentCount)
            {
                //already got null ref checked, just resize
                instanceTracker.ResizeBuffers(instanceTracker.currentCount * 2);
            }
        }

        /// <summary>
        /// Same as CreateLightInstanceWithVariations, except that no variation mask is read and
        /// skip is false for every light.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CreateLightInstance<MachType, MachDef>(ref BakedMachineLightData[] bakedData, ref InstanceTracker instanceTracker, ref int[] buffer, GenericMachineInstanceRef instRef, ref StreamedMachineData<MachType, MachDef> visData) where MachType : struct, IMachineInstance<MachType, MachDef>, IMachineInstance<MachType> where MachDef : MachineDefinition<MachType, MachDef>
        {
            // buffer aliases the tracker's array element, so it sees the array that ResizeBuffers
            // puts in its place.
            while (instanceTracker.currentCount >= buffer.Length)
            {
                instanceTracker.ResizeBuffers(buffer.Length * 2);
            }
            while (freeIndices.Count <= 0)
            {
                ResizeTruth(truth.Length * 2);
            }
            buffer[instanceTracker.currentCount] = freeIndices.Pop();

            visData.commonData.lightStreamingTruthIndex = buffer[instanceTracker.currentCount];

            truth[buffer[instanceTracker.currentCount]] = new LightInstance[bakedData.Length];

            for (int i = 0; i < bakedData.Length; i++)
            {
                ref LightInstance inst = ref truth[buffer[instanceTracker.currentCount]][i];
                ref BakedMachineLightData data = ref bakedData[i];
                ref MachineLightProxy bakedLightData = ref visData.animState.lightProxies[i];

                inst.instRef = instRef;
                inst.isInUse = true;
                inst.skip = false;
                inst.cachedPosition = FactorySimManager.STREAMING_DEFAULT_POSITION;

                if (data.useUnityLight)
                {
                    inst.hasUnityLight = true;
                    // Passes the row and the index so the pool writes unityLightID into the
                    // element that inst refers to.
                    unityLightPool.InstantiateObject(ref truth[buffer[instanceTracker.currentCount]], in i);
                    ref UnityLightInstance lightInstance = ref unityLightPool.allItems[inst.unityLightID];

                    lightInstance.xfm.position = FactorySimManager.STREAMING_DEFAULT_POSITION;
                    inst.active = false;

                    if (lightInstance.isSpotLight != data.isSpotLight)
                    {
                        lightInstance.light.type = (data.isSpotLight) ? LightType.Spot : LightType.Point;
                        lightInstance.isSpotLight = data.isSpotLight;
                    }

                    if (lightInstance.cachedColor != bakedLightData.color)
                    {
                        lightInstance.light.color = bakedLightData.color;
                        lightInstance.cachedColor = bakedLightData.color;
                    }

                    if (lightInstance.cachedIntensity != bakedLightData.intensity)
                    {
                        lightInstance.light.intensity = bakedLightData.intensity;
                        lightInstance.cachedIntensity = bakedLightData.intensity;
                    }

                    if (lightInstance.cachedRange != bakedLightData.range)
                    {
                        lightInstance.light.range = bakedLightData.range;
                        lightInstance.cachedRange = bakedLightData.range;
                    }

                    if (data.isSpotLight && lightInstance.cachedAngle != data.angle)
                    {
                        lightInstance.light.spotAngle = data.angle;
                        lightInstance.cachedAngle = data.angle;
                    }

                    if (data.useCookie)
                    {
                        if (lightInstance.hasCookie == false)
                        {
                            lightInstance.light.cookie = globalCookieTextureLookup[data.cookieID];
                            lightInstance.cachedCookieID = data.cookieID;
                            lightInstance.hasCookie = true;
                        }
                        else if (lightInstance.cachedCookieID != data.cookieID)
                        {
                            lightInstance.light.cookie = globalCookieTextureLookup[data.cookieID];
                            lightInstance.cachedCookieID = data.cookieID;
                        }
                    }
                    else if (lightInstance.hasCookie == true)
                    {
                        lightInstance.light.cookie = null;
                        lightInstance.hasCookie = false;
                        lightInstance.cachedCookieID = -1;
                    }
                }
                else
                {
                    inst.hasUnityLight = false;
                }

                if (data.useFastLight)
                {
                    inst.hasFastLight = true;

                    inst.fastLight.color = bakedLightData.color * bakedLightData.intensity * data.intensityMultiplier;
                    inst.fastLight.range = bakedLightData.range * data.rangeMultiplier;
                    inst.fastLight.minRange = data.minRange;
                    inst.fastLight.maxRange = data.maxRange;
                }
                else
                {
                    inst.hasFastLight = false;
                }
            }
        }
        #endregion

        /// <summary>
        /// The per-light data for UL_Renderer. color already includes intensity and its multiplier,
        /// and range already includes rangeMultiplier.
        /// </summary>
        public struct FastLightInstance
        {
            public Color color;
            public float cachedIntensity;

            /// <summary>
            /// Compared with the proxy's sRGB color to decide whether the linear color needs
            /// recomputing.
            /// </summary>
            public Color cachedSRGBColor;

            public float range;
            public float cachedRange;
            /// <summary>
            /// Unsquared fade distances. GenerateFastLightData squares them on every pass.
            /// </summary>
            public float minRange;
            public float maxRange;
        }

        /// <summary>
        /// One pooled Unity light. Its cached fields mirror the last values written to the Light,
        /// so unchanged values are not written again.
        /// </summary>
        public struct UnityLightInstance
        {
            public Transform xfm;
            public Light light;
            public bool isSpotLight;
            public Quaternion cachedRotation;
            public Color cachedColor;
            /// <summary>
            /// Both caches start at -1, so the first non-negative value is always written.
            /// </summary>
            public float cachedRange;
            public float cachedIntensity;
            public float cachedAngle;
            /// <summary>
            /// Set to -1 when the light has no cookie.
            /// </summary>
            public int cachedCookieID;
            public bool hasCookie;

            /// <summary>
            /// The transform's instance ID, used as the key in objLookup and in the used and unused
            /// sets.
            /// </summary>
            public int id;
        }

        /// <summary>
        /// Owns the cloned Unity lights. IDs move between the unused queue and the used set, while
        /// allItems holds the light data and objLookup maps each ID to its slot.
        /// </summary>
        private class UnityLightPool
        {
            /// <summary>
            /// True when no idle light is left to hand out.
            /// </summary>
            public bool isFull { get { return unusedItems.Count == 0; } }
            private readonly Queue<int> unusedItems = new Queue<int>();
            private readonly HashSet<int> usedItems = new HashSet<int>();
            public UnityLightInstance[] allItems = new UnityLightInstance[INITIAL_INSTANCE_ARRAY_COUNT];
            public Light template;
            public Transform parentXfm;

            /// <summary>
            /// Maps a transform instance ID to its index in allItems.
            /// </summary>
            private readonly Dictionary<int, int> objLookup = new Dictionary<int, int>();

            private static Vector3 zeroVector = Vector3.one;

            /// <summary>
            /// Parents the pool under ObjectPool.poolsGroup and creates one light for each starting
            /// slot in allItems.
            /// </summary>
            public void Setup(Light light)
            {
                GameObject go = new GameObject("Machine Light Proxy Pool");
                parentXfm = go.transform;
                parentXfm.SetParent(ObjectPool.poolsGroup);
                parentXfm.position = Vector3.zero;
                parentXfm.rotation = Quaternion.identity;
                parentXfm.localScale = Vector3.one;

                template = light;
                template.enabled = false;

                // totalItems stays below the array length throughout this loop, so it creates
                // exactly as many lights as allItems starts with.
                for (int i = 0; i < allItems.Length; i++)
                {
                    AddItem();
                }
            }

            private int totalItems;

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            private void AddItem()
            {
                // The array doubles when full. For example, adding the 33rd light grows it from 32
                // to 64.
                if (totalItems >= allItems.Length)
                {
                    //expand the array!
                    System.Array.Resize(ref allItems, totalItems * 2);
                }

                // The clone copies the template, including its disabled state and black,
                // zero-intensity settings.
                Light l = UnityEngine.Object.Instantiate(template, parentXfm);

                allItems[totalItems].light = l;
                allItems[totalItems].xfm = l.transform;
                allItems[totalItems].id = l.transform.GetInstanceID();
                allItems[totalItems].isSpotLight = (l.type == LightType.Spot);
                // The -1 caches make the first real intensity and range always get written.
                allItems[totalItems].cachedIntensity = -1;
                allItems[totalItems].cachedRange = -1;
                allItems[totalItems].xfm.position = FactorySimManager.STREAMING_DEFAULT_POSITION;

                objLookup[allItems[totalItems].id] = totalItems;
                unusedItems.Enqueue(allItems[totalItems].id);
                totalItems++;
            }

            private void ExpandPool()
            {
                // Grows by 20 percent, rounded up and capped at 50. For example, 32 items add 7
                // more, and 300 items add 50.
                int count = Mathf.Min(50, Mathf.CeilToInt((totalItems * 0.2f)));
                for (int i = 0; i < count; i++)
                {
                    //expand the pool a bit
                    AddItem();
                }
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void CleanupObject(ref UnityLightInstance obj)
            {
                // An ID goes back to the queue only if it is currently in use, so cleaning the
                // same light twice does not queue it twice. Disabling happens either way.
                if (usedItems.Contains(obj.id))
                {
                    usedItems.Remove(obj.id);
                    unusedItems.Enqueue(obj.id);
                }
                obj.light.enabled = false;
            }

            /// <summary>
            /// Disables every light in use and returns all of their IDs to the queue.
            /// </summary>
            public void CleanupAll()
            {
                foreach (int u in usedItems)
                {
                    allItems[objLookup[u]].light.enabled = false;
                    unusedItems.Enqueue(u);
                }
                usedItems.Clear();
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void InstantiateObject(ref LightInstance[] array, in int targetIndex)
            {
                // Grows the pool when no idle light is left, so a dequeue always succeeds.
                if (unusedItems.Count == 0)
                {
                    ExpandPool();
                }

                int id = unusedItems.Dequeue();
                // Stores the allItems slot rather than the ID, so callers can index allItems
                // directly.
                array[targetIndex].unityLightID = objLookup[id];
                usedItems.Add(id);
            }
        }
    }
}
