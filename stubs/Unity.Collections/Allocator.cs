// Stands in for Unity's Unity.Collections (Allocator, NativeArrayOptions).
namespace Unity.Collections
{
	/// <summary>Where native memory comes from. Values up to FirstUserIndex are the built-in allocators.</summary>
	public enum Allocator
	{
		Invalid = 0,
		None = 1,
		Temp = 2,
		TempJob = 3,
		Persistent = 4,
		FirstUserIndex = 64,
	}

	public enum NativeArrayOptions
	{
		UninitializedMemory = 0,
		ClearMemory = 1,
	}
}
