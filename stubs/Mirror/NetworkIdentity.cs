// Stands in for Mirror's NetworkIdentity: an object's network id, its owner and its role (server, client, local player).
using UnityEngine;

namespace Mirror
{
	public class NetworkIdentity : MonoBehaviour
	{
		public uint netId { get; internal set; }
		public bool isServer { get; internal set; }
		public bool isClient { get; internal set; }
		public bool isLocalPlayer => NetworkClient.localPlayer == this;
		public bool isClientOnly => isClient && !isServer;

		/// <summary>True on the owner's client (in host mode: for what the host's connection owns).</summary>
		public bool isOwned { get; internal set; }
		public bool hasAuthority => isOwned;

		public NetworkConnectionToClient connectionToClient { get; internal set; }
		public NetworkConnection connectionToServer { get; internal set; }

		/// <summary>The behaviours on this object and its children, in a fixed order (their component index).</summary>
		internal NetworkBehaviour[] NetworkBehaviours => GetComponentsInChildren<NetworkBehaviour>(true);

		internal NetworkBehaviour GetBehaviour(int index)
		{
			NetworkBehaviour[] all = NetworkBehaviours;
			return index >= 0 && index < all.Length ? all[index] : null;
		}

		internal int IndexOf(NetworkBehaviour behaviour)
		{
			NetworkBehaviour[] all = NetworkBehaviours;
			for (int i = 0; i < all.Length; i++)
				if (ReferenceEquals(all[i], behaviour)) return i;
			return -1;
		}

		/// <summary>Gives a client ownership of this server object; in host mode the host's client gets authority at once.</summary>
		public bool AssignClientAuthority(NetworkConnection connection)
		{
			var conn = connection as NetworkConnectionToClient;
			// a scene object the server has not spawned yet is spawned first
			if (!isServer && NetworkServer.active && netId == 0 && gameObject.activeInHierarchy) NetworkServer.Spawn(gameObject);
			if (!isServer)
			{
				Debug.LogError("AssignClientAuthority can only be called on the server for spawned objects.");
				return false;
			}
			if (conn == null)
			{
				Debug.LogError($"AssignClientAuthority for {name} owner must be a connection to a client. Use RemoveClientAuthority() to clear it.");
				return false;
			}
			if (connectionToClient != null && conn != connectionToClient)
			{
				Debug.LogError($"AssignClientAuthority for {name} already has an owner. Use RemoveClientAuthority() first.");
				return false;
			}
			SetOwner(conn);
			return true;
		}

		public void RemoveClientAuthority()
		{
			if (!isServer)
			{
				Debug.LogError("RemoveClientAuthority can only be called on the server for spawned objects.");
				return;
			}
			if (connectionToClient != null && connectionToClient.identity == this)
			{
				Debug.LogError("RemoveClientAuthority cannot remove authority for a player object");
				return;
			}
			SetOwner(null);
		}

		internal void SetOwner(NetworkConnectionToClient conn)
		{
			if (connectionToClient != null) connectionToClient.owned.Remove(this);
			connectionToClient = conn;
			if (conn != null) conn.owned.Add(this);
			// the host's client sees its ownership at once; a remote client would learn it from a message
			bool owned = conn is LocalConnectionToClient && NetworkClient.active;
			if (isClient) SetOwnedOnClient(owned);
			else isOwned = owned;
		}

		internal void SetOwnedOnClient(bool owned)
		{
			if (owned == isOwned) return;
			isOwned = owned;
			if (owned) return;
			foreach (NetworkBehaviour behaviour in NetworkBehaviours)
			{
				try { behaviour.OnStopAuthority(); }
				catch (System.Exception e) { Debug.LogException(e); }
			}
		}

		internal void ResetState()
		{
			netId = 0;
			isServer = false;
			isClient = false;
			isOwned = false;
			connectionToClient = null;
			connectionToServer = null;
		}

		void OnDestroy()
		{
			if (isServer && netId != 0) NetworkServer.OnIdentityDestroyed(this);
			else if (isClient && netId != 0) NetworkClient.OnIdentityDestroyed(this);
		}
	}
}
