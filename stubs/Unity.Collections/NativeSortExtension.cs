// Stands in for Unity's Unity.Collections (NativeSortExtension: sorting native containers).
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
	}
}
