// Stands in for Mirror's NetworkServer: connections, message handlers, spawning and the host's local connection.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
	public static class NetworkServer
	{
		public static bool active { get; private set; }
		public static readonly Dictionary<int, NetworkConnectionToClient> connections = new Dictionary<int, NetworkConnectionToClient>();
		internal static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();
		internal static LocalConnectionToClient localConnection { get; private set; }

		static readonly Dictionary<ushort, Action<NetworkConnectionToClient, NetworkReader>> handlers = new Dictionary<ushort, Action<NetworkConnectionToClient, NetworkReader>>();
		static uint nextNetId = 1;

		/// <summary>Called for a connection asking for a player (NetworkManager.OnServerAddPlayer).</summary>
		internal static Action<NetworkConnectionToClient> OnAddPlayer;

		/// <summary>
		/// maxConnections is ignored here. Mirror keeps it and turns away connections beyond it.
		/// </summary>
		internal static void Listen(int maxConnections)
		{
			if (active) return;
			handlers.Clear();
			RegisterHandler<ReadyMessage>((conn, msg) => SetClientReady(conn));
			RegisterHandler<AddPlayerMessage>((conn, msg) =>
			{
				if (OnAddPlayer != null) OnAddPlayer(conn);
			});
			RegisterHandler<CommandMessage>(RemoteCalls.OnCommandMessage);
			if (Transport.activeTransport != null) Transport.activeTransport.ServerStart();
			active = true;
		}

		public static void RegisterHandler<T>(Action<NetworkConnectionToClient, T> handler, bool requireAuthentication = true) where T : struct, NetworkMessage
		{
			handlers[NetworkMessageId<T>.Id] = (conn, reader) =>
			{
				if (requireAuthentication && !conn.isAuthenticated)
				{
					Debug.LogWarning($"Disconnecting {conn}: {typeof(T).Name} received before it was authenticated.");
					conn.Disconnect();
					return;
				}
				handler(conn, reader.Read<T>());
			};
		}

		internal static void SetLocalConnection(LocalConnectionToClient conn)
		{
			localConnection = conn;
			AddConnection(conn);
		}

		internal static bool AddConnection(NetworkConnectionToClient conn)
		{
			if (connections.ContainsKey(conn.connectionId)) return false;
			connections[conn.connectionId] = conn;
			return true;
		}

		internal static bool RemoveConnection(int connectionId)
		{
			if (!connections.TryGetValue(connectionId, out NetworkConnectionToClient conn)) return false;
			connections.Remove(connectionId);
			DestroyPlayerForConnection(conn);
			if (conn == localConnection) localConnection = null;
			return true;
		}

		/// <summary>Reads the message id and hands the rest to its handler.</summary>
		internal static void OnTransportData(NetworkConnectionToClient conn, ArraySegment<byte> data, int channelId)
		{
			var reader = new NetworkReader(data);
			ushort id = reader.ReadUShort();
			if (!handlers.TryGetValue(id, out var handler))
			{
				Debug.LogWarning($"Unknown message id {id} from {conn}; no handler registered.");
				return;
			}
			handler(conn, reader);
		}

		/// <summary>Marks the client ready and shows it every spawned object.</summary>
		internal static void SetClientReady(NetworkConnectionToClient conn)
		{
			if (conn.isReady) return;
			conn.isReady = true;
			foreach (NetworkIdentity identity in new List<NetworkIdentity>(spawned.Values))
				if (identity != null) SendSpawnMessage(identity, conn);
		}

		public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player)
		{
			NetworkIdentity identity = player.GetComponent<NetworkIdentity>();
			// A player without a NetworkIdentity gets one added here. Mirror logs an error and
			// returns false instead.
			if (identity == null) identity = player.AddComponent<NetworkIdentity>();
			var client = conn as NetworkConnectionToClient;
			if (client == null)
			{
				Debug.LogError($"AddPlayerForConnection: {conn} is not a connection to a client.");
				return false;
			}
			if (client.identity != null)
			{
				Debug.Log("AddPlayer: player object already exists");
				return false;
			}
			client.identity = identity;
			identity.SetOwner(client);
			if (!client.isReady) SetClientReady(client);
			Spawn(player, client);
			return true;
		}

		/// <summary>Gives the object a network id, starts it on the server and shows it to ready clients.</summary>
		internal static void Spawn(GameObject obj, NetworkConnection ownerConnection = null)
		{
			if (!active)
			{
				Debug.LogError("SpawnObject for " + obj.name + ", NetworkServer is not active. Cannot spawn objects without an active server.");
				return;
			}
			NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
			// Likewise, Mirror's Spawn logs an error for an object without a NetworkIdentity
			// rather than adding one.
			if (identity == null) identity = obj.AddComponent<NetworkIdentity>();
			if (identity.netId != 0 && spawned.ContainsKey(identity.netId)) return;
			if (ownerConnection is NetworkConnectionToClient owner && identity.connectionToClient != owner) identity.SetOwner(owner);
			identity.netId = nextNetId++;
			identity.isServer = true;
			spawned[identity.netId] = identity;
			foreach (NetworkBehaviour behaviour in identity.NetworkBehaviours)
			{
				try { behaviour.OnStartServer(); }
				catch (Exception e) { Debug.LogException(e); }
			}
			foreach (NetworkConnectionToClient conn in new List<NetworkConnectionToClient>(connections.Values))
				if (conn.isReady) SendSpawnMessage(identity, conn);
		}

		static void SendSpawnMessage(NetworkIdentity identity, NetworkConnectionToClient conn)
		{
			Transform t = identity.transform;
			// The spawn message carries no asset id, scene id or serialized payload. Mirror's
			// does, and its client needs them to build the object.
			conn.Send(new SpawnMessage
			{
				netId = identity.netId,
				isLocalPlayer = conn.identity == identity,
				isOwner = identity.connectionToClient == conn,
				position = t.localPosition,
				rotation = t.localRotation,
				scale = t.localScale
			});
		}

		/// <summary>Spawns the active scene objects that carry a NetworkIdentity (or a NetworkBehaviour) and are not spawned yet.</summary>
		internal static bool SpawnObjects()
		{
			if (!active) return false;
			var identities = new List<NetworkIdentity>(UnityEngine.Object.FindObjectsOfType<NetworkIdentity>());
			foreach (NetworkBehaviour behaviour in UnityEngine.Object.FindObjectsOfType<NetworkBehaviour>())
				if (behaviour.GetComponentInParent<NetworkIdentity>(true) == null) identities.Add(behaviour.netIdentity);
			foreach (NetworkIdentity identity in identities)
				if (identity.netId == 0 && identity.gameObject.activeInHierarchy && !IsPlayerPrefab(identity)) Spawn(identity.gameObject);
			return true;
		}

		static bool IsPlayerPrefab(NetworkIdentity identity)
		{
			GameObject prefab = NetworkManager.singleton != null ? NetworkManager.singleton.playerPrefab : null;
			return prefab != null && identity.gameObject == prefab;
		}

		/// <summary>Unspawns the object, then destroys it.</summary>
		internal static void Destroy(GameObject obj)
		{
			NetworkIdentity identity = obj != null ? obj.GetComponent<NetworkIdentity>() : null;
			if (identity != null) Stop(identity);
			if (obj != null) UnityEngine.Object.Destroy(obj);
		}

		internal static void OnIdentityDestroyed(NetworkIdentity identity)
		{
			Stop(identity);
		}

		/// <summary>Tells ready clients the object is gone, stops it on the server and forgets its id.</summary>
		static void Stop(NetworkIdentity identity)
		{
			if (identity.netId == 0 || !spawned.ContainsKey(identity.netId)) return;
			foreach (NetworkConnectionToClient conn in new List<NetworkConnectionToClient>(connections.Values))
				if (conn.isReady) conn.Send(new ObjectDestroyMessage { netId = identity.netId });
			spawned.Remove(identity.netId);
			foreach (NetworkBehaviour behaviour in identity.NetworkBehaviours)
			{
				try { behaviour.OnStopServer(); }
				catch (Exception e) { Debug.LogException(e); }
			}
			if (identity.connectionToClient != null)
			{
				identity.connectionToClient.owned.Remove(identity);
				if (identity.connectionToClient.identity == identity) identity.connectionToClient.identity = null;
			}
			identity.ResetState();
		}

		internal static void DestroyPlayerForConnection(NetworkConnectionToClient conn)
		{
			foreach (NetworkIdentity owned in new List<NetworkIdentity>(conn.owned))
			{
				if (owned == null) continue;
				if (owned == conn.identity) Destroy(owned.gameObject);
				else owned.SetOwner(null);
			}
			conn.owned.Clear();
			conn.identity = null;
		}

		internal static void Shutdown()
		{
			if (!active) return;
			foreach (NetworkConnectionToClient conn in new List<NetworkConnectionToClient>(connections.Values))
			{
				conn.isReady = false;
				DestroyPlayerForConnection(conn);
			}
			foreach (NetworkIdentity identity in new List<NetworkIdentity>(spawned.Values))
			{
				if (identity == null) continue;
				Stop(identity);
			}
			connections.Clear();
			spawned.Clear();
			localConnection = null;
			if (Transport.activeTransport != null) Transport.activeTransport.ServerStop();
			active = false;
			nextNetId = 1;
		}
	}
}
