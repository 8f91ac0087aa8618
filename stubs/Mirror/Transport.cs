// Stands in for Mirror's Transport base class and its default TelepathyTransport (no sockets: no remote peer ever answers).
using System;
using UnityEngine;

namespace Mirror
{
	public abstract class Transport : MonoBehaviour
	{
		public static Transport activeTransport;

		/// <summary>Raised when a client connection attempt ends or a connection drops.</summary>
		public Action OnClientDisconnected;

		public abstract int GetMaxPacketSize(int channelId = 0);

		/// <summary>Starts connecting to a remote server; OnClientDisconnected follows if it fails.</summary>
		public abstract void ClientConnect(string address);
		public abstract void ClientSend(ArraySegment<byte> segment, int channelId = 0);
		public abstract void ClientDisconnect();

		public abstract void ServerStart();
		public abstract void ServerSend(int connectionId, ArraySegment<byte> segment, int channelId = 0);
		public abstract void ServerDisconnect(int connectionId);
		public abstract void ServerStop();
	}

	/// <summary>A transport with no network underneath: the server listens to nobody, a client reaches nobody.</summary>
	public abstract class OfflineTransport : Transport
	{
		bool serverActive;

		public override int GetMaxPacketSize(int channelId = 0) { return 16 * 1024; }

		public override void ClientConnect(string address)
		{
			Debug.Log($"{GetType().Name}: no server answers at '{address}'");
			if (OnClientDisconnected != null) OnClientDisconnected();
		}

		public override void ClientSend(ArraySegment<byte> segment, int channelId = 0) { }
		public override void ClientDisconnect() { }

		public override void ServerStart() { serverActive = true; }
		public override void ServerSend(int connectionId, ArraySegment<byte> segment, int channelId = 0) { }
		public override void ServerDisconnect(int connectionId) { }
		public override void ServerStop() { serverActive = false; }
	}

	public class TelepathyTransport : OfflineTransport { }
}
