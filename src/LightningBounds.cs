using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Box whose transform scale sets, in voxels, the region searched for conductive columns that
/// lightning can strike.
/// </summary>
public class LightningBounds : MonoBehaviour
{
    System.Random rand;
    float totalWeights;

    List<StrikeColumn> columns = new List<StrikeColumn>();

    [SerializeField]
    LightningVFX vfxPrefab;

    #region Transform Points
    Vector3 backBottomLeft => transform.TransformPoint(new Vector3(-0.5f, -0.5f, -0.5f));
    Vector3 backBottomRight => transform.TransformPoint(new Vector3(0.5f, -0.5f, -0.5f));
    Vector3 backTopLeft => transform.TransformPoint(new Vector3(-0.5f, 0.5f, -0.5f));
    Vector3 backTopRight => transform.TransformPoint(new Vector3(0.5f, 0.5f, -0.5f));

    Vector3 frontBottomLeft => transform.TransformPoint(new Vector3(-0.5f, -0.5f, 0.5f));
    Vector3 frontBottomRight => transform.TransformPoint(new Vector3(0.5f, -0.5f, 0.5f));
    Vector3 frontTopLeft => transform.TransformPoint(new Vector3(-0.5f, 0.5f, 0.5f));
    Vector3 frontTopRight => transform.TransformPoint(new Vector3(0.5f, 0.5f, 0.5f));
    #endregion

    public int numSpawnPts { get { return columns.Count; } }

    void Start()
    {
        // At the start of the scene, register ourselves to the lightning manager
        LightningManager.instance.RegisterBounds(this);
        // Seeded from whole seconds of game time, so bounds that start within the same second roll
        // the same sequence.
        rand = new System.Random(Mathf.FloorToInt(Time.time));
    }

    /// <summary>
    /// Finds all conductive voxels within the box and records the points where lightning would hit
    /// These points must have a solid collider and be in a column of 2 or more conductive voxels
    /// </summary>
    public void FindConductiveVoxels()
    {
        // Create mapping from horizontal position to lists of vertical voxel positions
        Dictionary<Vector2Int, List<Vector3Int>> conductiveVoxels = new Dictionary<Vector2Int, List<Vector3Int>>();

        // Weights are reset here, but columns are not cleared, so calling this again appends
        // duplicate columns.
        totalWeights = 0;
        Vector3 dims = transform.localScale;
        // The box is centred on the transform, so the loop starts at position minus half the
        // scale, floored to voxel coordinates.
        Vector3Int bottomLeftPos = Vector3Int.FloorToInt(transform.position - WELVEREL_Utils.GetVoxel(0.5f * dims));
        // Compares int against float scale, so a fractional scale adds one extra row, for example
        // 4.5 scans 5 voxels.
        for (int x = bottomLeftPos.x; x < bottomLeftPos.x + dims.x; x++)
        {
            for (int y = bottomLeftPos.y; y < bottomLeftPos.y + dims.y; y++)
            {
                for (int z = bottomLeftPos.z; z < bottomLeftPos.z + dims.z; z++)
                {
                    VoxelMaterial vm = VoxelManager.instance.GetVoxelType(x, y, z);
                    if (vm != null && vm.isConductive)
                    {
                        Vector2Int horPos = new Vector2Int(x, z);
                        if (!conductiveVoxels.ContainsKey(horPos))
                        {
                            conductiveVoxels.Add(horPos, new List<Vector3Int>());
                        }
                        conductiveVoxels[horPos].Add(new Vector3Int(x, y, z));
                    }
                }
            }
        }

        foreach (KeyValuePair<Vector2Int, List<Vector3Int>> item in conductiveVoxels)
        {
            var _ = item.Key;
            List<Vector3Int> list = item.Value;

            int listSize = list.Count;
            // A column must be at least 2 high for lightning to hit it.
            if (listSize > 1)
            {
                // Sorting top-down lets the scan below treat list[0] as the column top and detect
                // gaps between neighbours.
                list.Sort(CompareHeightDescending);
                bool foundAtLeastOneCollider = false;


                // Specifically, there must be a gap of one blocl between an upper voxel and a lower one
                // consider the following example column, with conductor voxels at indices 12-13, 7-8, 1-2.
                // Below is a short example with vertical gaps marked with an X in the index.
                /* 
                // Index:
                14
                13
                12
                11X  <-- The gap must have a space, so instead of 0 and 10 being put into our
                10       list of top columns, we instead, one at a time, save the top
                9        conductive voxel and bottom conductive voxels to a pair of Vector3Ints.
                8        (3, 12) and (1,2)
                7
                6X
                5
                4
                3
                2
                1
                0
                */


                Vector3Int topCoord = list[0];
                int bottomHeight = topCoord.y;
                Vector3Int lastAdded = topCoord;
                for (int i = 1; i < listSize; i++)
                {
                    var vec = list[i];
                    // A gap is any step of more than one voxel between consecutive conductive
                    // voxels.
                    if (vec.y < lastAdded.y - 1)
                    {
                        if (!foundAtLeastOneCollider)
                        {
                            // Once we've found a valid pair, we only need to update the bottom height
                            topCoord = lastAdded;
                            bottomHeight = vec.y;
                            foundAtLeastOneCollider = true;                            
                        }
                        else 
                        {
                            bottomHeight = vec.y;
                        }
                    }
                    lastAdded = vec;
                }

                // Columns with no gap never get a strike column, even when they are tall.
                if (foundAtLeastOneCollider)
                {
                    StrikeColumn sc = new StrikeColumn(topCoord, bottomHeight, dims.y);
                    columns.Add(sc);
                    totalWeights += sc.strikeWeight;
                }
            }
        }
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.magenta;
        Gizmos.DrawLine(backBottomLeft, backBottomRight);
        Gizmos.DrawLine(backTopLeft, backTopRight);
        Gizmos.DrawLine(backTopRight, backBottomRight);
        Gizmos.DrawLine(backTopLeft, backBottomLeft);

        // Front box
        Gizmos.DrawLine(frontBottomLeft, frontBottomRight);
        Gizmos.DrawLine(frontTopLeft, frontTopRight);
        Gizmos.DrawLine(frontTopLeft, frontBottomLeft);
        Gizmos.DrawLine(frontTopRight, frontBottomRight);


        // Connecting lines
        Gizmos.DrawLine(backTopLeft, frontTopLeft);
        Gizmos.DrawLine(backBottomLeft, frontBottomLeft);
        Gizmos.DrawLine(backTopRight, frontTopRight);
        Gizmos.DrawLine(backBottomRight, frontBottomRight);


    }


