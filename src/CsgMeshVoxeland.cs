using System.Collections.Generic;
using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif
using Voxeland5;

[ExecuteAlways]
public class CsgMeshVoxeland : VoxelActionComponent
{
    // Which action to perform: carve or fill
    public VoxelActionType voxelAction = VoxelActionType.DigWithBorder;
    public BiomeDefinition targetBiome;

    [Tooltip("Type of voxel to fill with when set to Fill action")]
    public VoxelMaterial fillMat;
    [Tooltip("Type of voxel to use on voxels below the mesh in Fill or Dig operations when setBorders is active")]
    public VoxelMaterial groundMat;
    [Tooltip("Type of voxel to use on voxels bordering the sides of the mesh in Fill or Dig operations when setBorders is active")]
    public VoxelMaterial wallMat;
    [Tooltip("Type of voxel to use on voxels above the mesh in Fill or Dig operations when setBorders is active")]
    public VoxelMaterial ceilingMat;

    public bool reverseMesh;

    [System.NonSerialized]
    public int floorCount;

    // Store information about walls so each voxel is only visited once.
    // Key is packed x and z. Value is the list of y values.
    private readonly Dictionary<long, HashSet<int>> walls = new Dictionary<long, HashSet<int>>();
    private readonly Dictionary<long, Vector2Int> edges = new Dictionary<long, Vector2Int>();
    private Matrix4x4 cachedTRSMatrix = Matrix4x4.zero;
    private Collider[] cachedColliders = new Collider[0];

    [ContextMenu("CarveOut")]
    public override void PerformAction(bool forcePrep)
    {
        if (reverseMesh)
        {
            FlipMesh();
        }
        Collider[] attachedColliders = GetComponents<Collider>();

        bool doPrep = forcePrep || !cachedTRSMatrix.Equals(transform.localToWorldMatrix) ||
                      cachedColliders == null || cachedColliders.Length != attachedColliders.Length ||
                      cachedColliders.Length == 0;
        if (!doPrep)
        {
            for (int i = 0; i < attachedColliders.Length; i++)
            {
                doPrep = doPrep || cachedColliders[i] != attachedColliders[i];
            }
        }
        for (int i = 0; i < attachedColliders.Length; i++)
        {
            CarveOutForCollider(attachedColliders[i], doPrep || attachedColliders.Length > 1);
        }

        cachedTRSMatrix = transform.localToWorldMatrix;
        cachedColliders = attachedColliders;
    }

    public override void Cleanup()
    {
        foreach (Collider col in GetComponents<Collider>())
        {
            col.enabled = false;
        }
    }

    public override void GetBounds(ref bool isEmpty, ref Vector3Int min, ref Vector3Int max)
    {
        foreach (Collider col in GetComponents<Collider>())
        {
            if (col == null || VoxelManager.instance == null)
            {
                continue;
            }

            bool wasEnabled = col.enabled;
            col.enabled = true;
            Bounds bounds = col.bounds;
            col.enabled = wasEnabled;
            if (bounds.size.sqrMagnitude <= 0.0001f)
            {
                continue;
            }

            Vector3Int newMin = new Vector3Int(
                Mathf.FloorToInt(bounds.min.x),
                Mathf.FloorToInt(bounds.min.y),
                Mathf.FloorToInt(bounds.min.z));
            Vector3Int newMax = new Vector3Int(
                Mathf.CeilToInt(bounds.max.x),
                Mathf.CeilToInt(bounds.max.y),
                Mathf.CeilToInt(bounds.max.z));

            if (isEmpty)
            {
                isEmpty = false;
                min = newMin;
                max = newMax;
            }
            else
            {
                WELVEREL_Utils.TakeMin(ref min, newMin);
                WELVEREL_Utils.TakeMax(ref max, newMax);
            }
        }
    }

