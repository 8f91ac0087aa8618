// Stands in for Unity's Unity.Collections (NativeSortExtension: sorting and searching native containers).
using System;

namespace Unity.Collections
{
	public static class NativeSortExtension
	{
		/// <summary>Sorts the list's elements ascending, in place.</summary>
		public static void Sort<T>(this NativeList<T> list) where T : unmanaged, IComparable<T>
		{
			list.AsSpan().Sort();
		}

		/// <summary>Index of value in the sorted array, or the bitwise complement of where it would go.</summary>
		public static int BinarySearch<T>(this NativeArray<T> array, T value) where T : unmanaged, IComparable<T>
		{
			return MemoryExtensions.BinarySearch<T>(array.AsSpanInternal(), value);
		}

		/// <summary>Index of value in the sorted list, or the bitwise complement of where it would go.</summary>
		public static int BinarySearch<T>(this NativeList<T> list, T value) where T : unmanaged, IComparable<T>
		{
			return MemoryExtensions.BinarySearch<T>(list.AsSpan(), value);
		}
	}
}
