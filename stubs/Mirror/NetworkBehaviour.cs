// Stands in for Mirror's NetworkBehaviour: a script on a networked object, with its role flags and start/stop callbacks.
using UnityEngine;

namespace Mirror
{
	public class NetworkBehaviour : MonoBehaviour
	{
		public NetworkBehaviour()
		{
			// [Command]/[ClientRpc]/[TargetRpc] methods of this class are routed through the network before its first call
			RemoteCalls.Prepare(GetType());
		}

		/// <summary>The object's NetworkIdentity (on this object or a parent), added when missing as Unity's RequireComponent would.</summary>
		public NetworkIdentity netIdentity
		{
			get
			{
				NetworkIdentity identity = GetComponentInParent<NetworkIdentity>(true);
				if (identity == null) identity = gameObject.AddComponent<NetworkIdentity>();
				return identity;
			}
		}

		public uint netId => netIdentity.netId;
		public bool isServer => netIdentity.isServer;
		public bool isClient => netIdentity.isClient;
		public bool isLocalPlayer => netIdentity.isLocalPlayer;
		public bool isClientOnly => netIdentity.isClientOnly;
		public bool hasAuthority => netIdentity.isOwned;
		public NetworkConnectionToClient connectionToClient => netIdentity.connectionToClient;
		public NetworkConnection connectionToServer => netIdentity.connectionToServer;

		public virtual void OnStartServer() { }
		public virtual void OnStopServer() { }
		public virtual void OnStartClient() { }
		public virtual void OnStopClient() { }
		public virtual void OnStartLocalPlayer() { }
		public virtual void OnStopAuthority() { }
	}
}
