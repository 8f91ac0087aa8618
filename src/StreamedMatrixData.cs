/*
 * Per-type native matrix storage holding baked matrices, local dynamic and world float4x4 arrays,
 * per-instance render info, inserter directionality statuses and a total count.
 * LocalMatrixUpdateData holds an array of these.
 */
using Unity.Collections;

public struct StreamedMatrixData
{
    public NativeArray<MachineMatrices.MatrixInstData> BakedMatrixData;
    public NativeArray<Unity.Mathematics.float4x4> CurrentLocalDynamicMatrices;
    public NativeArray<InstanceToRenderInformation> RenderingInformation;
    public NativeArray<Unity.Mathematics.float4x4> CurrentWorldMatrices;
    public NativeList<InserterDefinition.DirectionalityStatus> InserterDirectionalityStatuses;
    public int TotalCount;
}
