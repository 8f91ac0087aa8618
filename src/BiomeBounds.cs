/*
 * Describes an axis-aligned box of voxel coordinates, inclusive on both ends, tagged with its
 * owning biome, border type, facing side and the voxMin..voxMax range of that biome's voxeland.
 * The static methods rewrite a list of these boxes in place while a caller walks it by index:
 * SplitIntoBorders peels a shell off one box, MarkBorderOverlap shrinks a box to its intersection
 * with another and classifies both, and CutAndSplit removes the overlap from a box. Each carves
 * pieces with SplitBound and moves the ref indices so new pieces aren't revisited and the other
 * index still names the same box.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Voxeland5;
using UnityEngine.Serialization;

[Serializable]
public class BiomeBounds
{
    public string biomeName;
    public Vector3Int min;
    public Vector3Int max;

    /// <summary>
    /// Set to -1, 0 or 1 per axis by SplitBound, with at most one axis non-zero, naming the side of
    /// the original box a border piece lies on.
    /// </summary>
    public Vector3Int borderFacing;
    
    /// <summary>
    /// Not serialized; voxMin is what GetVoxelandOffset returns, and both are compared against box
    /// corners in the external border test.
    /// </summary>
    [NonSerialized]
    public Vector3Int voxMin, voxMax;
    public BorderType borderType;
    public BiomeDefinition biomeDef { get => biome.biome; }
    
    /// <summary>
    /// Indices into the bounds list of the boxes this one was marked against in MarkBorderOverlap.
    /// </summary>
    public List<int> linkedBiomes = new List<int>();
    public Voxeland voxeland { get => biome.voxeland; }

    /// <summary>
    /// Thickness in voxels of the shell SplitIntoBorders peels off each face.
    /// </summary>
    public const int BORDER_OVERLAP = 2;
    [NonSerialized]
    public Biome biome;

    public enum BorderType
    {
        Interior,
        OverlapBorder,
        ExternalBorder,
    }

    public override string ToString()
    {
        return $"{biome.name}({borderType}=>{borderFacing}): {min}=>{max}";
    }

    public void GetVoxelandOffset(out int vx, out int vy, out int vz)
    {
        vx = voxMin.x;
        vy = voxMin.y;
        vz = voxMin.z;
    }

    /// <summary>
    /// Inclusive on both ends, so boxes that only share a face, such as max.x 9 against min.x 9,
    /// count as overlapping.
    /// </summary>
    public bool Overlaps(BiomeBounds bb2)
    {
        return bb2.min.x <= max.x && bb2.min.y <= max.y && bb2.min.z <= max.z
               && min.x <= bb2.max.x && min.y <= bb2.max.y && min.z <= bb2.max.z;
    }

    public bool Overlaps(Vector3Int minTest, Vector3Int maxTest)
    {
        return minTest.x <= max.x && minTest.y <= max.y && minTest.z <= max.z
                                  && min.x <= maxTest.x && min.y <= maxTest.y && min.z <= maxTest.z;
    }

    /// <summary>
    /// Takes the per-axis max of the mins and min of the maxes; when the boxes don't overlap,
    /// cutMin exceeds cutMax on some axis.
    /// </summary>
    public void GetIntersect(BiomeBounds bb2, out Vector3Int cutMin, out Vector3Int cutMax)
    {
        cutMin = new Vector3Int(
            Math.Max(this.min.x, bb2.min.x),
            Math.Max(this.min.y, bb2.min.y),
            Math.Max(this.min.z, bb2.min.z));
        
        cutMax = new Vector3Int(
            Math.Min(this.max.x, bb2.max.x),
            Math.Min(this.max.y, bb2.max.y),
            Math.Min(this.max.z, bb2.max.z));
    }
    
    public bool IsInside(Vector3Int testPt)
    {
        return testPt.x <= max.x && testPt.x >= min.x && testPt.y <= max.y && testPt.y >= min.y && testPt.z <= max.z && testPt.z >= min.z;
    }
    
    public bool IsInside(int x, int y, int z)
    {
        return x <= max.x && x >= min.x && y <= max.y && y >= min.y && z <= max.z && z >= min.z;
    }

    public static void SplitIntoBorders(List<BiomeBounds> biomeBounds, ref int index )
    {
        var bb1 = biomeBounds[index];
        // When max minus min is under 4 on any axis, the whole box is marked external and nothing
        // is split.
        if (bb1.max.x - bb1.min.x < 2*BORDER_OVERLAP || bb1.max.y - bb1.min.y < 2*BORDER_OVERLAP ||
            bb1.max.z - bb1.min.z < 2*BORDER_OVERLAP)
        {
            bb1.borderType = BorderType.ExternalBorder;
            return;
        }

        // Example: min 0 and max 9 give an inner box 2..7, leaving two-voxel slabs 0..1 and 8..9
        // on each axis.
        var cutMin = bb1.min + BORDER_OVERLAP*Vector3Int.one;
        var cutMax = bb1.max - BORDER_OVERLAP*Vector3Int.one;

        var newBoundsCount = SplitBound(bb1, biomeBounds, cutMin, cutMax, index + 1, true, true);
        for (int i = 1; i <= newBoundsCount; i++)
            biomeBounds[index + i].borderType = BorderType.ExternalBorder;
        
        bb1.min = cutMin;
        bb1.max = cutMax;
        // The box itself becomes the inner core, and advancing index past the new shell pieces
        // keeps the caller from splitting them again.
        index = index + newBoundsCount;
    }

    public static void MarkBorderOverlap(List<BiomeBounds> biomeBounds, ref int index, ref int otherIndex)
    {
        var bb1 = biomeBounds[index];
        var bb2 = biomeBounds[otherIndex];

        if (bb1.biome == bb2.biome)
        {
            Debug.LogError(string.Format("Using same biome for {0}/{1} with {2} and {3}", index, otherIndex, bb1, bb2));
            return;
        }
        
        bb1.GetIntersect(bb2, out var cutMin, out var cutMax);
        
        // Pieces of bb1 outside the intersection are inserted right after it with bb1's current
        // border type and facing; a later otherIndex is shifted by that count so it still names
        // bb2.
        var added = SplitBound(bb1, biomeBounds, cutMin, cutMax, index + 1, true, false);
        if (otherIndex > index)
            otherIndex += added;
        
        bb1.min = cutMin;
        bb1.max = cutMax;
        
        BorderType borderType;
        // External wins when the shrunken bb1 reaches the end of bb2's voxeland range on bb1's
        // facing side, or when an already external bb2's facing side meets the end of bb1's own
        // range; otherwise the same definition means interior and different ones mean overlap.
        if (TestMutualExternalBorder(bb1,bb2))
        {
            borderType = BorderType.ExternalBorder;
        }
        else if (bb1.biomeDef == bb2.biomeDef)
        {
            borderType = BorderType.Interior;
        }
        else
        {
            borderType = BiomeBounds.BorderType.OverlapBorder;
        }

        bb1.borderType = borderType;
        bb2.borderType = borderType;

        bb1.linkedBiomes.Add(otherIndex);
    }

    static bool TestMutualExternalBorder(BiomeBounds bb1, BiomeBounds bb2)
    {
        return MutualExternalBorderTestHelper(bb1.min, bb1.max, bb1.borderFacing, bb2.voxMin, bb2.voxMax) ||
               (bb2.borderType == BiomeBounds.BorderType.ExternalBorder && MutualExternalBorderTestHelper(bb1.min, bb1.max, bb2.borderFacing, bb1.voxMin, bb1.voxMax));
    }

    /// <summary>
    /// Per axis, facing -1 passes when min is at or below voxMin and facing 1 when max is at or
    /// above voxMax, so the box reaches that end of the range; max.x 50 with voxMax.x 50 gives 0,
    /// and 1 &gt; 0 passes. Facing 0 never passes.
    /// </summary>
    static bool MutualExternalBorderTestHelper(Vector3Int min, Vector3Int max, Vector3Int facing, Vector3Int voxMin, Vector3Int voxMax)
    {
        var minDist = voxMin - min;
        var maxDist = voxMax - max;
        return MutualExternalBorderTestHelper2(facing.x, minDist.x, maxDist.x) ||
               MutualExternalBorderTestHelper2(facing.y, minDist.y, maxDist.y) ||
               MutualExternalBorderTestHelper2(facing.z, minDist.z, maxDist.z);
    }

    static bool MutualExternalBorderTestHelper2(int facing, int testMin, int testMax)
    {
        switch (facing)
        {
            case -1:
                return -1<testMin;
            case 1:
                return 1>testMax;
        }
        return false;
    }
    
    public static void CutAndSplit(List<BiomeBounds> biomeBounds, ref int index, ref int otherIndex)
    {
        var bb1 = biomeBounds[index];
        var bb2 = biomeBounds[otherIndex];

        if (bb1.biome == bb2.biome)
        {
            Debug.LogError(string.Format("Using same biome for {0}/{1} with {2} and {3}", index, otherIndex, bb1, bb2));
            return;
        }

        var voxeland = bb1.biome.voxeland;
        bb1.GetVoxelandOffset(out var vx, out var vy, out var vz);

        bb1.GetIntersect(bb2, out var cutMin, out var cutMax);
        
        // Only when bb1 comes first and bb2 is interior are the shared voxels emptied in bb1's
        // voxeland, with the matrix placed relative to the voxeland offset and sized inclusively:
        // cut x 10..14 with vx 5 gives origin 5 and width 5.
        if (index < otherIndex && bb2.borderType == BorderType.Interior)
        {
            var cutMat = new Matrix3<byte>(
                cutMin.x-vx,
                cutMin.y-vy,
                cutMin.z-vz,
                1 + cutMax.x-cutMin.x,
                1 + cutMax.y-cutMin.y,
                1 + cutMax.z-cutMin.z);
            cutMat.Fill(Data.emptyByte);
            voxeland.data.SetMatrix(cutMat);
        }

        // bb1 is replaced by its pieces at the same index; the intersection itself is dropped only
        // for an interior bb2, otherwise it stays as one more piece.
        biomeBounds.RemoveAt(index);
        var newBounds = SplitBound(bb1, biomeBounds, cutMin, cutMax, index, bb2.borderType == BorderType.Interior);
        
        //correct for removal
        if (otherIndex > index)
            otherIndex = otherIndex + (newBounds -1);
        
        //correct for additional bounds after split, so it doesn't get re-processed
        if (newBounds == 0)
            index = index - 1;
    }

    /// <param name="setBorderFacing">sets 'borderFacing' to 1 for the positive side, and -1 for the negative side</param>
    private static int SplitBound(BiomeBounds bb1, List<BiomeBounds> biomeBounds, Vector3Int cutMin, Vector3Int cutMax,
        int insertionIndex, bool excludeCenter, bool setBorderFacing = false)
    {
        // Cuts bb1 into slabs: full x slabs either side of the cut, then within its x range
        // full-depth y slabs, then z slabs and the centre, at most seven pieces, six with
        // excludeCenter. Forcing j or k to 1 off-centre makes that slab span the whole remaining
        // extent, and empty slabs where the cut touches a face are skipped.
        var added = 0;

        // Boundaries are given as starts: for bb1 0..9 cut to 2..7 this is 0, 2, 8, 10, giving x
        // ranges 0..1, 2..7 and 8..9.
        var x = new[]
        {
            bb1.min.x, cutMin.x, cutMax.x + 1, bb1.max.x + 1
        };

        var y = new[]
        {
            bb1.min.y, cutMin.y, cutMax.y + 1, bb1.max.y + 1
        };

        var z = new[]
        {
            bb1.min.z, cutMin.z, cutMax.z + 1, bb1.max.z + 1
        };


        int xMin, xMax, yMin, yMax, zMin, zMax;
        for (int i = -1; i <= 1; ++i)
        {
            xMin = x[i + 1];
            xMax = x[i + 2] - 1;
            if (xMin > xMax)
                continue;
            
            for (int j = -1; j <= 1; ++j)
            {
                yMin = y[j + 1];
                if (i != 0) j = 1;
                yMax = y[j + 2] - 1;

                if (yMin > yMax)
                    continue;

                for (int k = -1; k <= 1; ++k)
                {
                    bool isCenter = i == 0 && j == 0 && k == 0;
                    if (excludeCenter && isCenter)
                        continue;
                    
                    zMin = z[k + 1];
                    if (j != 0) k = 1;
                    zMax = z[k + 2] - 1;

                    if (zMin > zMax)
                        continue;
                    
                    var newBound = new BiomeBounds
                    {
                        biome = bb1.biome,
                        biomeName = bb1.biomeName,
                        borderType = bb1.borderType,
                        borderFacing = setBorderFacing ? new Vector3Int(
                            i,
                            i == 0 ? j : 0,
                            (j == 0 ? k : 0)) : bb1.borderFacing,
                        min = new Vector3Int(xMin, yMin, zMin),
                        max = new Vector3Int(xMax, yMax, zMax),
                        voxMin = bb1.voxMin,
                        voxMax = bb1.voxMax,
                    };

                    biomeBounds.Insert(insertionIndex + added++, newBound);
                }
            }
        }

        return added;
    }
}
