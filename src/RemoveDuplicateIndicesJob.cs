/*
 * Sorts the list in place and compacts it so each distinct value remains once, in ascending order.
 * Lists of zero or one entry are left as they are.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;

[BurstCompile]
public struct RemoveDuplicateIndicesJob : IJob
{
	public NativeList<int> Indices;

	public void Execute()
	{
        if (Indices.Length == 0 || Indices.Length == 1)
        {
            // nothing to remove
            return;
        }
        
        Indices.Sort();
        
        int indicesOffset = 0;
        for (int i = 0; i < Indices.Length - 1; i++)
        {
            if (Indices[i] != Indices[i + 1])
            {
                Indices[indicesOffset] = Indices[i];
                indicesOffset++;
            }
        }
        
        // The loop keeps a value only when its successor differs, so the last value is written
        // here; e.g. [1,1,2] becomes [1,2].
        Indices[indicesOffset] = Indices[Indices.Length - 1];
        indicesOffset++;
        
        Indices.Length = indicesOffset;
	}
}
