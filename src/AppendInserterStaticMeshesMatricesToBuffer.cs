/*
 * Burst job that, for each inserter instance passing a visibility filter, picks one matrix out of
 * that instance's group of world matrices and appends it to OutputMatrices. If HasVariationBuffer
 * is set, it then appends that instance's material property vector to OutputVariation. Both loops
 * apply the same IsVisible test in the same instance order, so the nth matrix and the nth
 * variation vector appended by one run belong to the same instance.
 */
using Unity.Collections;
using Unity.Burst;
using Unity.Jobs;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Jobified way of populating instance data 
/// </summary>
[BurstCompile]
public struct AppendInserterStaticMeshesMatricesToBuffer : IJob
{
    //input fields
    [ReadOnly]
    public NativeArray<float4x4> WorldMatrices;
    [ReadOnly]
    public NativeArray<InstanceToRenderInformation> RenderingInformation;
    [ReadOnly]
    public NativeArray<InserterDefinition.DirectionalityStatus> InserterDirectionalityStatus;

    public NativeList<float4x4> OutputMatrices;
    public NativeList<Vector4> OutputVariation;

    public int NumberOfWorldMatricesPerInstance;
    public int MatrixIndex;
    public bool IsInputIndex;
    public bool IsOutputIndex;

    public bool HasVariationBuffer;
    public bool UseVariationBufferOverride;

    /// <summary>
    /// Instances with ShowGPUIMesh off are hidden. With IsInputIndex set, only MachineInput status
    /// passes. With IsOutputIndex set, only MachineOutput or MachineToMachine pass. With neither
    /// set, every shown instance passes.
    /// </summary>
    public bool IsVisible(int index)
    {
        if (!RenderingInformation[index].ShowGPUIMesh) return false;
        var status = InserterDirectionalityStatus[index];
        var isInput = status != InserterDefinition.DirectionalityStatus.MachineInput;
        var isOutput = status != InserterDefinition.DirectionalityStatus.MachineOutput && status != InserterDefinition.DirectionalityStatus.MachineToMachine;
        if ((isInput && IsInputIndex) || (isOutput && IsOutputIndex))
        {
            return false;
        }
        return true;
    }

    public void Execute()
    {
        // Integer division: 10 matrices at 3 per instance gives 3 instances, and the trailing
        // matrix is never read.
        int numInstances = WorldMatrices.Length / NumberOfWorldMatricesPerInstance;

        for (int i = 0; i < numInstances; i++)
        {
            if (IsVisible(i))
            {
                var singleInstanceWorldMatrices = WorldMatrices.GetSubArray(NumberOfWorldMatricesPerInstance * i, NumberOfWorldMatricesPerInstance);
                // This reads WorldMatrices[N * i + MatrixIndex], so MatrixIndex must be below
                // NumberOfWorldMatricesPerInstance.
                OutputMatrices.Add(singleInstanceWorldMatrices[MatrixIndex]);
            }
        }

        if (HasVariationBuffer)
        {
            for (int i = 0; i < numInstances; i++)
            {
                if (IsVisible(i))
                {
                    if (UseVariationBufferOverride)
                    {
                        OutputVariation.Add(RenderingInformation[i].OverrideMaterialPropState);
                    }
                    else
                    {
                        OutputVariation.Add(RenderingInformation[i].MaterialPropState);
                    }
                }
            }
        }
    }
}
