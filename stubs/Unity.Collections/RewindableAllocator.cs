// Stands in for Unity's Unity.Collections (RewindableAllocator: scratch memory handed out from blocks and taken back all at once).
using System;
using System.Runtime.InteropServices;

namespace Unity.Collections
{
	/// <summary>
	/// Hands out memory from large blocks by moving a pointer forward; single frees do nothing.
	/// Rewind takes everything back at once. When a block is full a bigger one is added.
	/// The struct holds only plain values (it lives in native memory, see AllocatorHelper).
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public unsafe struct RewindableAllocator : AllocatorManager.IAllocator
	{
		[StructLayout(LayoutKind.Sequential)]
		struct MemoryBlock
		{
			public byte* m_pointer;
			public long m_bytes;
			public long m_current;
		}

		AllocatorManager.AllocatorHandle m_handle;
		// Table of blocks, m_blockCapacity slots; blocks 0..m_used are held.
		MemoryBlock* m_blocks;
		int m_blockCapacity;
		// Index of the last block in use, the one allocations are taken from (-1 before Initialize).
		// Rewind releases blocks 1..m_used and keeps block 0.
		int m_used;
		long m_initialBlockSize;

		public AllocatorManager.AllocatorHandle Handle
		{
			get => m_handle;
			set => m_handle = value;
		}

		/// <summary>Number of blocks currently held.</summary>
		public int BlocksAllocated => m_blocks == null ? 0 : m_used + 1;

		/// <summary>Starts with one block of initialSizeInBytes.</summary>
		public void Initialize(int initialSizeInBytes)
		{
			if (m_blocks != null)
			{
				Dispose();
			}
			m_initialBlockSize = Math.Max(initialSizeInBytes, 1024);
			m_blockCapacity = 8;
			m_blocks = (MemoryBlock*)NativeMemory.AllocZeroed((nuint)(m_blockCapacity * sizeof(MemoryBlock)));
			m_blocks[0] = NewBlock(m_initialBlockSize);
			m_used = 0;
		}

		static MemoryBlock NewBlock(long bytes)
		{
			return new MemoryBlock
			{
				m_pointer = (byte*)NativeMemory.AlignedAlloc((nuint)bytes, 64),
				m_bytes = bytes,
				m_current = 0,
			};
		}

		public void* Allocate(long bytes, int alignment)
		{
			if (m_blocks == null)
			{
				throw new InvalidOperationException("RewindableAllocator is not initialized");
			}
			long align = Math.Max(alignment, 1);
			bytes = Math.Max(bytes, 1);
			MemoryBlock* block = m_blocks + m_used;
			long start = (block->m_current + align - 1) / align * align;
			if (start + bytes > block->m_bytes)
			{
				if (m_used + 1 == m_blockCapacity)
				{
					int newCapacity = m_blockCapacity * 2;
					var table = (MemoryBlock*)NativeMemory.AllocZeroed((nuint)(newCapacity * sizeof(MemoryBlock)));
					Buffer.MemoryCopy(m_blocks, table, newCapacity * sizeof(MemoryBlock), m_blockCapacity * sizeof(MemoryBlock));
					NativeMemory.Free(m_blocks);
					m_blocks = table;
					m_blockCapacity = newCapacity;
				}
				long size = Math.Max(m_blocks[m_used].m_bytes * 2, bytes + align);
				m_used++;
				m_blocks[m_used] = NewBlock(size);
				block = m_blocks + m_used;
				start = 0;
			}
			block->m_current = start + bytes;
			return block->m_pointer + start;
		}

		/// <summary>Single frees do nothing: the memory comes back at Rewind.</summary>
		public void Free(void* pointer)
		{
		}

		/// <summary>Takes back everything handed out: releases the blocks after the first (up to m_used) and empties the first.</summary>
		public void Rewind()
		{
			if (m_blocks == null)
			{
				return;
			}
			for (int i = m_used; i >= 1; i--)
			{
				NativeMemory.AlignedFree(m_blocks[i].m_pointer);
				m_blocks[i] = default;
			}
			m_used = 0;
			m_blocks[0].m_current = 0;
		}

		/// <summary>Releases every block.</summary>
		public void Dispose()
		{
			if (m_blocks == null)
			{
				return;
			}
			for (int i = m_used; i >= 0; i--)
			{
				NativeMemory.AlignedFree(m_blocks[i].m_pointer);
			}
			NativeMemory.Free(m_blocks);
			m_blocks = null;
			m_blockCapacity = 0;
			m_used = -1;
		}
	}
}
