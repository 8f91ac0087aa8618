using System.Runtime.CompilerServices;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Makes one copy of the input mesh per spot, then applies DeformationMatrix. DeformMeshJob later
/// bends each copy in place.
/// </summary>
[BurstCompile]
public struct PrepareOutputMeshJob : IJob
{
    // injected
    [ReadOnly] public NativeArray<float3> SpotPositions;
    [ReadOnly] public NativeArray<VertexAttributeDescriptor> InputMeshAttributeDescriptors;
    [ReadOnly] public Mesh.MeshData InputMeshData;
    public Mesh.MeshData WritableMeshData;
    public float4x4 DeformationMatrix;


    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Execute()
    {
        // Holds one full copy of the vertices per spot. For example, 100 vertices and 4 spots give
        // 400 vertices, using the input layout unchanged.
        WritableMeshData.SetVertexBufferParams(InputMeshData.vertexCount * SpotPositions.Length, InputMeshAttributeDescriptors);


        // Copies each vertex stream separately, because attributes can be spread over several
        // streams.
        for (var i = 0; i < InputMeshData.vertexBufferCount; ++i)
        {
            var writableMeshVertexDataStream = WritableMeshData.GetVertexData<byte>(i);
            var inputMeshVertexDataStream = InputMeshData.GetVertexData<byte>(i);

            for (var spotIndex = 0; spotIndex < SpotPositions.Length; ++spotIndex)
            {
                // Copy k starts at byte offset k times the stream length, so spot k owns vertices
                // k*vertexCount up to (k+1)*vertexCount.
                NativeArray<byte>.Copy(inputMeshVertexDataStream, 0, writableMeshVertexDataStream,
                    inputMeshVertexDataStream.Length * spotIndex, inputMeshVertexDataStream.Length);
            }
        }


        // Prepare Index Buffer
        /////////////////////////

        // A mesh can only have 16 bit (0-65535) or 32 bit (0-4294967295) indices. 
        // Therefore, if the input mesh has so many vertices that it can potentially exceed the 16 bit range, 
        // the output mesh we're about to construct would need 32 bit indices.
        // YMMV: It probably is possible to save some memory here and still use 16 bit indices in specific cases
        // like if the input mesh uses 32bit indices just because it has so many vertices, but in reality it 
        // probably only uses triangles pointing to indices < 65535. We would need to check that first and then
        // create a second 16 bit buffer, and for a thorough result, split the mesh for every subMesh in order
        // to know if its 16 bit indices can be trimmed before merging them with those of the other subMeshes.)

        /////////////////////////


        var indicesCount = InputMeshData.vertexCount * SpotPositions.Length;
        // Output vertex indices run up to vertexCount*spots - 1. For example, 20000 vertices and 4
        // spots give 80000 vertices, which needs 32-bit indices.
        var use32BitIndexBuffer = indicesCount >= 65535;

        // allocate output mesh's indices
        if (InputMeshData.indexFormat == IndexFormat.UInt32)
        {
            // A 32-bit input stays 32-bit whatever the count.
            WritableMeshData.SetIndexBufferParams(
                InputMeshData.GetIndexData<uint>().Length * SpotPositions.Length, IndexFormat.UInt32);
        }
        else if (use32BitIndexBuffer)
        {
            WritableMeshData.SetIndexBufferParams(
                InputMeshData.GetIndexData<ushort>().Length * SpotPositions.Length, IndexFormat.UInt32);
        }
        else
        {
            WritableMeshData.SetIndexBufferParams(
                InputMeshData.GetIndexData<ushort>().Length * SpotPositions.Length, IndexFormat.UInt16);
        }

        // fill output mesh's indices
        WritableMeshData.subMeshCount = InputMeshData.subMeshCount;

        // Each submesh's indices are copied once per spot. The copies sit next to each other
        // inside a range scaled by the spot count.
        for (var subMeshIndex = 0; subMeshIndex < InputMeshData.subMeshCount; ++subMeshIndex)
        {
            var vertexCount = InputMeshData.vertexCount;
            var subMeshDescriptor = InputMeshData.GetSubMesh(subMeshIndex);



            // Both UInt32 cases share this branch; 16-bit input is widened into a temporary array
            // first.
            if (InputMeshData.indexFormat == IndexFormat.UInt32 | use32BitIndexBuffer)
            {
                NativeArray<uint> writableMeshIndices;

                if (InputMeshData.indexFormat == IndexFormat.UInt16)
                {
                    var temp = InputMeshData.GetIndexData<ushort>()
                        .GetSubArray(subMeshDescriptor.indexStart, subMeshDescriptor.indexCount);
                    writableMeshIndices = new NativeArray<uint>(temp.Length, Allocator.Temp,
                        NativeArrayOptions.UninitializedMemory);

                    for (var i = 0; i < writableMeshIndices.Length; ++i)
                    {
                        writableMeshIndices[i] = temp[i];
                    }
                }
                else
                {
                    writableMeshIndices = InputMeshData.GetIndexData<uint>().GetSubArray(
                        subMeshDescriptor.indexStart,
                        subMeshDescriptor.indexCount);
                }

                // The range starts at indexStart*spots. For example, indexStart 30, indexCount 12
                // and 4 spots give output indices 120 to 167.
                var outputIndices = WritableMeshData.GetIndexData<uint>().GetSubArray(
                    subMeshDescriptor.indexStart * SpotPositions.Length,
                    subMeshDescriptor.indexCount * SpotPositions.Length);

                for (var spotIndex = 0; spotIndex < SpotPositions.Length; ++spotIndex)
                {
                    var subMeshIndices =
                        outputIndices.GetSubArray(subMeshDescriptor.indexCount * spotIndex,
                            subMeshDescriptor.indexCount);

                    writableMeshIndices.CopyTo(subMeshIndices);

                    for (var i = 0; i < subMeshIndices.Length; ++i)
                    {
                        // Shifts copy k onto its own vertices. With 100 vertices, copy 2's index 5
                        // becomes 205.
                        subMeshIndices[i] += (uint)(vertexCount * spotIndex);
                    }
                }
            }
            else
            {
                var writableMeshIndices = InputMeshData.GetIndexData<ushort>()
                    .GetSubArray(subMeshDescriptor.indexStart, subMeshDescriptor.indexCount);

                var outputIndices = WritableMeshData.GetIndexData<ushort>().GetSubArray(
                    subMeshDescriptor.indexStart * SpotPositions.Length,
                    subMeshDescriptor.indexCount * SpotPositions.Length);

                for (var spotIndex = 0; spotIndex < SpotPositions.Length; ++spotIndex)
                {
                    var subMeshIndices =
                        outputIndices.GetSubArray(subMeshDescriptor.indexCount * spotIndex,
                            subMeshDescriptor.indexCount);

                    writableMeshIndices.CopyTo(subMeshIndices);

                    for (var i = 0; i < subMeshIndices.Length; ++i)
                    {
                        subMeshIndices[i] += (ushort)(vertexCount * spotIndex);
                    }
                }
            }

            // The descriptor is rescaled only after the indices are written, so the loops above
            // still read the input's start and count.
            subMeshDescriptor.indexCount *= SpotPositions.Length;
            subMeshDescriptor.indexStart *= SpotPositions.Length;
            WritableMeshData.SetSubMesh(subMeshIndex, subMeshDescriptor);
        }

        // Runs over every output vertex. These slices are empty when the attribute is missing, and
        // then the loop is skipped.
        var outputMeshVertices = DeformMeshJob.GetSlice<float3>(WritableMeshData, VertexAttribute.Position,
            WritableMeshData.vertexCount);
        var outputMeshNormals = DeformMeshJob.GetSlice<float3>(WritableMeshData, VertexAttribute.Normal,
            WritableMeshData.vertexCount);
        var outputMeshTangents = DeformMeshJob.GetSlice<float4>(WritableMeshData, VertexAttribute.Tangent,
            WritableMeshData.vertexCount);


        for (var i = 0; i < outputMeshVertices.Length; i++)
        {
            // Positions take the full matrix, including translation.
            outputMeshVertices[i] = math.transform(DeformationMatrix, outputMeshVertices[i]);
        }

        for (var i = 0; i < outputMeshNormals.Length; i++)
        {
            // Normals are only rotated, not translated.
            outputMeshNormals[i] = math.rotate(DeformationMatrix, outputMeshNormals[i]);
        }

        for (var i = 0; i < outputMeshTangents.Length; i++)
        {
            var tangent3 = outputMeshTangents[i].xyz;
            tangent3 = math.rotate(DeformationMatrix, tangent3);
            // The w component keeps the tangent's handedness, so it is copied unchanged.
            outputMeshTangents[i] = new float4(tangent3, outputMeshTangents[i].w);
        }
    }
}
