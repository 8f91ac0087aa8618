// Stands in for Mirror's NetworkWriter and NetworkWriterExtensions: writes values as little-endian bytes.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Mirror
{
	public class NetworkWriter
	{
		byte[] buffer = new byte[256];
		public int Position;

		void Ensure(int count)
		{
			int need = Position + count;
			if (need <= buffer.Length) return;
			int size = buffer.Length * 2;
			while (size < need) size *= 2;
			Array.Resize(ref buffer, size);
		}

		public void WriteByte(byte value)
		{
			Ensure(1);
			buffer[Position++] = value;
		}

		public void WriteBytes(byte[] array, int offset, int count)
		{
			Ensure(count);
			Buffer.BlockCopy(array, offset, buffer, Position, count);
			Position += count;
		}

		internal void WriteUInt64Raw(ulong value, int bytes)
		{
			Ensure(bytes);
			for (int i = 0; i < bytes; i++) buffer[Position++] = (byte)(value >> (8 * i));
		}

		public void Write<T>(T value)
		{
			Writer<T>.write(this, value);
		}

		public ArraySegment<byte> ToArraySegment() { return new ArraySegment<byte>(buffer, 0, Position); }
	}

	/// <summary>The writer for T: a built-in one below, or the game's generated _Write_ method.</summary>
	public static class Writer<T>
	{
		public static Action<NetworkWriter, T> write = SerializerLookup.FindWriter<T>();
	}

	public static class NetworkWriterExtensions
	{
		static readonly UTF8Encoding encoding = new UTF8Encoding(false, true);

		public static void WriteByte(this NetworkWriter writer, byte value) { writer.WriteByte(value); }
		public static void WriteBool(this NetworkWriter writer, bool value) { writer.WriteByte((byte)(value ? 1 : 0)); }
		public static void WriteShort(this NetworkWriter writer, short value) { writer.WriteUInt64Raw((ushort)value, 2); }
		public static void WriteUShort(this NetworkWriter writer, ushort value) { writer.WriteUInt64Raw(value, 2); }
		public static void WriteInt(this NetworkWriter writer, int value) { writer.WriteUInt64Raw((uint)value, 4); }
		public static void WriteUInt(this NetworkWriter writer, uint value) { writer.WriteUInt64Raw(value, 4); }
		public static void WriteULong(this NetworkWriter writer, ulong value) { writer.WriteUInt64Raw(value, 8); }
		public static void WriteFloat(this NetworkWriter writer, float value) { writer.WriteUInt64Raw(BitConverter.SingleToUInt32Bits(value), 4); }
		public static void WriteDouble(this NetworkWriter writer, double value) { writer.WriteUInt64Raw(BitConverter.DoubleToUInt64Bits(value), 8); }

		/// <summary>A null string writes length 0; otherwise 1 + the UTF-8 byte count, then the bytes.</summary>
		public static void WriteString(this NetworkWriter writer, string value)
		{
			if (value == null)
			{
				writer.WriteUInt(0);
				return;
			}
			byte[] bytes = encoding.GetBytes(value);
			// The size is a 4-byte uint here. Mirror writes a ushort for strings and throws for
			// ones over its maximum string length.
			writer.WriteUInt((uint)bytes.Length + 1);
			writer.WriteBytes(bytes, 0, bytes.Length);
		}

		/// <summary>A null array writes size 0; otherwise 1 + the byte count, then the bytes.</summary>
		public static void WriteBytesAndSize(this NetworkWriter writer, byte[] buffer, int offset, int count)
		{
			if (buffer == null)
			{
				writer.WriteUInt(0);
				return;
			}
			writer.WriteUInt((uint)count + 1);
			writer.WriteBytes(buffer, offset, count);
		}

		public static void WriteBytesAndSizeSegment(this NetworkWriter writer, ArraySegment<byte> segment)
		{
			writer.WriteBytesAndSize(segment.Array, segment.Offset, segment.Count);
		}

		public static void WriteGuid(this NetworkWriter writer, Guid value)
		{
			byte[] bytes = value.ToByteArray();
			writer.WriteBytes(bytes, 0, bytes.Length);
		}

		public static void WriteVector3(this NetworkWriter writer, Vector3 value) { writer.WriteFloat(value.x); writer.WriteFloat(value.y); writer.WriteFloat(value.z); }
		public static void WriteVector3Int(this NetworkWriter writer, Vector3Int value) { writer.WriteInt(value.x); writer.WriteInt(value.y); writer.WriteInt(value.z); }
		public static void WriteQuaternion(this NetworkWriter writer, Quaternion value) { writer.WriteFloat(value.x); writer.WriteFloat(value.y); writer.WriteFloat(value.z); writer.WriteFloat(value.w); }
		public static void WriteColor(this NetworkWriter writer, Color value) { writer.WriteFloat(value.r); writer.WriteFloat(value.g); writer.WriteFloat(value.b); writer.WriteFloat(value.a); }

		/// <summary>A null array writes -1; otherwise the length, then each element through Writer&lt;T&gt;.</summary>
		public static void WriteArray<T>(this NetworkWriter writer, T[] array)
		{
			if (array == null)
			{
				writer.WriteInt(-1);
				return;
			}
			writer.WriteInt(array.Length);
			for (int i = 0; i < array.Length; i++) Writer<T>.write(writer, array[i]);
		}

		/// <summary>A null list writes -1; otherwise the count, then each element through Writer&lt;T&gt;.</summary>
		public static void WriteList<T>(this NetworkWriter writer, List<T> list)
		{
			if (list == null)
			{
				writer.WriteInt(-1);
				return;
			}
			writer.WriteInt(list.Count);
			for (int i = 0; i < list.Count; i++) Writer<T>.write(writer, list[i]);
		}
	}
}
