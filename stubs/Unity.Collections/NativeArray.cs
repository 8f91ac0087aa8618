// Stands in for Unity's Unity.Collections (NativeArray<T>: a fixed-length array in native memory).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Unity.Collections
{
	/// <summary>
	/// A fixed-length array of T in native memory. Copies of the struct share the memory. An array made by
	/// GetSubArray or a list's AsArray does not own its memory (its allocator is None).
	/// </summary>
	public unsafe struct NativeArray<T> : IDisposable where T : struct
	{
		internal void* m_Buffer;
		internal int m_Length;
		internal AllocatorManager.AllocatorHandle m_AllocatorLabel;

		public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
		{
			this = Allocate(length, allocator, options);
		}

		internal static NativeArray<T> Allocate(int length, AllocatorManager.AllocatorHandle allocator, NativeArrayOptions options)
		{
			if (length < 0)
			{
				throw new ArgumentOutOfRangeException(nameof(length), "Length must be >= 0");
			}
			if (RuntimeHelpers.IsReferenceOrContainsReferences<T>())
			{
				throw new InvalidOperationException($"{typeof(T)} holds managed references and cannot be kept in a NativeArray");
			}
			long bytes = (long)length * Unsafe.SizeOf<T>();
			var array = new NativeArray<T>
			{
				m_Buffer = AllocatorManager.Allocate(allocator, bytes),
				m_Length = length,
				m_AllocatorLabel = allocator,
			};
			if (options == NativeArrayOptions.ClearMemory)
			{
				new Span<byte>(array.m_Buffer, (int)bytes).Clear();
			}
			return array;
		}

		/// <summary>A view over memory owned by someone else.</summary>
		internal static NativeArray<T> View(void* buffer, int length)
		{
			return new NativeArray<T> { m_Buffer = buffer, m_Length = length, m_AllocatorLabel = Allocator.None };
		}

		public int Length => m_Length;

		public bool IsCreated => m_Buffer != null;

		public T this[int index]
		{
			get
			{
				CheckIndex(index);
				return Unsafe.Read<T>((byte*)m_Buffer + (long)index * Unsafe.SizeOf<T>());
			}
			set
			{
				CheckIndex(index);
				Unsafe.Write((byte*)m_Buffer + (long)index * Unsafe.SizeOf<T>(), value);
			}
		}

		void CheckIndex(int index)
		{
			if (m_Buffer == null)
			{
				throw new ObjectDisposedException("The NativeArray is not created or has been disposed.");
			}
			if ((uint)index >= (uint)m_Length)
			{
				throw new IndexOutOfRangeException($"Index {index} is out of range of '{m_Length}' Length.");
			}
		}

		/// <summary>The elements as a span over the native memory.</summary>
		internal Span<T> AsSpanInternal()
		{
			return m_Buffer == null ? Span<T>.Empty : new Span<T>(m_Buffer, m_Length);
		}

		/// <summary>Gives the memory back. Nothing happens for an array that was never created (or that this copy already disposed).</summary>
		public void Dispose()
		{
			if (m_Buffer == null)
			{
				return;
			}
			if (m_AllocatorLabel.ToAllocator == Allocator.None || m_AllocatorLabel.ToAllocator == Allocator.Invalid)
			{
				throw new InvalidOperationException("The NativeArray can not be Disposed because it was not allocated with a valid allocator.");
			}
			AllocatorManager.Free(m_AllocatorLabel, m_Buffer);
			m_Buffer = null;
			m_Length = 0;
		}

		/// <summary>A view of length elements starting at start; it shares this array's memory.</summary>
		public NativeArray<T> GetSubArray(int start, int length)
		{
			if (start < 0 || length < 0 || (long)start + length > m_Length)
			{
				throw new ArgumentOutOfRangeException(nameof(start), $"Sub array range {start}-{start + length - 1} is outside the range of the native array 0-{m_Length - 1}");
			}
			return View((byte*)m_Buffer + (long)start * Unsafe.SizeOf<T>(), length);
		}

		/// <summary>The same memory seen as elements of U, which must have the size of T.</summary>
		public NativeArray<U> Reinterpret<U>() where U : struct
		{
			if (Unsafe.SizeOf<U>() != Unsafe.SizeOf<T>())
			{
				throw new InvalidOperationException($"Types {typeof(T)} ({Unsafe.SizeOf<T>()} bytes) and {typeof(U)} ({Unsafe.SizeOf<U>()} bytes) differ in size");
			}
			return new NativeArray<U> { m_Buffer = m_Buffer, m_Length = m_Length, m_AllocatorLabel = m_AllocatorLabel };
		}

		public void CopyFrom(T[] array)
		{
			if (array.Length != m_Length)
			{
				throw new ArgumentException("source and destination length must be the same");
			}
			array.AsSpan().CopyTo(AsSpanInternal());
		}

		public void CopyTo(NativeArray<T> array)
		{
			if (array.m_Length != m_Length)
			{
				throw new ArgumentException("source and destination length must be the same");
			}
			AsSpanInternal().CopyTo(array.AsSpanInternal());
		}

		/// <summary>Copies length elements from src at srcIndex to dst at dstIndex (the ranges may overlap).</summary>
		public static void Copy(NativeArray<T> src, int srcIndex, NativeArray<T> dst, int dstIndex, int length)
		{
			if (length < 0 || srcIndex < 0 || dstIndex < 0 || (long)srcIndex + length > src.m_Length || (long)dstIndex + length > dst.m_Length)
			{
				throw new ArgumentOutOfRangeException(nameof(length), "Copy range is outside the arrays");
			}
			src.AsSpanInternal().Slice(srcIndex, length).CopyTo(dst.AsSpanInternal().Slice(dstIndex, length));
		}

		public Enumerator GetEnumerator()
		{
			return new Enumerator(this);
		}

		public struct Enumerator : IEnumerator<T>
		{
			NativeArray<T> m_Array;
			int m_Index;

			public Enumerator(NativeArray<T> array)
			{
				m_Array = array;
				m_Index = -1;
			}

			public T Current => m_Array[m_Index];
			object IEnumerator.Current => Current;
			public bool MoveNext() => ++m_Index < m_Array.m_Length;
			public void Reset() => m_Index = -1;
			public void Dispose() { }
		}
	}
}
