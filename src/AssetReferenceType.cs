/// <summary>
/// The kinds of asset an addressable group holds references to.
/// </summary>
public enum AssetReferenceType
{
	CompressedVoxelData,
	BiomeDefinition
}
