/*
 * Builds the world matrices of each instance's parts from a base transform, set by its grid
 * footprint and yaw, then chains each baked entry onto its parent. Each instance owns a block of
 * world matrices and a block of local matrices, both selected by the job index. An entry whose
 * dynamic index is -1 uses its baked local matrix; any other entry reads that slot of the
 * instance's local block. The instance's variation index can also be reset to None.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

[BurstCompile]
public struct ComputeTransformMatricesAndSetVariantIndexJob : IJobFor
{
    [ReadOnly] public NativeArray<float4x4> CurrentLocalMatrices;
    [ReadOnly] public NativeArray<int> DynamicLocalMatrixIndex;
    [ReadOnly] public NativeArray<MachineMatrices.MatrixInstData> BakedMatrixData;

    // output
    public NativeArray<float4x4> CurrentWorldMatrices;
    // out and in
    public NativeArray<InstanceToRenderInformation> RenderingInformation;
    
    public int NumberOfWorldMatricesPerInstance;
    public int NumberOfLocalMatricesPerInstance;
    public bool ShouldSetVariantIndexToNone;

    // don't support diagonal rotations
    public static quaternion GetRotation(int eulerYRot)
    {
        // Adding 720 lifts negative yaws before the modulo; e.g. -90 gives 630 % 360 = 270. A yaw
        // that is not a multiple of 90 falls to the identity rotation.
        switch ((eulerYRot + 720) % 360)
        {
            case 0: 
                return new quaternion(0, 0, 0, 1);
            case 90: 
                return new quaternion(0, 0.707106829f, 0, 0.707106829f);
            case 180: 
                return new quaternion(0, 1, 0, 0);
            case 270: 
                return new quaternion(0, 0.707106829f, 0, -0.707106829f);
            default: 
                return new quaternion(0, 0, 0, 1);
        }
    }
    
    public void Execute(int index)
    {
        int yaw = RenderingInformation[index].YawRotation;
        Vector3Int minPos = RenderingInformation[index].MinPos;
        Vector3Int dims = RenderingInformation[index].Dims;
        // A yaw of 90 or 270 swaps the footprint's x and z extents. E.g. minPos (10,0,20), dims
        // (4,2,6) and yaw 90 give a base of (13, 0, 22), the centre of the bottom face.
        bool rotated = ((yaw + 720) % 180) != 0;
        Vector3 basePosition;
        basePosition.x = minPos.x + (rotated ? dims.z : dims.x) * 0.5f;
        basePosition.y = minPos.y;
        basePosition.z = minPos.z + (rotated ? dims.x : dims.z) * 0.5f;
        float4x4 baseMatrix = float4x4.TRS(basePosition, GetRotation(yaw), new float3(1));
        
        if (ShouldSetVariantIndexToNone)
        {
            // The element is a struct, so it is copied, changed and written back.
            var renderingInformationCopy = RenderingInformation[index];
            renderingInformationCopy.VariationIndex = VariationIndex.None;
            RenderingInformation[index] = renderingInformationCopy;
        }
        
        var instanceWorldMatrices = CurrentWorldMatrices.GetSubArray(NumberOfWorldMatricesPerInstance * index, NumberOfWorldMatricesPerInstance);
        var instanceLocalMatrices = CurrentLocalMatrices.GetSubArray(NumberOfLocalMatricesPerInstance * index, NumberOfLocalMatricesPerInstance);

        for (int i = 0; i < BakedMatrixData.Length; i++)
        {
            float4x4 localMatrix;
            int dynamicLocalMatrixIndex = DynamicLocalMatrixIndex[i];
            if (dynamicLocalMatrixIndex == -1)
            {
                localMatrix = BakedMatrixData[i].localMatrix;
            }
            else
            {
                localMatrix = instanceLocalMatrices[dynamicLocalMatrixIndex];
            }

            int parentIndex = BakedMatrixData[i].parentIndex;
            float4x4 parentMatrix;
            // A negative parent attaches the part to the base transform. Otherwise the parent's
            // world matrix is read from this instance's block, which is filled in entry order, so
            // a parent entry must come before its children.
            if (parentIndex < 0)
            {
                parentMatrix = baseMatrix;
            }
            else
            {
                parentMatrix = instanceWorldMatrices[parentIndex];
            }

            instanceWorldMatrices[i] = math.mul(parentMatrix, localMatrix);
        }
    }
}
