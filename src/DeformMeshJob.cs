/*
 * Bends copies of a mesh along a sampled CGPath, one copy per spot. DeformMesh copies the spot
 * positions into a native array and passes the path samples to the jobs. It schedules
 * PrepareOutputMeshJob to fill the writable mesh with one transformed copy of the input per spot,
 * then schedules this job with one parallel iteration per spot that depends on it. Each iteration
 * takes its own block of vertices, reads each vertex's z as a distance along the path and its x
 * and y as an offset across it, and rewrites position, normal and tangent in place.
 */
using System.Runtime.CompilerServices;
using FluffyUnderware.Curvy.Generator;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;

[BurstCompile]
public struct DeformMeshJob : IJobFor
{
    /// <summary>
    /// These are per-sample arrays sharing one index. PathRelativeDistances must be sorted
    /// ascending because DeformSpot binary searches it, and its values are fractions of PathLength.
    /// </summary>
    [ReadOnly] public NativeArray<float3> PathPositions;
    [ReadOnly] public NativeArray<float3> PathDirections;
    [ReadOnly] public NativeArray<float3> PathNormals;
    [ReadOnly] public NativeArray<float> PathRelativeDistances;

    /// <summary>
    /// The first and last entries set the stretch range when StretchToEnd is on.
    /// </summary>
    [ReadOnly]
    public NativeArray<float3> SpotPositions;

    /// <summary>
    /// Only the input's vertexCount is read here; the writable mesh holds vertexCount vertices per
    /// spot, laid out copy after copy by PrepareOutputMeshJob.
    /// </summary>
    [ReadOnly] public Mesh.MeshData InputMeshData;
    public Mesh.MeshData WritableMeshData;

    public float PathLength; 
    public float ScaleX;
    public float ScaleY;
    /// <summary>
    /// Seamless wraps distances past either path end back into range; otherwise they clamp to the
    /// ends. ScaleIsUniform makes ScaleX serve for y as well.
    /// </summary>
    public bool StretchToEnd;
    public bool Seamless;
    public bool ScaleIsUniform;

