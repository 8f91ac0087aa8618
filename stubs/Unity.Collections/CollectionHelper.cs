// Stands in for Unity's Unity.Collections (CollectionHelper: native arrays from any allocator handle).
namespace Unity.Collections
{
	public static unsafe class CollectionHelper
	{
		/// <summary>A new array of length elements from the allocator named by allocator (built-in or custom).</summary>
		public static NativeArray<T> CreateNativeArray<T>(int length, AllocatorManager.AllocatorHandle allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory) where T : struct
		{
			return NativeArray<T>.Allocate(length, allocator, options);
		}

		/// <summary>A new array holding a copy of array, with memory from the given custom allocator.</summary>
		public static NativeArray<T> CreateNativeArray<T, U>(T[] array, ref U allocator) where T : struct where U : unmanaged, AllocatorManager.IAllocator
		{
			var result = NativeArray<T>.Allocate(array.Length, allocator.Handle, NativeArrayOptions.UninitializedMemory);
			result.CopyFrom(array);
			return result;
		}
	}
}
