// Stands in for Unity's Unity.Collections (AllocatorHelper<T>: keeps a custom allocator in native memory and registers it).
using System;

namespace Unity.Collections
{
	/// <summary>Places a custom allocator struct in memory from a backing allocator, so it keeps its address, and registers it for a handle.</summary>
	public unsafe struct AllocatorHelper<T> : IDisposable where T : unmanaged, AllocatorManager.IAllocator
	{
		T* m_allocator;
		AllocatorManager.AllocatorHandle m_backingAllocator;

		public AllocatorHelper(AllocatorManager.AllocatorHandle backingAllocator)
		{
			m_backingAllocator = backingAllocator;
			m_allocator = (T*)AllocatorManager.Allocate(backingAllocator, sizeof(T), AllocatorManager.DefaultAlignment);
			*m_allocator = default;
			m_allocator->Handle = AllocatorManager.Register(m_allocator);
		}

		/// <summary>The allocator itself, in place.</summary>
		public ref T Allocator => ref *m_allocator;

		/// <summary>Unregisters the allocator and gives its memory back. The allocator's own Dispose is the caller's.</summary>
		public void Dispose()
		{
			if (m_allocator == null)
			{
				return;
			}
			AllocatorManager.Unregister(m_allocator->Handle);
			AllocatorManager.Free(m_backingAllocator, m_allocator);
			m_allocator = null;
		}
	}
}
