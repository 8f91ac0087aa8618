// Stands in for Mirror's NetworkAuthenticator: decides whether a connection is accepted before it may spawn a player.
using UnityEngine;

namespace Mirror
{
	public abstract class NetworkAuthenticator : MonoBehaviour
	{
		public virtual void OnStartServer() { }
		public virtual void OnStopServer() { }
		public virtual void OnStartClient() { }
		public virtual void OnStopClient() { }

		/// <summary>Called on the server for a new connection; must end in ServerAccept or ServerReject.</summary>
		public virtual void OnServerAuthenticate(NetworkConnectionToClient conn)
		{
			ServerAccept(conn);
		}

		protected void ServerAccept(NetworkConnectionToClient conn)
		{
			conn.isAuthenticated = true;
		}

		protected void ServerReject(NetworkConnectionToClient conn)
		{
			conn.Disconnect();
		}
	}
}
