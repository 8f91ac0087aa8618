// Stands in for Mirror's NetworkClient: the client's connection (the host's local one, or a remote attempt that no server answers), its handlers and spawned objects.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
	internal enum ConnectState
	{
		None,
		Connecting,
		Connected,
		Disconnected
	}

	public static class NetworkClient
	{
		internal static ConnectState connectState { get; private set; } = ConnectState.None;
		public static bool active => connectState == ConnectState.Connecting || connectState == ConnectState.Connected;
		public static bool isHostClient => connection is LocalConnectionToServer;
		public static NetworkConnection connection { get; private set; }
		internal static NetworkIdentity localPlayer { get; set; }
		internal static bool ready => connection != null && connection.isReady;
		internal static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();

		/// <summary>Raised when the connection ends or a connection attempt fails.</summary>
		internal static Action OnDisconnectedEvent;

		static readonly Dictionary<ushort, Action<NetworkReader>> handlers = new Dictionary<ushort, Action<NetworkReader>>();

		static void RegisterSystemHandlers()
		{
			RegisterHandler<SpawnMessage>(OnSpawn);
			RegisterHandler<ObjectDestroyMessage>(msg => OnObjectDestroy(msg.netId));
			RegisterHandler<ObjectHideMessage>(msg => OnObjectDestroy(msg.netId));
			RegisterHandler<RpcMessage>(RemoteCalls.OnRpcMessage);
		}

		public static void RegisterHandler<T>(Action<T> handler, bool requireAuthentication = true) where T : struct, NetworkMessage
		{
			handlers[NetworkMessageId<T>.Id] = reader =>
			{
				if (requireAuthentication && (connection == null || !connection.isAuthenticated))
				{
					Debug.LogWarning($"Disconnecting: {typeof(T).Name} received before the client was authenticated.");
					Disconnect();
					return;
				}
				handler(reader.Read<T>());
			};
		}

		/// <summary>Connects the host's client to the server in this process.</summary>
		internal static void ConnectHost()
		{
			RegisterSystemHandlers();
			var toServer = new LocalConnectionToServer();
			var toClient = new LocalConnectionToClient();
			toServer.connectionToClient = toClient;
			toClient.connectionToServer = toServer;
			connection = toServer;
			connectState = ConnectState.Connected;
			NetworkServer.SetLocalConnection(toClient);
		}

		/// <summary>Connects to a remote server through the active transport; no answer ends in a disconnect.</summary>
		internal static void Connect(string address)
		{
			RegisterSystemHandlers();
			connection = new NetworkConnectionToServer();
			connectState = ConnectState.Connecting;
			Transport transport = Transport.activeTransport;
			if (transport == null)
			{
				Debug.LogError("NetworkClient.Connect: no active transport.");
				OnTransportDisconnected();
				return;
			}
			transport.OnClientDisconnected = OnTransportDisconnected;
			transport.ClientConnect(address);
		}

		static void OnTransportDisconnected()
		{
			if (connectState == ConnectState.Disconnected || connectState == ConnectState.None) return;
			connectState = ConnectState.Disconnected;
			if (OnDisconnectedEvent != null) OnDisconnectedEvent();
			Cleanup();
		}

		internal static void OnHostDisconnected()
		{
			OnTransportDisconnected();
		}

		public static bool Send<T>(T message, int channelId = 0) where T : struct, NetworkMessage
		{
			if (connection == null || !active)
			{
				Debug.LogError($"NetworkClient.Send {typeof(T).Name}: not connected.");
				return false;
			}
			connection.Send(message, channelId);
			return true;
		}

		internal static void OnTransportData(ArraySegment<byte> data, int channelId)
		{
			var reader = new NetworkReader(data);
			ushort id = reader.ReadUShort();
			if (!handlers.TryGetValue(id, out var handler))
			{
				Debug.LogWarning($"Unknown message id {id} from the server; no handler registered.");
				return;
			}
			handler(reader);
		}

		/// <summary>Tells the server this client is ready for spawned objects.</summary>
		internal static bool Ready()
		{
			// Only the connection is checked, so a second call sends another ReadyMessage. Mirror
			// first logs an error and returns false when the client is already ready.
			if (connection == null || !active)
			{
				Debug.LogError("Ready() called with invalid connection object: conn=null");
				return false;
			}
			connection.isReady = true;
			connection.Send(new ReadyMessage());
			return true;
		}

		internal static bool AddPlayer()
		{
			// There is no ready check here. Mirror's AddPlayer logs an error and returns false
			// when the client is not ready.
			if (connection == null || !active)
			{
				Debug.LogError("AddPlayer requires a valid NetworkClient.connection.");
				return false;
			}
			if (localPlayer != null)
			{
				Debug.LogError("NetworkClient.AddPlayer: a PlayerController was already added.");
				return false;
			}
			connection.Send(new AddPlayerMessage());
			return true;
		}

		/// <summary>In host mode the spawned object is the server's own: it becomes a client object too.</summary>
		static void OnSpawn(SpawnMessage message)
		{
			// Objects are only looked up in NetworkServer.spawned, so a remote client never spawns
			// one. Mirror would instantiate it from its prefab or scene object.
			if (!NetworkServer.spawned.TryGetValue(message.netId, out NetworkIdentity identity) || identity == null)
			{
				Debug.LogWarning($"Spawn message for netId={message.netId}, but no object to spawn here.");
				return;
			}
			spawned[message.netId] = identity;
			identity.isClient = true;
			identity.connectionToServer = message.isOwner ? connection : null;
			if (message.isLocalPlayer)
			{
				localPlayer = identity;
				connection.identity = identity;
			}
			foreach (NetworkBehaviour behaviour in identity.NetworkBehaviours)
			{
				try { behaviour.OnStartClient(); }
				catch (Exception e) { Debug.LogException(e); }
			}
			if (message.isOwner)
			{
				identity.isOwned = false;
				identity.SetOwnedOnClient(true);
			}
			if (message.isLocalPlayer)
			{
				foreach (NetworkBehaviour behaviour in identity.NetworkBehaviours)
				{
					try { behaviour.OnStartLocalPlayer(); }
					catch (Exception e) { Debug.LogException(e); }
				}
			}
		}

		static void OnObjectDestroy(uint netId)
		{
			if (!spawned.TryGetValue(netId, out NetworkIdentity identity)) return;
			StopClientObject(identity);
		}

		internal static void OnIdentityDestroyed(NetworkIdentity identity)
		{
			StopClientObject(identity);
		}

		static void StopClientObject(NetworkIdentity identity)
		{
			spawned.Remove(identity.netId);
			if (identity == null) return;
			foreach (NetworkBehaviour behaviour in identity.NetworkBehaviours)
			{
				try { behaviour.OnStopClient(); }
				catch (Exception e) { Debug.LogException(e); }
			}
			if (identity.isOwned) identity.SetOwnedOnClient(false);
			identity.isClient = false;
			identity.connectionToServer = null;
			if (localPlayer == identity) localPlayer = null;
		}

		/// <summary>Stops every client object and drops the connection.</summary>
		internal static void Disconnect()
		{
			if (connectState == ConnectState.None) return;
			NetworkConnection current = connection;
			bool wasActive = active;
			connectState = ConnectState.Disconnected;
			Cleanup();
			if (current is LocalConnectionToServer local)
				NetworkServer.RemoveConnection(local.connectionToClient.connectionId);
			else if (wasActive && Transport.activeTransport != null)
				Transport.activeTransport.ClientDisconnect();
		}

		static void Cleanup()
		{
			foreach (NetworkIdentity identity in new List<NetworkIdentity>(spawned.Values))
				StopClientObject(identity);
			spawned.Clear();
			if (connection != null) connection.isReady = false;
			connection = null;
			localPlayer = null;
		}

		internal static void Shutdown()
		{
			Disconnect();
			handlers.Clear();
			connectState = ConnectState.None;
		}
	}
}
