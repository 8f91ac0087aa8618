/*
 * Collects, for each instance that passes the visibility filter, one chosen matrix from its block
 * of world matrices and, when a variation buffer is in use, that instance's material property
 * vector. World matrices sit in consecutive blocks of NumberOfWorldMatricesPerInstance per
 * instance, and RenderingInformation is indexed by the same instance number. Both outputs are
 * appended to, not cleared. The two passes use the same filter, so the variation entries added
 * here line up one to one with the matrices added here.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

[BurstCompile]
public struct AppendMatrixAndVariationDataToBuffer : IJob
{
    [ReadOnly] public NativeArray<float4x4> WorldMatrices;
    [ReadOnly] public NativeArray<InstanceToRenderInformation> RenderingInformation;
    public NativeList<float4x4> OutputMatrices;
    public NativeList<Vector4> OutputVariation;
    
    public int NumberOfWorldMatricesPerInstance;
    public int MatrixIndex;
    public VariationIndex MeshVariationIndex;

    public bool HasVariationBuffer;
    public bool UseVariationBufferOverride;
    public bool HideMeshes;
    public bool CheckVariation;

    private bool IsMeshVisible(int index)
    {
        // Instances flagged not to show are dropped only while HideMeshes is set.
        if (HideMeshes && !RenderingInformation[index].ShowGPUIMesh)
        {
            return false;
        }
        if (CheckVariation && RenderingInformation[index].VariationIndex != VariationIndex.None)
        {
            // Variation indices are combined bitwise: an instance passes if it shares any set bit
            // with this mesh's variation, while instances with None always pass.
            if ((RenderingInformation[index].VariationIndex & MeshVariationIndex) > 0)
            {
                return true;
            }
            return false;
        }
        
        return true;
    }

    public void Execute()
    {
        // Integer division ignores a trailing partial block; e.g. 7 matrices with 3 per instance
        // gives 2 instances.
        int instanceCount = WorldMatrices.Length / NumberOfWorldMatricesPerInstance;
        
        for (int i = 0; i < instanceCount; i++)
        {
            if (!IsMeshVisible(i))
            {
                continue;
            }
            
            var instanceWorldMatrices = WorldMatrices.GetSubArray(NumberOfWorldMatricesPerInstance * i, NumberOfWorldMatricesPerInstance);

            // E.g. with 3 matrices per instance and MatrixIndex 1, instance 2 adds
            // WorldMatrices[7].
            OutputMatrices.Add(instanceWorldMatrices[MatrixIndex]);
        }        
        // check if the gpu instancer variation buffer is in use to avoid memory setting errors where the shader is expecting a variant buffer, but the instancer instead set its own
        if (HasVariationBuffer)
        {
            for (int i = 0; i < instanceCount; i++)
            {
                if (!IsMeshVisible(i))
                {
                    continue;
                }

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
