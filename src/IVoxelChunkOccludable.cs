/// <summary>
/// Single-method contract for objects that refresh their occlusion on request.
/// </summary>
public interface IVoxelChunkOccludable
{
    public void UpdateOcclusion();
}
