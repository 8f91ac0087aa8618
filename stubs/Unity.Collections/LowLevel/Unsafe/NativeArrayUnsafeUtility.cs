// Stands in for Unity's Unity.Collections.LowLevel.Unsafe (NativeArrayUnsafeUtility: a native array's memory).
namespace Unity.Collections.LowLevel.Unsafe
{
	public static unsafe class NativeArrayUnsafeUtility
	{
		/// <summary>Address of the array's first element.</summary>
		public static void* GetUnsafePtr<T>(this NativeArray<T> nativeArray) where T : struct
		{
			return nativeArray.m_Buffer;
		}
	}
}
