// Stands in for Mirror's NetworkReader and NetworkReaderExtensions: reads back what NetworkWriter wrote.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace Mirror
{
	public class NetworkReader
	{
		ArraySegment<byte> buffer;
		public int Position;

		public NetworkReader(byte[] bytes) { buffer = new ArraySegment<byte>(bytes); }
		public NetworkReader(ArraySegment<byte> segment) { buffer = segment; }

		public int Remaining => buffer.Count - Position;

		void Need(int count)
		{
			if (count < 0 || Position + count > buffer.Count)
				throw new EndOfStreamException($"NetworkReader: {count} bytes wanted at {Position}, only {buffer.Count} in the buffer");
		}

		public byte ReadByte()
		{
			Need(1);
			return buffer.Array[buffer.Offset + Position++];
		}

		/// <summary>A view of the next count bytes; valid while the buffer is.</summary>
		public ArraySegment<byte> ReadBytesSegment(int count)
		{
			Need(count);
			var segment = new ArraySegment<byte>(buffer.Array, buffer.Offset + Position, count);
			Position += count;
			return segment;
		}

		public byte[] ReadBytes(byte[] bytes, int count)
		{
			Need(count);
			Buffer.BlockCopy(buffer.Array, buffer.Offset + Position, bytes, 0, count);
			Position += count;
			return bytes;
		}

		internal ulong ReadUInt64Raw(int bytes)
		{
			Need(bytes);
			ulong value = 0;
			for (int i = 0; i < bytes; i++) value |= (ulong)buffer.Array[buffer.Offset + Position++] << (8 * i);
			return value;
		}

		public T Read<T>()
		{
			return Reader<T>.read(this);
		}
	}

	/// <summary>The reader for T: a built-in one below, or the game's generated _Read_ method.</summary>
	public static class Reader<T>
	{
		public static Func<NetworkReader, T> read = SerializerLookup.FindReader<T>();
	}

	public static class NetworkReaderExtensions
	{
		static readonly UTF8Encoding encoding = new UTF8Encoding(false, true);

		public static byte ReadByte(this NetworkReader reader) { return reader.ReadByte(); }
		public static bool ReadBool(this NetworkReader reader) { return reader.ReadByte() != 0; }
		public static short ReadShort(this NetworkReader reader) { return (short)reader.ReadUInt64Raw(2); }
		public static ushort ReadUShort(this NetworkReader reader) { return (ushort)reader.ReadUInt64Raw(2); }
		public static int ReadInt(this NetworkReader reader) { return (int)reader.ReadUInt64Raw(4); }
		public static uint ReadUInt(this NetworkReader reader) { return (uint)reader.ReadUInt64Raw(4); }
		public static ulong ReadULong(this NetworkReader reader) { return reader.ReadUInt64Raw(8); }
		public static float ReadFloat(this NetworkReader reader) { return BitConverter.UInt32BitsToSingle((uint)reader.ReadUInt64Raw(4)); }
		public static double ReadDouble(this NetworkReader reader) { return BitConverter.UInt64BitsToDouble(reader.ReadUInt64Raw(8)); }

		public static string ReadString(this NetworkReader reader)
		{
			// The size is a 4-byte uint here. Mirror reads a ushort for strings and also refuses
			// ones over its maximum string length.
			uint size = reader.ReadUInt();
			if (size == 0) return null;
			ArraySegment<byte> bytes = reader.ReadBytesSegment((int)(size - 1));
			return encoding.GetString(bytes.Array, bytes.Offset, bytes.Count);
		}

		public static ArraySegment<byte> ReadBytesAndSizeSegment(this NetworkReader reader)
		{
			uint size = reader.ReadUInt();
			if (size == 0) return default;
			return reader.ReadBytesSegment((int)(size - 1));
		}

		public static Guid ReadGuid(this NetworkReader reader)
		{
			return new Guid(reader.ReadBytes(new byte[16], 16));
		}

		public static Vector3 ReadVector3(this NetworkReader reader) { Vector3 v; v.x = reader.ReadFloat(); v.y = reader.ReadFloat(); v.z = reader.ReadFloat(); return v; }
		public static Vector3Int ReadVector3Int(this NetworkReader reader) { int x = reader.ReadInt(); int y = reader.ReadInt(); int z = reader.ReadInt(); return new Vector3Int(x, y, z); }
		public static Quaternion ReadQuaternion(this NetworkReader reader) { Quaternion q; q.x = reader.ReadFloat(); q.y = reader.ReadFloat(); q.z = reader.ReadFloat(); q.w = reader.ReadFloat(); return q; }
		public static Color ReadColor(this NetworkReader reader) { Color c; c.r = reader.ReadFloat(); c.g = reader.ReadFloat(); c.b = reader.ReadFloat(); c.a = reader.ReadFloat(); return c; }

		public static T[] ReadArray<T>(this NetworkReader reader)
		{
			int length = reader.ReadInt();
			if (length < 0) return null;
			if (length > reader.Remaining) throw new EndOfStreamException($"NetworkReader: array of {length} elements, only {reader.Remaining} bytes left");
			T[] array = new T[length];
			for (int i = 0; i < length; i++) array[i] = Reader<T>.read(reader);
			return array;
		}

		public static List<T> ReadList<T>(this NetworkReader reader)
		{
			int count = reader.ReadInt();
			if (count < 0) return null;
			if (count > reader.Remaining) throw new EndOfStreamException($"NetworkReader: list of {count} elements, only {reader.Remaining} bytes left");
			List<T> list = new List<T>(count);
			for (int i = 0; i < count; i++) list.Add(Reader<T>.read(reader));
			return list;
		}
	}
}