    /// <summary>
    /// Returns the descending order by y for List.Sort; the difference of two voxel heights cannot
    /// overflow in practice.
    /// </summary>
    static int CompareHeightDescending(Vector3Int x, Vector3Int y)
    {
        return y.y - x.y;
    }


    public void SpawnLightningWeighted()
    {
        if (columns.Count > 0 && totalWeights > 0)
        {
            // The roll is an integer from 0 up to floor(totalWeights) minus 1, so weights below 1
            // total never roll, for example a total of 7.6 gives rolls 0 to 6.
            float roll = rand.Next(0, Mathf.FloorToInt(totalWeights));
            StrikeColumn hitCol = null;
            foreach (var col in columns)
            {
                if (roll < col.strikeWeight)
                {
                    hitCol = col;
                    break;
                }
                else
                {
                    roll -= col.strikeWeight;
                }
            }

            // Columns are walked in order and the roll is reduced by each weight; with the integer
            // roll this always lands on a column, because the roll stays below the total weight.
            Vector3Int strikePos = hitCol.CalculateLightningDamage(LightningManager.instance.strikeRadius, LightningManager.instance.strikeRange);

            var vfx = Instantiate(vfxPrefab);
            vfx.Play(WELVEREL_Utils.FromVoxel(hitCol.topmostCoord), strikePos);
        }
        else
        {
            Debug.LogError("No spawn columns to spawn lightning from, or total weight is 0");
        }
    }

    public void CalculateLightningProbThisFrame(float dt)
    {
        // Poisson chance of at least one strike in dt, for example 0.001 per second at dt 0.02
        // gives about 0.00002.
        float probPerSecond = 1 - Mathf.Exp(-LightningManager.instance.averageStrikesPerSecond * dt);
        // Each column rolls independently, so with 50 columns the chance of any strike is about 1
        // minus (1 - p) to the power 50.
        float probNoSpawn = Mathf.Pow(1 - probPerSecond, numSpawnPts);
        float probSpawn = 1 - probNoSpawn;
        double spawnRoll = rand.NextDouble();
        if (probSpawn > spawnRoll)
        {
            SpawnLightningWeighted();
        }
    }
}