    /// <summary>
    /// Builds a strided view over one attribute of a vertex stream without copying. It skips
    /// startIndex*stride bytes into the stream, adds the attribute's offset within a vertex and
    /// steps by the stride: with stride 32, offset 12 and startIndex 100, element k sits at byte
    /// (100+k)*32+12. A missing attribute yields a default slice of length 0, which DeformSpot's
    /// Length checks rely on.
    /// </summary>
    public static unsafe NativeSlice<T> GetSlice<T>(Mesh.MeshData meshData, VertexAttribute vertexAttribute,
        int length,
        int startIndex = 0) where T : struct
    {
        if (!meshData.HasVertexAttribute(vertexAttribute))
        {
            return default;
        }

        var stream = meshData.GetVertexAttributeStream(vertexAttribute);
        var offset = meshData.GetVertexAttributeOffset(vertexAttribute);
        var stride = meshData.GetVertexBufferStride(stream);

        return NativeSliceUnsafeUtility.ConvertExistingDataToNativeSlice<T>((void*)((byte*)NativeArrayUnsafeUtility
                            .GetUnsafePtr(meshData.GetVertexData<byte>(stream).GetSubArray(startIndex * stride,
                                length * stride)) +
                        offset),
            stride,
            length);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Execute(int index)
    {
        // Copy n occupies vertices n*vertexCount up to (n+1)*vertexCount-1, so parallel iterations
        // never write the same vertices.
        var outputMeshVertices = GetSlice<float3>(WritableMeshData, VertexAttribute.Position,
            InputMeshData.vertexCount, InputMeshData.vertexCount * index);
        var outputMeshNormals = GetSlice<float3>(WritableMeshData, VertexAttribute.Normal,
            InputMeshData.vertexCount, InputMeshData.vertexCount * index);
        var outputMeshTangents = GetSlice<float4>(WritableMeshData, VertexAttribute.Tangent,
            InputMeshData.vertexCount, InputMeshData.vertexCount * index);


        DeformSpot(index, outputMeshVertices, outputMeshNormals, outputMeshTangents);
    }

    void DeformSpot(int spotIndex, NativeSlice<float3> outputMeshVertices,
        NativeSlice<float3> outputMeshNormals, NativeSlice<float4> outputMeshTangents)
    {
        float? minOffset;
        float? maxOffset;
        float? minToMaxRelativePair;

        // The span from the first copy's lowest z to the last copy's highest z, measured along the
        // path, is later stretched so that its far end lands on PathLength.
        if (StretchToEnd)
        {
            // calculate the boundaries =================================

            // Check for degenerate cases
            float smallestX = float.MaxValue, largestX = float.MinValue;
            if (outputMeshVertices.Length == 0)
            {
                // just pretend it has 1 vertex at position 0 instead of checking vertexCount for 0 everywhere
                smallestX = 0;
                largestX = 0;
            }
            else
            {
                // This runs before the block is deformed below. Every copy came from the same
                // input and the same DeformationMatrix, so all spots get the same bounds.
                for (var index = 0; index < outputMeshVertices.Length; index++)
                {
                    smallestX = math.min(smallestX, outputMeshVertices[index].z);
                    largestX = math.max(largestX, outputMeshVertices[index].z);
                }
            }

            // These are the positions of the first and last spots projected onto the path, in path
            // units.
            var fromDistance = GetSpotDistance(SpotPositions[0], PathPositions, PathRelativeDistances, PathLength);
            var toDistance = GetSpotDistance(SpotPositions[^1], PathPositions, PathRelativeDistances, PathLength);


            minOffset = fromDistance + smallestX;
            maxOffset = toDistance + largestX;


            var trueOffseted = maxOffset.Value - minOffset.Value;
            // This ratio maps maxOffset onto PathLength and keeps minOffset fixed. With PathLength
            // 10, minOffset 1 and maxOffset 6, it is (10-6)/5 = 0.8.
            minToMaxRelativePair =
                (PathLength - maxOffset) / trueOffseted;
        }
        else
        {
            minOffset = null;
            maxOffset = null;
            minToMaxRelativePair = null;
        }


        var lastIndex = PathPositions.Length - 1;
        var relativeDistancePerLength = 1f / PathLength;
        var spot = SpotPositions[spotIndex];

        var spotTransform = float4x4.TRS(spot, quaternion.identity, 1);
        var scale = 1f;
        var spotScale = new float3(1, 1, 1);
        // This spot's position along the path in path units; each vertex's z is added to it.
        var spotDistance = GetSpotDistance(spot, PathPositions, PathRelativeDistances, PathLength);


        // deform

        for (var index = 0; index < outputMeshVertices.Length; index++)
        {
            var vertex = outputMeshVertices[index];
            var vertexDistance = spotDistance + (vertex.z * scale);

            if (StretchToEnd)
            {
                // Linear stretch about minOffset: with the numbers above, 6 becomes 6 + 5*0.8 = 10
                // and 3.5 becomes 5.5.
                vertexDistance += (vertexDistance - minOffset.Value) * minToMaxRelativePair.Value;
            }

            // Converts to a fraction of the path length, comparable with PathRelativeDistances.
            var relativeVertexDistance = vertexDistance * relativeDistancePerLength;

            // crude way of checking for seamless state
            if (Seamless)
            {
                // Shifts by whole lengths: 1.2 becomes 0.2 and -0.3 becomes 0.7.
                while (relativeVertexDistance < 0)
                {
                    relativeVertexDistance += 1f;
                }

                while (relativeVertexDistance > 1f)
                {
                    relativeVertexDistance -= 1f;
                }
            }
            else
            {
                // Geometry overhanging either end piles up at that end's sample.
                if (relativeVertexDistance < 0)
                {
                    relativeVertexDistance = 0;
                }
                else if (relativeVertexDistance > 1f)
                {
                    relativeVertexDistance = 1f;
                }
            }


            // On a miss, BinarySearch returns the complement of the first larger element's index,
            // so ~result - 1 is the sample just below. With distances [0, 0.25, 0.5, 1] and 0.3,
            // this gives segment start 1.
            var pointIndex = PathRelativeDistances.BinarySearch(relativeVertexDistance);
            if (pointIndex < 0)
            {
                pointIndex = ~pointIndex - 1;
            }

            float fragment;

            // Reached on an exact hit on the last sample or on a value beyond all samples.
            // Stepping back one keeps pointIndex+1 in range, and fragment 1 puts the vertex on the
            // last sample.
            if (pointIndex == lastIndex)
            {
                pointIndex -= 1;
                fragment = 1;
            }
            else
            {
                // Continuing the example: (0.3-0.25)/(0.5-0.25) = 0.2.
                fragment = (relativeVertexDistance - PathRelativeDistances[pointIndex]) /
                           (PathRelativeDistances[pointIndex + 1] -
                            PathRelativeDistances[pointIndex]);
            }


            var pointIndex2 = math.min(pointIndex + 1, lastIndex);

            var point = math.lerp(PathPositions[pointIndex], PathPositions[pointIndex2], fragment);
            var scalePos = new float2(ScaleX, ScaleIsUniform ? ScaleX : ScaleY);


            var centeredPoint = (point - spot) * spotScale;
            // Takes the path direction as forward and the path normal as up at both segment ends,
            // then slerps them by the same fragment as the position.
            var rotation1 = quaternion.LookRotation(PathDirections[pointIndex], PathNormals[pointIndex]);
            var rotation2 = quaternion.LookRotation(PathDirections[pointIndex2], PathNormals[pointIndex2]);
            var rotation3 = math.slerp(rotation1, rotation2, fragment);


            // The scaled x and y become an offset in the plane across the path; z was already used
            // as the distance along it.
            outputMeshVertices[index] = centeredPoint + math.mul(rotation3,
                new float3(scalePos * vertex.xy, 0));

            // spotTransform is a pure translation by the spot, which cancels the subtraction in
            // centeredPoint. The vertex lands at the path point plus the rotated offset, and the
            // math.rotate calls below leave directions unchanged.
            outputMeshVertices[index] = math.transform(spotTransform, outputMeshVertices[index]);

            // This slice is empty when the mesh lacks normals, so the update is skipped.
            if (outputMeshNormals.Length > index)
            {
                outputMeshNormals[index] = math.mul(rotation3,
                    outputMeshNormals[index]);

                outputMeshNormals[index] = math.rotate(spotTransform, outputMeshNormals[index]);
            }

            if (outputMeshTangents.Length > index)
            {
                // w holds the tangent's handedness sign and is kept; only xyz is rotated.
                var tangent4 = outputMeshTangents[index].w;
                var tangent3 = math.mul(rotation3, outputMeshTangents[index].xyz);
                tangent3 = math.rotate(spotTransform, tangent3);
                outputMeshTangents[index] = new Vector4(tangent3.x, tangent3.y, tangent3.z, tangent4);
            }
        }
    }


    /// <remarks>
    /// https://forum.unity.com/threads/find-nearest-position-to-point-on-a-line.761356/
    /// </remarks>
    public static void GetNearestPointIndex(float3 point, NativeArray<float3> points, out int index,
        out float fragement)
    {
        // find nearest control point
        var distance = float.MaxValue;
        // Returns the start index of the nearest segment and the value LinePointDistanceSqr writes
        // through its ref argument for that segment.
        int controlPointIndex = 0;

        for (int i = 0; i < points.Length; i++)
        {
            var tempDistance = math.distancesq(points[i], point);
            // Using <= sends ties between samples to the later one.
            if (tempDistance <= distance)
            {
                distance = tempDistance;
                controlPointIndex = i;
            }
        }

        // -1 marks a missing neighbour at an array end. That side's distance stays float.MaxValue,
        // so the other segment wins.
        var prev = controlPointIndex > 0 ? controlPointIndex - 1 : -1;
        var next = controlPointIndex < points.Length - 1 ? controlPointIndex + 1 : -1;

        float t1 = 0, t2 = 0;
        float d1 = float.MaxValue, d2 = float.MaxValue;

        // segment prev : cp
        if (prev > -1)
        {
            d1 = FluffyUnderware.DevTools.DTMath.LinePointDistanceSqr(points[prev], points[controlPointIndex],
                point, ref t1);
        }

        // segment cp : next
        if (next > -1)
        {
            d2 = FluffyUnderware.DevTools.DTMath.LinePointDistanceSqr(points[controlPointIndex], points[next],
                point, ref t2);
        }

        // The strict comparison sends ties to the cp-to-next segment. With a single point, both
        // distances stay float.MaxValue and the result is index 0 with fragment 0.
        if (d1 < d2)
        {
            fragement = t1;
            index = prev;
        }
        else
        {
            fragement = t2;
            index = controlPointIndex;
        }
    }

    /// <summary>
    /// Interpolates the relative distances at the nearest segment's ends, then scales by
    /// pathLength. Relative distances 0.25 and 0.5 with fragment 0.4 give 0.35, or 3.5 on a path of
    /// length 10.
    /// </summary>
    private static float GetSpotDistance(float3 spotPosition, NativeArray<float3> pathPoints,
        NativeArray<float> pathRelativeDistances, float pathLength)
    {
        GetNearestPointIndex(spotPosition, pathPoints, out var pointIndex, out var fragement);
        // Clamping keeps a result on the last sample from reading past the array.
        var nextIndex = math.min(pointIndex + 1, pathPoints.Length - 1);
        var relativeDistance = math.lerp(pathRelativeDistances[pointIndex], pathRelativeDistances[nextIndex],
            fragement);

        return relativeDistance * pathLength;
    }

    #region DEFORM MESH JOB =====================================  


    // deform the mesh along a path so that it follows its curves
    // returns the handle of the scheduled deformation job

    public static JobHandle DeformMesh(Mesh.MeshData inputMeshData,
        NativeArray<VertexAttributeDescriptor> inputVertexAttributesNativeArray,
        Mesh.MeshData writableMeshData,
        CGPath path,CGSpot[] spots, int spotsLength,
        float4x4 deformationMatrix)
    {
        // Get the spot positions to push as a native array to jobs


        var pathPositions =
            WELVEREL_Utils.CreateNativeArrayFromSubarray(path.Positions.Array, path.Positions.Count);
        var pathNormals = WELVEREL_Utils.CreateNativeArrayFromSubarray(path.Normals.Array, path.Normals.Count);
        var pathDirections = WELVEREL_Utils.CreateNativeArrayFromSubarray(path.Directions.Array, path.Directions.Count);
        var pathRelativeDistances =
            WELVEREL_Utils.CreateNativeArrayFromSubarray(path.RelativeDistances.Array, path.Directions.Count);


        // Jobs cannot read the managed CGSpot array, so positions are copied out into an array
        // that both jobs share.
        var spotsNativeArray =
            CollectionHelper.CreateNativeArray<float3>(spotsLength, GameLogic.PerFrameAllocator.Handle,
                NativeArrayOptions.UninitializedMemory);

        for (var i = 0; i < spotsLength; i++)
        {
            spotsNativeArray[i] = spots[i].Position;
        }

        // This job runs first. It sizes the writable mesh to one copy of the input per spot,
        // offsets each copy's indices by its vertex block, and applies deformationMatrix to every
        // vertex.
        var prepareWritableMeshJobHandle = new PrepareOutputMeshJob
        {
            DeformationMatrix = deformationMatrix,

            InputMeshAttributeDescriptors = inputVertexAttributesNativeArray,
            InputMeshData = inputMeshData,
            WritableMeshData = writableMeshData,

            SpotPositions = spotsNativeArray
        }.Schedule();

        // The prepare handle is the dependency, so no deformation starts before the copies exist.
        // Batch size 1 makes each spot its own work item, with stretching on, unit scale and
        // clamped ends.
        return new DeformMeshJob
        {
            PathPositions = pathPositions.Reinterpret<float3>(),
            PathDirections = pathDirections.Reinterpret<float3>(),
            PathNormals = pathNormals.Reinterpret<float3>(),
            PathRelativeDistances = pathRelativeDistances,

            SpotPositions = spotsNativeArray,

            InputMeshData = inputMeshData,
            WritableMeshData = writableMeshData,
            StretchToEnd = true,
            PathLength = path.Length,
            Seamless = false,
            ScaleX = 1,
            ScaleY = 1,
            ScaleIsUniform = true
        }.ScheduleParallel(spotsNativeArray.Length, 1, prepareWritableMeshJobHandle);
    }

    #endregion
}
