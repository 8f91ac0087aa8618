// Stands in for Unity's Unity.Collections.LowLevel.Unsafe (UnsafeUtility: raw memory and struct layout helpers).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using SysUnsafe = System.Runtime.CompilerServices.Unsafe;

namespace Unity.Collections.LowLevel.Unsafe
{
	public static unsafe class UnsafeUtility
	{
		static readonly Dictionary<FieldInfo, int> s_offsets = new Dictionary<FieldInfo, int>();

		/// <summary>Byte offset of a struct's instance field from the start of the struct, as the runtime lays it out.</summary>
		public static int GetFieldOffset(FieldInfo field)
		{
			if (field == null)
			{
				throw new ArgumentNullException(nameof(field));
			}
			if (field.IsStatic)
			{
				throw new ArgumentException($"{field.Name} is static and has no offset");
			}
			lock (s_offsets)
			{
				if (s_offsets.TryGetValue(field, out int known))
				{
					return known;
				}
				int offset = MeasureOffset(field);
				s_offsets[field] = offset;
				return offset;
			}
		}

		// Emits `(byte*)&((T*)p)->field - (byte*)p` for the declaring type, which gives the runtime's real layout.
		static int MeasureOffset(FieldInfo field)
		{
			Type owner = field.DeclaringType;
			var method = new DynamicMethod("FieldOffset_" + field.Name, typeof(long), new[] { typeof(IntPtr) }, owner.Module, true);
			if (owner.IsValueType)
			{
				var il = method.GetILGenerator();
				il.Emit(OpCodes.Ldarg_0);
				il.Emit(OpCodes.Ldflda, field);
				il.Emit(OpCodes.Conv_I8);
				il.Emit(OpCodes.Ldarg_0);
				il.Emit(OpCodes.Conv_I8);
				il.Emit(OpCodes.Sub);
				il.Emit(OpCodes.Ret);
				var measure = (Func<IntPtr, long>)method.CreateDelegate(typeof(Func<IntPtr, long>));
				byte* probe = stackalloc byte[1];
				return (int)measure((IntPtr)probe);
			}
			throw new ArgumentException($"{owner} is a class; only fields of structs have an offset here");
		}

		/// <summary>Address of a value. It must not move while the address is used (native memory, a local, a pinned object).</summary>
		public static void* AddressOf<T>(ref T output) where T : struct
		{
			return SysUnsafe.AsPointer(ref output);
		}

		/// <summary>The element at index of an array of T that starts at ptr, by reference.</summary>
		public static ref T ArrayElementAsRef<T>(void* ptr, int index) where T : struct
		{
			return ref SysUnsafe.AsRef<T>((byte*)ptr + (long)index * SysUnsafe.SizeOf<T>());
		}

		public static void CopyStructureToPtr<T>(ref T input, void* ptr) where T : struct
		{
			SysUnsafe.Write(ptr, input);
		}

		public static void MemCpy(void* destination, void* source, long size)
		{
			Buffer.MemoryCopy(source, destination, size, size);
		}

		/// <summary>Writes count copies of the size bytes at source one after another at destination.</summary>
		public static void MemCpyReplicate(void* destination, void* source, int size, int count)
		{
			byte* dst = (byte*)destination;
			for (int i = 0; i < count; i++)
			{
				Buffer.MemoryCopy(source, dst, size, size);
				dst += size;
			}
		}

		public static int SizeOf<T>() where T : struct
		{
			return SysUnsafe.SizeOf<T>();
		}
	}
}
