using System.Diagnostics;
using MessagePack;
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// World-space box with the range of terrain chunk columns it covers, clamped to the loaded chunk
/// grid.
/// </summary>
public struct InstanceAABB
{
    public Unity.Mathematics.int3 minimumPosition;
    public Unity.Mathematics.int3 maximumPosition;
    public Unity.Mathematics.int2 minimumChunkIndex;
    public Unity.Mathematics.int2 maximumChunkIndex;
    
    public InstanceAABB(Unity.Mathematics.int3 start, Unity.Mathematics.int3 end)
    {
        // Division that rounds toward negative infinity. For example, -1/30 gives -1 and -30/30
        // gives -1, where plain C# division would give 0 and -1.
        static int RoundDownDivide(int value, int divisor)
        {
            if (value >= 0) // Same as Mathf.FloorToInt, always round towards lower value
            {
                return value / divisor;
            }
            
            return (value - divisor + 1) / divisor; // Round towards lower value if not perfectly divisible
        }
        
        // The low byte of startingChunk is the x base and the byte at bit 16 is the z base. Both
        // are subtracted so that indices start at the first stored column.
        var voxelData = VoxelManager.instance.compressedVoxData;
        
        // Min diff bits are in the low part, max in the high part
        int startingMinDiffBits = (voxelData.startingChunk & 0xFF); // Min diff x stored in low int
        int startingMaxDiffBits = ((voxelData.startingChunk >> 16) & 0xFF); // Max diff z stored in high int
        
        int xNum = voxelData.xNum;
        int zNum = voxelData.zNum;
        
        // Start and end can be any two corners because min and max normalise them.
        minimumPosition = Unity.Mathematics.math.min(start, end);
        maximumPosition = Unity.Mathematics.math.max(start, end);

        // Chunk indices in terms of starting column, off by one in both axes so clamp to the correct num-1
        const int staticOffset = 128; // To fit within int8 limited range range (-128 - 127)
        // Chunks are 30 voxels wide. The +128 bias is capped at 255 before the base is subtracted.
        // For example, x=-45 gives -2+128=126.
        minimumChunkIndex.x = Unity.Mathematics.math.min((int) RoundDownDivide(this.minimumPosition.x, 30) + staticOffset, 255) - startingMinDiffBits;
        minimumChunkIndex.y = Unity.Mathematics.math.min((int) RoundDownDivide(this.minimumPosition.z, 30) + staticOffset, 255) - startingMaxDiffBits;
        maximumChunkIndex.x = Unity.Mathematics.math.min((int) RoundDownDivide(this.maximumPosition.x, 30) + staticOffset, 255) - startingMinDiffBits;
        maximumChunkIndex.y = Unity.Mathematics.math.min((int) RoundDownDivide(this.maximumPosition.z, 30) + staticOffset, 255) - startingMaxDiffBits;
        
        // Indices outside the stored area are clamped to the edge chunk rather than rejected.
        var clampValue = new Unity.Mathematics.int2(xNum - 1, zNum - 1);
        this.minimumChunkIndex = Unity.Mathematics.math.clamp(this.minimumChunkIndex, new Unity.Mathematics.int2(0, 0), clampValue);
        this.maximumChunkIndex = Unity.Mathematics.math.clamp(this.maximumChunkIndex, new Unity.Mathematics.int2(0, 0), clampValue);
    }
}