    private void CarveOutForCollider(Collider col, bool doPrep)
    {
        if (col == null || VoxelManager.instance == null)
        {
            return;
        }

        bool wasEnabled = col.enabled;
        col.enabled = true;
        Bounds bounds = col.bounds;
        if (bounds.size.sqrMagnitude <= 0.0001f)
        {
            col.enabled = wasEnabled;
            return;
        }

        bool setBorders = voxelAction.HasBorder();
        VoxelMaterial fillMatVal = voxelAction.UsesFillValue() ? fillMat : null; // fillVal

        // We add a border to the minimum and maximum values to check for.
        Vector3Int overallMin = new Vector3Int(
            WELVEREL_Utils.FloorToInt(bounds.min.x),
            WELVEREL_Utils.FloorToInt(bounds.min.y),
            WELVEREL_Utils.FloorToInt(bounds.min.z)
            );
        Vector3Int overallMax = new Vector3Int(
            WELVEREL_Utils.CeilToInt(bounds.max.x),
            WELVEREL_Utils.CeilToInt(bounds.max.y),
            WELVEREL_Utils.CeilToInt(bounds.max.z)
        );
        if (setBorders)
        {
            overallMin.x--; overallMin.y--; overallMin.z--;
            overallMax.x++; overallMax.y++; overallMax.z++;
        }

        if (doPrep)
        {
            edges.Clear();
            walls.Clear();
        }

        VoxelManager.instance.GetChunksForRegion(overallMin, overallMax, out List<int> affectedChunkIds);
        if (affectedChunkIds.Count <= 0)
        {
            col.enabled = wasEnabled;
            return;
        }
        bool isFlatten = voxelAction == VoxelActionType.Flatten;
        bool replacesEmpty = voxelAction.ReplacesEmpty();
        bool replacesFilled = voxelAction.ReplacesFilled();
        int adjustedFlattenHeight = Mathf.Max(
            Mathf.RoundToInt(bounds.center.y) - 1,
            overallMin.y);
        if (doPrep)
        {
            DoPrep(col, overallMin, overallMax, setBorders);
        }
        for (int i = 0; i < affectedChunkIds.Count; i++)
        {
            RunOnChunk(affectedChunkIds[i], fillMatVal, adjustedFlattenHeight, setBorders, 
                replacesEmpty, replacesFilled, isFlatten);
        }

        col.enabled = wasEnabled;
    }

    // setBorders is whether the function should draw a border around the outside of the mesh.
    private void DoPrep(
        Collider col, 
        Vector3Int overallMin,
        Vector3Int overallMax,
        bool setBorders)
    {
        float extraHeight = 2 + overallMax.y - overallMin.y;
        for (int x = overallMin.x; x <= overallMax.x; x++)
        {
            for (int z = overallMin.z; z <= overallMax.z; z++)
            {
                // We need to find out the lowest downward-facing triangle intersecting each column. Start at the bottom and go up.
                Ray dataCheckRay = new Ray(new Vector3(x + 0.5f, overallMin.y - 0.5f, z + 0.5f), Vector3.up);
                if (col.Raycast(dataCheckRay, out RaycastHit firstHit, extraHeight))
                {
                    long packedXZ = ((long)x << 32) | (uint)z;

                    // Then, we are going down so we find the FIRST upward-facing triangle above the mesh in the voxel.
                    Ray backRay = new Ray(new Vector3(x + 0.5f, overallMax.y + 1.5f, z + 0.5f), Vector3.down);
                    col.Raycast(backRay, out RaycastHit secondHit, extraHeight);

                    int minY = Mathf.FloorToInt(firstHit.point.y);
                    int maxY = Mathf.FloorToInt(secondHit.point.y);
                    Vector2Int minMaxPair = new Vector2Int(minY, maxY);
                    edges[packedXZ] = minMaxPair;
                    if (minY < overallMin.y)
                    {
                        Debug.LogWarning($"{firstHit.point} rounds to {minY} out of min {overallMin}");
                    }
                    if (maxY > overallMax.y)
                    {
                        Debug.LogWarning($"{secondHit.point} rounds to {maxY} out of max {overallMax}");
                    }
                }
            }
        }
        if (setBorders)
        {
            FindWallVoxels(true, overallMin, overallMax);
            FindWallVoxels(false, overallMin, overallMax);
        }
    }

