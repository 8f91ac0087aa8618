// Stands in for Mirror's NetworkConnection, NetworkConnectionToClient/ToServer and the host's local connection pair.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
	public abstract class NetworkConnection
	{
		/// <summary>The host's own connection to its server has this id.</summary>
		public const int LocalConnectionId = 0;

		public readonly int connectionId;
		public bool isAuthenticated;
		public object authenticationData;
		public bool isReady;
		public float lastMessageTime;
		public NetworkIdentity identity;

		protected NetworkConnection() { }
		protected NetworkConnection(int networkConnectionId) { connectionId = networkConnectionId; }

		/// <summary>Hands packed bytes to the other end.</summary>
		internal abstract void SendBytes(ArraySegment<byte> segment, int channelId);

		public void Send<T>(T message, int channelId = 0) where T : struct, NetworkMessage
		{
			var writer = new NetworkWriter();
			MessagePacking.Pack(message, writer);
			SendBytes(writer.ToArraySegment(), channelId);
		}

		public abstract void Disconnect();

		public override string ToString() { return $"connection({connectionId})"; }
	}

	public class NetworkConnectionToClient : NetworkConnection
	{
		/// <summary>The objects this connection owns (its player and those given authority).</summary>
		public readonly HashSet<NetworkIdentity> owned = new HashSet<NetworkIdentity>();

		public NetworkConnectionToClient(int networkConnectionId) : base(networkConnectionId) { }

		/// <summary>A remote client is reached through the transport, which drops what it cannot deliver.</summary>
		internal override void SendBytes(ArraySegment<byte> segment, int channelId)
		{
			if (Transport.activeTransport != null) Transport.activeTransport.ServerSend(connectionId, segment, channelId);
		}

		public override void Disconnect()
		{
			isReady = false;
			if (Transport.activeTransport != null) Transport.activeTransport.ServerDisconnect(connectionId);
			NetworkServer.RemoveConnection(connectionId);
		}
	}

	public class NetworkConnectionToServer : NetworkConnection
	{
		internal override void SendBytes(ArraySegment<byte> segment, int channelId)
		{
			if (Transport.activeTransport != null) Transport.activeTransport.ClientSend(segment, channelId);
		}

		public override void Disconnect()
		{
			isReady = false;
			NetworkClient.Disconnect();
		}
	}

	/// <summary>The server's end of the host's connection: what it sends is handled by the local client at once.</summary>
	internal class LocalConnectionToClient : NetworkConnectionToClient
	{
		internal LocalConnectionToServer connectionToServer;

		public LocalConnectionToClient() : base(LocalConnectionId) { }

		internal override void SendBytes(ArraySegment<byte> segment, int channelId)
		{
			byte[] copy = new byte[segment.Count];
			Buffer.BlockCopy(segment.Array, segment.Offset, copy, 0, segment.Count);
			LocalDelivery.Post(() =>
			{
				// dropped when the host's client has gone meanwhile
				if (connectionToServer == null || NetworkClient.connection != connectionToServer) return;
				connectionToServer.lastMessageTime = Time.time;
				NetworkClient.OnTransportData(new ArraySegment<byte>(copy), channelId);
			});
		}

		public override void Disconnect()
		{
			isReady = false;
			NetworkClient.OnHostDisconnected();
			NetworkServer.RemoveConnection(connectionId);
		}
	}

	/// <summary>The host client's end: what it sends is handled by the server at once.</summary>
	internal class LocalConnectionToServer : NetworkConnectionToServer
	{
		internal LocalConnectionToClient connectionToClient;

		internal override void SendBytes(ArraySegment<byte> segment, int channelId)
		{
			byte[] copy = new byte[segment.Count];
			Buffer.BlockCopy(segment.Array, segment.Offset, copy, 0, segment.Count);
			LocalDelivery.Post(() =>
			{
				// dropped when the server has closed this connection meanwhile
				if (!NetworkServer.active || NetworkServer.localConnection != connectionToClient) return;
				connectionToClient.lastMessageTime = Time.time;
				NetworkServer.OnTransportData(connectionToClient, new ArraySegment<byte>(copy), channelId);
			});
		}

		public override void Disconnect()
		{
			isReady = false;
			NetworkClient.Disconnect();
		}
	}

	/// <summary>
	/// Delivers the host's messages in the order they were sent: a message sent while another is being
	/// handled waits until that handler has returned, then everything queued is handled before Post returns.
	/// </summary>
	internal static class LocalDelivery
	{
		static readonly Queue<Action> queue = new Queue<Action>();
		static bool pumping;

		internal static void Post(Action deliver)
		{
			queue.Enqueue(deliver);
			if (pumping) return;
			pumping = true;
			try
			{
				while (queue.Count > 0)
				{
					Action next = queue.Dequeue();
					try { next(); }
					catch (Exception e) { Debug.LogException(e); }
				}
			}
			finally
			{
				pumping = false;
			}
		}
	}
}
