// Stands in for Unity's Unity.Collections (AllocatorManager: allocator handles, custom allocators, the built-in allocators on process memory).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Unity.Collections
{
	public static unsafe class AllocatorManager
	{
		/// <summary>Names an allocator: a built-in one (its Allocator value) or a registered custom one (index from Allocator.FirstUserIndex).</summary>
		public struct AllocatorHandle
		{
			public ushort Index;
			public ushort Version;

			public static implicit operator AllocatorHandle(Allocator a)
			{
				return new AllocatorHandle { Index = (ushort)a };
			}

			public Allocator ToAllocator => (Allocator)Index;
			public bool IsCustomAllocator => Index >= (ushort)Allocator.FirstUserIndex;

			public override string ToString() => IsCustomAllocator ? $"Custom allocator {Index}" : ToAllocator.ToString();
		}

		/// <summary>A custom allocator: hands out memory for its handle. Its struct must stay at one address while registered (AllocatorHelper keeps it in native memory).</summary>
		public interface IAllocator : IDisposable
		{
			AllocatorHandle Handle { get; set; }
			void* Allocate(long bytes, int alignment);
			void Free(void* pointer);
		}

		sealed class CustomEntry
		{
			public IntPtr state;
			public Func<IntPtr, long, int, IntPtr> allocate;
			public Action<IntPtr, IntPtr> free;
		}

		static readonly object s_lock = new object();
		static readonly List<CustomEntry> s_custom = new List<CustomEntry>();
		// Live blocks of the built-in allocators, so that a second Dispose of a copied container is caught instead of freeing twice.
		static readonly HashSet<IntPtr> s_live = new HashSet<IntPtr>();
		// Temp memory lives until the end of the frame it was taken in: blocks of earlier frames are released when Temp is next used.
		static readonly List<IntPtr> s_temp = new List<IntPtr>();
		static int s_tempFrame = int.MinValue;

		/// <summary>Frame counter for Temp memory; the engine core's frame count.</summary>
		static int CurrentFrame => UnityEngine.Time.frameCount;

		internal const int DefaultAlignment = 16;

		internal static AllocatorHandle Register<T>(T* allocator) where T : unmanaged, IAllocator
		{
			var entry = new CustomEntry
			{
				state = (IntPtr)allocator,
				allocate = (s, bytes, align) => (IntPtr)((T*)s)->Allocate(bytes, align),
				free = (s, p) => ((T*)s)->Free((void*)p),
			};
			lock (s_lock)
			{
				int slot = s_custom.IndexOf(null);
				if (slot < 0)
				{
					slot = s_custom.Count;
					s_custom.Add(entry);
				}
				else
				{
					s_custom[slot] = entry;
				}
				return new AllocatorHandle { Index = (ushort)((int)Allocator.FirstUserIndex + slot), Version = 1 };
			}
		}

		internal static void Unregister(AllocatorHandle handle)
		{
			lock (s_lock)
			{
				int slot = handle.Index - (int)Allocator.FirstUserIndex;
				if (slot >= 0 && slot < s_custom.Count)
				{
					s_custom[slot] = null;
				}
			}
		}

		static CustomEntry Custom(AllocatorHandle handle)
		{
			lock (s_lock)
			{
				int slot = handle.Index - (int)Allocator.FirstUserIndex;
				if (slot < 0 || slot >= s_custom.Count || s_custom[slot] == null)
				{
					throw new InvalidOperationException($"{handle} is not registered");
				}
				return s_custom[slot];
			}
		}

		/// <summary>Takes bytes from the allocator named by handle.</summary>
		internal static void* Allocate(AllocatorHandle handle, long bytes, int alignment = DefaultAlignment)
		{
			if (bytes < 0)
			{
				throw new ArgumentOutOfRangeException(nameof(bytes));
			}
			if (handle.IsCustomAllocator)
			{
				var entry = Custom(handle);
				return (void*)entry.allocate(entry.state, bytes, alignment);
			}
			switch (handle.ToAllocator)
			{
				case Allocator.Temp:
				case Allocator.TempJob:
				case Allocator.Persistent:
					break;
				default:
					throw new ArgumentException($"Cannot allocate with {handle}");
			}
			void* p = NativeMemory.AlignedAlloc((nuint)Math.Max(bytes, 1), (nuint)Math.Max(alignment, 1));
			lock (s_lock)
			{
				if (handle.ToAllocator == Allocator.Temp)
				{
					ReleaseOldTemp();
					s_temp.Add((IntPtr)p);
				}
				s_live.Add((IntPtr)p);
			}
			return p;
		}

		/// <summary>Gives bytes back to the allocator named by handle.</summary>
		internal static void Free(AllocatorHandle handle, void* pointer)
		{
			if (pointer == null)
			{
				return;
			}
			if (handle.IsCustomAllocator)
			{
				var entry = Custom(handle);
				entry.free(entry.state, (IntPtr)pointer);
				return;
			}
			lock (s_lock)
			{
				if (!s_live.Remove((IntPtr)pointer))
				{
					throw new ObjectDisposedException("The native container has already been disposed.");
				}
				if (handle.ToAllocator == Allocator.Temp)
				{
					s_temp.Remove((IntPtr)pointer);
				}
			}
			NativeMemory.AlignedFree(pointer);
		}

		static void ReleaseOldTemp()
		{
			int frame = CurrentFrame;
			if (frame == s_tempFrame)
			{
				return;
			}
			s_tempFrame = frame;
			foreach (var p in s_temp)
			{
				s_live.Remove(p);
				NativeMemory.AlignedFree((void*)p);
			}
			s_temp.Clear();
		}
	}
}