    // Assume VoxelManager instance is non null.
    private void RunOnChunk(
        int chunkId,
        VoxelMaterial fillMatVal,
        int adjustedFlattenHeight,
        bool setBorders,
        bool replacesEmpty,
        bool replacesFilled,
        bool isFlatten)
    {
        Biome biome = VoxelManager.instance.mainBiome;
        BiomeDefinition biomeDef = biome.biome;
        int vx = 0;
        int vy = VoxelManager.instance.voxOffset.y;
        int vz = 0;
        VoxelManager.GetChunkPosFromId(in chunkId, out int worldVoxX, out int worldVoxY, out int worldVoxZ);
        worldVoxY -= vy;
        Vector3Int min = new Vector3Int(worldVoxX, worldVoxY, worldVoxZ);
        Vector3Int max = min + 29 * Vector3Int.one;

        byte fillVal = biomeDef.GetByteForMaterial(fillMatVal);
        byte ceilingVal = biomeDef.GetByteForMaterial(ceilingMat);
        byte groundVal = biomeDef.GetByteForMaterial(groundMat);
        byte wallVal = biomeDef.GetByteForMaterial(wallMat);
        byte emptyValue = fillVal; // At the start we don't need to store it.

        Matrix3<byte> matrix;
        if (!VoxelManager.instance.sharedMatData.ContainsKey(chunkId))
        {
            matrix = new Matrix3<byte>(0, 0, 0, 30, 30, 30);

            VoxelManager.instance.compressedVoxData.GetMatDataPreAlloc(chunkId, ref matrix);
            int idx = VoxelManager.instance.compressedVoxData.GetIndexForChunkId(chunkId);
            VoxelManager.GetChunkPosFromId(in chunkId, out int vx2, out int vy2, out int vz2);
            vy2 -= VoxelManager.instance.voxOffset.y;
            matrix.cube = new CoordCube(vx2, vy2, vz2, 30, 30, 30);

            VoxelManager.instance.sharedMatData.Add(chunkId, matrix);
        }
        else
        {
            matrix = VoxelManager.instance.sharedMatData[chunkId];
        }

        long mask32 = uint.MaxValue;
        long upper32 = mask32 << 32;
        foreach (var pair in edges)
        {
            int z = (int)(pair.Key & mask32) - vz;
            int x = (int)((pair.Key & upper32) >> 32) - vx;

            // Must be within the bounds.
            if (x < min.x || x > max.x || z < min.z || z > max.z)
            {
                continue;
            }

            // Clamped to the chunk so we don't index out of range; the other chunks are run separately.
            int heighestTileInMinMax = Mathf.Min(pair.Value.y - vy, max.y);
            int lowestTileInMinMax = Mathf.Max(pair.Value.x - vy, min.y);
            // Build borders on said chunks.
            int absoluteHighestTile = setBorders ? Mathf.Min(heighestTileInMinMax + 1, max.y) : heighestTileInMinMax;
            int absoluteLowestTile = setBorders ? Mathf.Max(lowestTileInMinMax - 1, min.y) : lowestTileInMinMax;
            if (isFlatten)
            {
                if (absoluteHighestTile < adjustedFlattenHeight || absoluteLowestTile > adjustedFlattenHeight)
                {
                    continue;
                }

                emptyValue = matrix[x, adjustedFlattenHeight, z];
                if (emptyValue != Data.emptyByte)
                {
                    emptyValue = Data.emptyByte;
                    absoluteLowestTile = adjustedFlattenHeight + 1;
                    bool fillChecker = false;
                    for (int y = absoluteLowestTile + 1; y <= absoluteHighestTile; y++)
                    {
                        if (matrix[x, y, z] == Data.emptyByte)
                        {
                            fillChecker = true;
                            absoluteHighestTile = y - 1;
                        }
                    }
                    if (!fillChecker)
                    {
                        continue;
                    }
                }
                else
                {
                    // This means the current surface needs to extend downwards, so we need to scan downwards.
                    absoluteHighestTile = adjustedFlattenHeight;

                    for (int y = absoluteHighestTile - 1; y >= absoluteLowestTile; y--)
                    {
                        emptyValue = matrix[x, y, z];
                        if (emptyValue != Data.emptyByte)
                        {
                            absoluteLowestTile = y;
                            break;
                        }
                    }
                    if (emptyValue == Data.emptyByte)
                    {
                        continue;
                    }
                }
            }


            for (int y = absoluteHighestTile; y >= absoluteLowestTile; y--)
            {
                if (matrix[x, y, z] == Data.emptyByte)
                {
                    if (!replacesEmpty)
                    {
                        continue;
                    }
                }
                else if (!replacesFilled)
                {
                    continue;
                }

                bool isBorder = y > heighestTileInMinMax || y < lowestTileInMinMax;
                byte val = isFlatten ? emptyValue : (!isBorder ? fillVal : (y > heighestTileInMinMax ? ceilingVal : groundVal));
                // Just in case... never set to clear.
                if (val >= Data.maxByte)
                {
                    continue;
                }
                matrix[x, y, z] = val;
            }
        }
        if (setBorders && wallVal < Data.maxByte)
        {
            foreach (var pair in walls)
            {
                int z = (int)(pair.Key & mask32) - vz;
                int x = (int)((pair.Key & upper32) >> 32) - vx;
                if (x < min.x || x > max.x || z < min.z || z > max.z)
                {
                    continue;
                }
                foreach (int j in pair.Value)
                {
                    int y = j - vy;
                    if (y < min.y || y > max.y)
                    {
                        continue;
                    }

                    if (matrix[x, y, z] == Data.emptyByte)
                    {
                        if (!replacesEmpty)
                        {
                            continue;
                        }
                    }
                    else if (!replacesFilled)
                    {
                        continue;
                    }
                    matrix[x, y, z] = wallVal;
                }
            }
        }
    }

