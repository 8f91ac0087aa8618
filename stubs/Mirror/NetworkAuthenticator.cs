// Stands in for Mirror's NetworkAuthenticator: decides whether a connection is accepted before it may spawn a player.
using System;
using UnityEngine;

namespace Mirror
{
	public abstract class NetworkAuthenticator : MonoBehaviour
	{
		/// <summary>Set by NetworkManager: what follows ServerAccept and ClientAccept.</summary>
		internal Action<NetworkConnectionToClient> OnServerAuthenticated;
		internal Action OnClientAuthenticated;

		public virtual void OnStartServer() { }
		public virtual void OnStopServer() { }
		public virtual void OnStartClient() { }
		public virtual void OnStopClient() { }

		/// <summary>Called on the server for a new connection; must end in ServerAccept or ServerReject.</summary>
		public virtual void OnServerAuthenticate(NetworkConnectionToClient conn)
		{
			ServerAccept(conn);
		}

		/// <summary>Called on the client once connected; must end in ClientAccept or ClientReject.</summary>
		public virtual void OnClientAuthenticate()
		{
			ClientAccept();
		}

		protected void ServerAccept(NetworkConnectionToClient conn)
		{
			conn.isAuthenticated = true;
			if (OnServerAuthenticated != null) OnServerAuthenticated(conn);
		}

		protected void ServerReject(NetworkConnectionToClient conn)
		{
			conn.Disconnect();
		}

		protected void ClientAccept()
		{
			if (NetworkClient.connection != null) NetworkClient.connection.isAuthenticated = true;
			if (OnClientAuthenticated != null) OnClientAuthenticated();
		}

		protected void ClientReject()
		{
			NetworkClient.Disconnect();
		}
	}
}
