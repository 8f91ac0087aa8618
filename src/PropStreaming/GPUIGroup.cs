#define MANUAL_BUFFER_UPDATE // Faster, but prevents sum operations on GPUI Job thread
using System;
using UnityEngine;
using System.Runtime.CompilerServices;
using GPUInstancer;

namespace PropStreaming
{
    // When the GPUIGroup is using TRS data fed directly from Props,
    // there will be alot of "empty" space that must be taken into account
    // with regards to total instance count and what is passed to the shader.
    // When all objects can simply be appended using arrays that are cleared
    // every frame, there are no empty spaces

    // Handles interfacing of props with the GPUI plugin
    // Meant to cut down on repetitive code in PropManager
    public struct GPUIGroup
    {
        public GPUIGroup(GPUInstancerPrefabPrototype prototype, int typeID)
        {
            this.prototype = prototype;
            this.typeID = typeID;

            currentArraySize = 0;
            targetArraySize = 0;
            cachedMatrixData = new Matrix4x4[0];
            matrixData = new Matrix4x4[0];

            chunkLookups = new int[841];
            aliveCounts = new int[841];
            totalCounts = new int[841];
            totalAliveCount = 0;
            totalCount = 0;
            usingForceNoGPUI = false;
            needToUpdate = false;

            lastIndex = 0;
            
            lastAffectedIndex = 999999; // because of GPUI Jobification, we should take into account previously used values, however carefully planned out
            lastZeroedStartIndex = 999999; // because of GPUI Jobification, we should take into account previously used values, however carefully planned out
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Init(int startSize)
        {
            InitializeArrays(startSize);
            targetArraySize = startSize;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SetTargetArraySize(int newTarget)
        {
            targetArraySize = newTarget;
            if (targetArraySize > currentArraySize)
            {
                ReinitializeArrays(targetArraySize);
            }

            if (targetArraySize < lastZeroedStartIndex)
            {
                ZeroOutRestOfTRSMatrixArray();
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void AppendPrefabData(
           in Matrix4x4[] matrices)
        {
            Array.Copy(matrices, 0, matrixData, lastIndex, matrices.Length);

            lastIndex += matrices.Length;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CacheMatrixData()
        {
            Array.Copy(matrixData, cachedMatrixData, matrixData.Length);
        }

        // not thread safe
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void ShowChunk(in int chunkIndex)
        {
            Array.Copy(cachedMatrixData, chunkLookups[chunkIndex], matrixData, chunkLookups[chunkIndex], totalCounts[chunkIndex]);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void HideChunk(in int chunkIndex)
        {
            Array.Fill(matrixData, PropManager.zeroMatrix, chunkLookups[chunkIndex], totalCounts[chunkIndex]);
        }

        public void Rebuild(bool updateInstanceCount = true)
        {
            UpdateBuffers(updateInstanceCount);
            needToUpdate = false;
            lastIndex = 0;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void ZeroOutRestOfTRSMatrixArray()
        {
            int max = Mathf.Min(lastZeroedStartIndex, matrixData.Length);
            for (int i = lastIndex; i < max; i++)
            {
                matrixData[i] = PropManager.zeroMatrix;
            }
            lastZeroedStartIndex = lastIndex;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void UpdateBuffers(bool updateInstanceCount = true)
        {
            int lastIndexToProcess = Mathf.Min
                (
                    Mathf.Max(lastAffectedIndex, lastIndex),
                    currentArraySize
                );
#if MANUAL_BUFFER_UPDATE
            if (currentArraySize > 0)
            {
                try
                {
                    GPUInstancerAPI.UpdateVisibilityBufferWithMatrix4x4Array
                    (
                        manager: GameLogic.instance.gpuiPrefabManager,
                        prototype: prototype,
                        matrices: ref matrixData,
                        offset: 0,
                        min: 0,
                        max: lastIndexToProcess
                    );
                }
                catch (Exception ex)
                {
                    UnityEngine.Debug.LogException(ex, prototype);
                    UnityEngine.Debug.LogError($"Error processing {prototype} with {currentArraySize}/{matrixData.Length} array size and last index: {lastIndexToProcess}", prototype);
                }
            }
#endif
            if (updateInstanceCount)
            {
                GPUInstancerAPI.SetInstanceCount(GameLogic.instance.gpuiPrefabManager, prototype, lastIndex);

                lastAffectedIndex = lastIndex;
            }
        }

        public void EnsureSupplementalChunkArraySize()
        {
            if (chunkLookups.Length != VoxelManager.GetNumChunks())
            {
                Array.Resize(ref chunkLookups, VoxelManager.GetNumChunks());
            }
            if (aliveCounts.Length != VoxelManager.GetNumChunks())
            {
                Array.Resize(ref aliveCounts, VoxelManager.GetNumChunks());
            }
            if (totalCounts.Length != VoxelManager.GetNumChunks())
            {
                Array.Resize(ref totalCounts, VoxelManager.GetNumChunks());
            }
        }

        private void InitializeArrays(int arraySize)
        {
            try
            {
                var gpuiManager = GameLogic.instance.gpuiPrefabManager;
                var p = prototype;
                if (!gpuiManager.prototypeList.Contains(p))
                {
                    GPUInstancerAPI.AddPrototoypeToManager(gpuiManager, p);
                    GPUInstancerAPI.InitializePrototype(gpuiManager, p);
                }
                GPUInstancerAPI.SetInstanceCount(gpuiManager, p, 0);
            }
            catch (Exception) { }

            EnsureSupplementalChunkArraySize();
            matrixData = new Matrix4x4[arraySize];
            cachedMatrixData = new Matrix4x4[arraySize];
            if (arraySize > 0)
            {
                GPUInstancerAPI.InitializeWithMatrix4x4Array(GameLogic.instance.gpuiPrefabManager, prototype, matrixData);
            }

            currentArraySize = arraySize;
        }
        private void ReinitializeArrays(int arraySize)
        {
            EnsureSupplementalChunkArraySize();
            Array.Resize(ref matrixData, arraySize);
            Array.Resize(ref cachedMatrixData, arraySize);

            if (arraySize > 0)
            {
                GPUInstancerAPI.InitializeWithMatrix4x4Array(GameLogic.instance.gpuiPrefabManager, prototype, matrixData);
            }

            currentArraySize = arraySize;
        }

        [NonSerialized] public GPUInstancerPrefabPrototype prototype;
        [NonSerialized] public int typeID;
        int currentArraySize;
        int targetArraySize;
        [NonSerialized] public Matrix4x4[] cachedMatrixData;
        [NonSerialized] public Matrix4x4[] matrixData;
        [NonSerialized] public int[] chunkLookups;
        [NonSerialized] public int[] aliveCounts;
        [NonSerialized] public int[] totalCounts;
        [NonSerialized] public int totalAliveCount;
        [NonSerialized] public int totalCount;
        [NonSerialized] public bool usingForceNoGPUI;
        [NonSerialized] public bool needToUpdate;
        [NonSerialized] public int lastIndex;
        int lastZeroedStartIndex;
        int lastAffectedIndex;
    }
}
