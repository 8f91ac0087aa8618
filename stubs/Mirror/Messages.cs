// Stands in for Mirror's NetworkMessage and its built-in message structs.
using System;
using UnityEngine;

namespace Mirror
{
	public interface NetworkMessage { }

	public enum SceneOperation : byte
	{
		Normal,
		LoadAdditive,
		UnloadAdditive
	}

	public struct ReadyMessage : NetworkMessage { }
	public struct NotReadyMessage : NetworkMessage { }
	public struct AddPlayerMessage : NetworkMessage { }
	public struct ObjectSpawnStartedMessage : NetworkMessage { }
	public struct ObjectSpawnFinishedMessage : NetworkMessage { }

	public struct SceneMessage : NetworkMessage
	{
		public string sceneName;
		public SceneOperation sceneOperation;
		public bool customHandling;
	}

	public struct CommandMessage : NetworkMessage
	{
		public uint netId;
		public int componentIndex;
		public int functionHash;
		public ArraySegment<byte> payload;
	}

	public struct RpcMessage : NetworkMessage
	{
		public uint netId;
		public int componentIndex;
		public int functionHash;
		public ArraySegment<byte> payload;
	}

	public struct SpawnMessage : NetworkMessage
	{
		public uint netId;
		public bool isLocalPlayer;
		public bool isOwner;
		public ulong sceneId;
		public Guid assetId;
		public Vector3 position;
		public Quaternion rotation;
		public Vector3 scale;
		public ArraySegment<byte> payload;
	}

	public struct ObjectDestroyMessage : NetworkMessage
	{
		public uint netId;
	}

	public struct ObjectHideMessage : NetworkMessage
	{
		public uint netId;
	}

	public struct EntityStateMessage : NetworkMessage
	{
		public uint netId;
		public ArraySegment<byte> payload;
	}

	public struct NetworkPingMessage : NetworkMessage
	{
		public double clientTime;
	}

	public struct NetworkPongMessage : NetworkMessage
	{
		public double clientTime;
		public double serverTime;
	}

	/// <summary>A message's id on the wire: a stable hash of its type's full name.</summary>
	internal static class NetworkMessageId<T> where T : struct, NetworkMessage
	{
		public static readonly ushort Id = MessagePacking.StableHash(typeof(T).FullName);
	}

	internal static class MessagePacking
	{
		internal static ushort StableHash(string text)
		{
			return (ushort)StableHash32(text);
		}

		internal static int StableHash32(string text)
		{
			unchecked
			{
				int hash = 23;
				foreach (char c in text) hash = hash * 31 + c;
				return hash;
			}
		}

		/// <summary>Writes the message id, then the message through its writer.</summary>
		internal static void Pack<T>(T message, NetworkWriter writer) where T : struct, NetworkMessage
		{
			writer.WriteUShort(NetworkMessageId<T>.Id);
			writer.Write(message);
		}
	}
}
