// Stands in for Unity's Unity.Collections (NativeSlice<T>: a strided view over native memory).
using System;
using System.Runtime.CompilerServices;

namespace Unity.Collections
{
	/// <summary>Length elements of T, Stride bytes apart, in memory owned by someone else.</summary>
	public unsafe struct NativeSlice<T> where T : struct
	{
		internal byte* m_Buffer;
		internal int m_Stride;
		internal int m_Length;

		public int Length => m_Length;

		public T this[int index]
		{
			get
			{
				CheckIndex(index);
				return Unsafe.ReadUnaligned<T>(m_Buffer + (long)index * m_Stride);
			}
			set
			{
				CheckIndex(index);
				Unsafe.WriteUnaligned(m_Buffer + (long)index * m_Stride, value);
			}
		}

		void CheckIndex(int index)
		{
			if ((uint)index >= (uint)m_Length)
			{
				throw new IndexOutOfRangeException($"Index {index} is out of range of '{m_Length}' Length.");
			}
		}
	}
}