    private void RunOnVoxeland(
        Voxeland5.Voxeland voxeland,
        Vector3Int min,
        Vector3Int max,
        int vx,
        int vy,
        int vz,
        VoxelMaterial fillMatVal,
        int adjustedFlattenHeight,
        bool setBorders,
        bool replacesEmpty,
        bool replacesFilled,
        bool isFlatten)
    {
        Biome biome = VoxelManager.instance.GetBiome(voxeland);
        if (biome == null || biome.biome == null)
        {
            Debug.LogWarning($"No biome found for voxeland {voxeland.gameObject}");
            return;
        }
        BiomeDefinition biomeDef = biome.biome;

        byte fillVal = biomeDef.GetByteForMaterial(fillMatVal);
        byte ceilingVal = biomeDef.GetByteForMaterial(ceilingMat);
        byte groundVal = biomeDef.GetByteForMaterial(groundMat);
        byte wallVal = biomeDef.GetByteForMaterial(wallMat);
        byte emptyValue = fillVal; // At the start we don't need to store it.

        Matrix3<byte> matrix = new Matrix3<byte>(
            min.x, min.y, min.z, 1 + max.x - min.x, 1 + max.y - min.y, 1 + max.z - min.z);
        Voxeland5.Data voxelandData = voxeland.data;
        voxelandData.FillMatrix(matrix);

        long mask32 = uint.MaxValue;
        long upper32 = mask32 << 32;
        foreach (var pair in edges)
        {
            int z = (int)(pair.Key & mask32) - vz;
            int x = (int)((pair.Key & upper32) >> 32) - vx;

            // Must be within the bounds.
            if (x < min.x || x > max.x || z < min.z || z > max.z)
            {
                continue;
            }

            // Clamped to the bounds so we don't index out of range.
            int heighestTileInMinMax = Mathf.Min(pair.Value.y - vy, max.y);
            int lowestTileInMinMax = Mathf.Max(pair.Value.x - vy, min.y);
            // Build borders on said chunks.
            int absoluteHighestTile = setBorders ? Mathf.Min(heighestTileInMinMax + 1, max.y) : heighestTileInMinMax;
            int absoluteLowestTile = setBorders ? Mathf.Max(lowestTileInMinMax - 1, min.y) : lowestTileInMinMax;
            if (isFlatten)
            {
                if (absoluteHighestTile < adjustedFlattenHeight || absoluteLowestTile > adjustedFlattenHeight)
                {
                    continue;
                }

                emptyValue = matrix[x, adjustedFlattenHeight, z];
                if (emptyValue != Data.emptyByte)
                {
                    emptyValue = Data.emptyByte;
                    absoluteLowestTile = adjustedFlattenHeight + 1;
                    bool fillChecker = false;
                    for (int y = absoluteLowestTile + 1; y <= absoluteHighestTile; y++)
                    {
                        if (matrix[x, y, z] == Data.emptyByte)
                        {
                            fillChecker = true;
                            absoluteHighestTile = y - 1;
                        }
                    }
                    if (!fillChecker)
                    {
                        continue;
                    }
                }
                else
                {
                    // This means the current surface needs to extend downwards, so we need to scan downwards.
                    absoluteHighestTile = adjustedFlattenHeight;

                    for (int y = absoluteHighestTile - 1; y >= absoluteLowestTile; y--)
                    {
                        emptyValue = matrix[x, y, z];
                        if (emptyValue != Data.emptyByte)
                        {
                            absoluteLowestTile = y;
                            break;
                        }
                    }
                    if (emptyValue == Data.emptyByte)
                    {
                        continue;
                    }
                }
            }

            for (int y = absoluteHighestTile; y >= absoluteLowestTile; y--)
            {
                if (matrix[x, y, z] == Data.emptyByte)
                {
                    if (!replacesEmpty)
                    {
                        continue;
                    }
                }
                else if (!replacesFilled)
                {
                    continue;
                }

                bool isBorder = y > heighestTileInMinMax || y < lowestTileInMinMax;
                // Includes Flatten or Fill or Dig-without-border.
                byte val = isFlatten ? emptyValue : (!isBorder ? fillVal : (y > heighestTileInMinMax ? ceilingVal : groundVal));
                // Just in case... never set to clear.
                if (val >= Data.maxByte)
                {
                    continue;
                }
                matrix[x, y, z] = val;
            }
        }
        if (setBorders && wallVal < Data.maxByte)
        {
            foreach (var pair in walls)
            {
                int z = (int)(pair.Key & mask32) - vz;
                int x = (int)((pair.Key & upper32) >> 32) - vx;
                if (x < min.x || x > max.x || z < min.z || z > max.z)
                {
                    continue;
                }
                foreach (int j in pair.Value)
                {
                    int y = j;
                    if (y < min.y || y > max.y)
                    {
                        continue;
                    }

                    if (matrix[x, y, z] == Data.emptyByte)
                    {
                        if (!replacesEmpty)
                        {
                            continue;
                        }
                    }
                    else if (!replacesFilled)
                    {
                        continue;
                    }
                    matrix[x, y, z] = wallVal;
                }
            }
        }
        voxelandData.SetMatrix(matrix, false);
        voxeland.RefreshWithinBounds(min, max);
    }

