// Stands in for Unity's Unity.Collections (NativeList<T>: a growable list in native memory).
using System;
using System.Runtime.CompilerServices;

namespace Unity.Collections
{
	/// <summary>
	/// A growable list of T in native memory. The struct points at a shared header, so copies of it
	/// (in jobs, in other structs) see the same elements and the same Length.
	/// </summary>
	public unsafe struct NativeList<T> : IDisposable where T : unmanaged
	{
		internal struct Header
		{
			public T* Ptr;
			public int Length;
			public int Capacity;
			public AllocatorManager.AllocatorHandle Allocator;
		}

		internal Header* m_ListData;

		public NativeList(AllocatorManager.AllocatorHandle allocator) : this(1, allocator)
		{
		}

		public NativeList(int initialCapacity, AllocatorManager.AllocatorHandle allocator)
		{
			if (initialCapacity < 0)
			{
				throw new ArgumentOutOfRangeException(nameof(initialCapacity));
			}
			m_ListData = (Header*)AllocatorManager.Allocate(allocator, sizeof(Header));
			m_ListData->Allocator = allocator;
			m_ListData->Length = 0;
			m_ListData->Capacity = 0;
			m_ListData->Ptr = null;
			SetCapacity(Math.Max(initialCapacity, 1));
		}

		public bool IsCreated => m_ListData != null;

		Header* Data
		{
			get
			{
				if (m_ListData == null)
				{
					throw new ObjectDisposedException("The NativeList is not created or has been disposed.");
				}
				return m_ListData;
			}
		}

		/// <summary>Number of elements. Setting it grows the list (new elements cleared) or cuts it.</summary>
		public int Length
		{
			get => Data->Length;
			set => Resize(value, NativeArrayOptions.ClearMemory);
		}

		/// <summary>Elements there is room for before the memory must grow.</summary>
		public int Capacity
		{
			get => Data->Capacity;
			set => SetCapacity(value);
		}

		public T this[int index]
		{
			get
			{
				CheckIndex(index);
				return m_ListData->Ptr[index];
			}
			set
			{
				CheckIndex(index);
				m_ListData->Ptr[index] = value;
			}
		}

		/// <summary>The element at index, by reference.</summary>
		public ref T ElementAt(int index)
		{
			CheckIndex(index);
			return ref m_ListData->Ptr[index];
		}

		void CheckIndex(int index)
		{
			if ((uint)index >= (uint)Data->Length)
			{
				throw new IndexOutOfRangeException($"Index {index} is out of range in NativeList of '{m_ListData->Length}' Length.");
			}
		}

		/// <summary>Makes room for capacity elements (at least Length) without changing Length.</summary>
		public void SetCapacity(int capacity)
		{
			var d = Data;
			if (capacity < d->Length)
			{
				throw new ArgumentOutOfRangeException(nameof(capacity), "Capacity must be >= Length");
			}
			if (capacity == d->Capacity)
			{
				return;
			}
			var ptr = (T*)AllocatorManager.Allocate(d->Allocator, (long)Math.Max(capacity, 1) * sizeof(T));
			if (d->Ptr != null)
			{
				Buffer.MemoryCopy(d->Ptr, ptr, (long)capacity * sizeof(T), (long)Math.Min(d->Length, capacity) * sizeof(T));
				AllocatorManager.Free(d->Allocator, d->Ptr);
			}
			d->Ptr = ptr;
			d->Capacity = capacity;
		}

		void EnsureCapacity(int length)
		{
			if (length > Data->Capacity)
			{
				SetCapacity(Math.Max(length, m_ListData->Capacity * 2));
			}
		}

		/// <summary>Sets Length, growing the memory when needed.</summary>
		void Resize(int length, NativeArrayOptions options)
		{
			if (length < 0)
			{
				throw new ArgumentOutOfRangeException(nameof(length));
			}
			int old = Data->Length;
			EnsureCapacity(length);
			if (length > old && options == NativeArrayOptions.ClearMemory)
			{
				new Span<T>(m_ListData->Ptr + old, length - old).Clear();
			}
			m_ListData->Length = length;
		}

		public void Add(in T value)
		{
			int length = Data->Length;
			EnsureCapacity(length + 1);
			m_ListData->Ptr[length] = value;
			m_ListData->Length = length + 1;
		}

		public void AddRange(NativeArray<T> array)
		{
			AddRange(array.m_Buffer, array.Length);
		}

		/// <summary>Appends count elements read from ptr.</summary>
		public void AddRange(void* ptr, int count)
		{
			if (count < 0)
			{
				throw new ArgumentOutOfRangeException(nameof(count));
			}
			int length = Data->Length;
			EnsureCapacity(length + count);
			Buffer.MemoryCopy(ptr, m_ListData->Ptr + length, (long)count * sizeof(T), (long)count * sizeof(T));
			m_ListData->Length = length + count;
		}

		/// <summary>Removes the element at index by moving the last element into its place.</summary>
		public void RemoveAtSwapBack(int index)
		{
			CheckIndex(index);
			int last = m_ListData->Length - 1;
			m_ListData->Ptr[index] = m_ListData->Ptr[last];
			m_ListData->Length = last;
		}

		/// <summary>Removes the element at index, keeping the order of the rest.</summary>
		public void RemoveAt(int index)
		{
			CheckIndex(index);
			int length = m_ListData->Length;
			AsSpan().Slice(index + 1).CopyTo(AsSpan().Slice(index));
			m_ListData->Length = length - 1;
		}

		public void Clear()
		{
			Data->Length = 0;
		}

		/// <summary>A NativeArray over the list's current elements; it shares the memory and is valid until the list grows or is disposed.</summary>
		public NativeArray<T> AsArray()
		{
			return NativeArray<T>.View(Data->Ptr, m_ListData->Length);
		}

		public NativeArray<T>.Enumerator GetEnumerator()
		{
			return new NativeArray<T>.Enumerator(AsArray());
		}

		/// <summary>The list's current elements as an array view, as AsArray.</summary>
		public static implicit operator NativeArray<T>(NativeList<T> list)
		{
			return list.AsArray();
		}

		internal Span<T> AsSpan()
		{
			return new Span<T>(Data->Ptr, m_ListData->Length);
		}

		internal T* GetUnsafePtr()
		{
			return Data->Ptr;
		}

		/// <summary>Gives the memory back. Nothing happens for a list that was never created (or that this copy already disposed).</summary>
		public void Dispose()
		{
			if (m_ListData == null)
			{
				return;
			}
			var d = m_ListData;
			var allocator = d->Allocator;
			AllocatorManager.Free(allocator, d->Ptr);
			AllocatorManager.Free(allocator, d);
			m_ListData = null;
		}
	}
}
