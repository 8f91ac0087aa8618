// Stands in for Unity's Unity.Collections.LowLevel.Unsafe (NativeSliceUnsafeUtility: slices over raw memory).
using System;

namespace Unity.Collections.LowLevel.Unsafe
{
	public static unsafe class NativeSliceUnsafeUtility
	{
		/// <summary>A slice of length elements, stride bytes apart, starting at dataPointer; the memory stays the caller's.</summary>
		public static NativeSlice<T> ConvertExistingDataToNativeSlice<T>(void* dataPointer, int stride, int length) where T : struct
		{
			if (length < 0)
			{
				throw new ArgumentOutOfRangeException(nameof(length));
			}
			if (stride < 0)
			{
				throw new ArgumentOutOfRangeException(nameof(stride));
			}
			return new NativeSlice<T> { m_Buffer = (byte*)dataPointer, m_Stride = stride, m_Length = length };
		}
	}
}