    private bool WallTestHelper(int itr, int test, int j, bool isX, ref int first)
    {
        int firstCoord = isX ? itr : test;
        int secondCoord = isX ? test : itr;
        long packed = ((long)firstCoord << 32) | (uint)secondCoord;
        if (!edges.ContainsKey(packed))
        {
            return false;
        }
        Vector2Int pair = edges[packed];
        if (pair.y >= j && pair.x <= j)
        {
            first = test;
            return true;
        }
        return false;
    }

    // Edges must be initialized to the edge key and value pairs first.
    private void FindWallVoxels(bool isX, Vector3Int overallMin, Vector3Int overallMax)
    {
        int xMin = isX ? overallMin.x : overallMin.z;
        int xMax = isX ? overallMax.x : overallMax.z;
        int jMin = isX ? overallMin.z : overallMin.x;
        int jMax = isX ? overallMax.z : overallMax.x;

        for (int x = xMin; x <= xMax; x++)
        {
            for (int y = overallMin.y; y <= overallMax.y; y++)
            {
                // Forwards for loop
                bool wallChecker = false;
                int first = jMin;
                int second = jMax;
                for (int j = jMin; j <= jMax && !wallChecker; j++)
                {
                    wallChecker = WallTestHelper(x, j, y, isX, ref first);
                }
                if (wallChecker)
                {
                    // Backwards for loop
                    wallChecker = false;
                    for (int j = jMax; j >= first && !wallChecker; j--)
                    {
                        wallChecker = WallTestHelper(x, j, y, isX, ref second);
                    }
                    if (first > jMin)
                    {
                        AddWallEntry(x, y, first - 1, isX);
                    }
                    if (second < jMax)
                    {
                        AddWallEntry(x, y, second + 1, isX);
                    }
                }
            }
        }
    }

    private void AddWallEntry(int itr, int j, int test, bool isX)
    {
        int firstCoord = isX ? itr : test;
        int secondCoord = isX ? test : itr;
        long packed = ((long)firstCoord << 32) | (uint)secondCoord;
        if (!walls.ContainsKey(packed))
        {
            walls[packed] = new HashSet<int>();
        }
        walls[packed].Add(j);
    }

    private void TryChangeVoxel(Matrix3<byte> matrix, int i, int j, int k, int vx, int vy, int vz, byte fillVal)
    {
        if (voxelAction.CanReplace(matrix[i, j, k]))
        {
            matrix[i, j, k] = fillVal;
        }
    }

    private void OnValidate()
    {
        MeshRenderer rend = GetComponent<MeshRenderer>();
        if (rend != null)
        {
            Material correctMaterial = EditorDefines.GetVoxelMaterial(voxelAction);
            if (correctMaterial != null)
            {
                if (rend.sharedMaterial != correctMaterial)
                {
                    rend.sharedMaterial = correctMaterial;
                }
            }
        }
    }

    [ContextMenu("FlipMesh")]
    private void FlipMesh()
    {
        MeshFilter filter = GetComponent<MeshFilter>();
        MeshCollider collider = GetComponent<MeshCollider>();
        if (filter != null && collider != null && collider.sharedMesh == filter.sharedMesh)
        {
            Mesh origMesh = filter.sharedMesh;
            int[] origTris = origMesh.triangles;
            int max = origTris.Length - 1;
            int[] newTris = new int[max + 1];
            for (int i = 0; i <= max; i++)
            {
                newTris[i] = origTris[max - i];
            }
            Mesh newMesh = new Mesh()
            {
                vertices = origMesh.vertices,
                triangles = newTris,
            };
            collider.sharedMesh = newMesh;
        }
    }
}
