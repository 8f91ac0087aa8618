// Stands in for Mirror's NetworkManager: starts and stops host, server and client, and spawns a player for each connection.
using UnityEngine;

namespace Mirror
{
	public class NetworkManager : MonoBehaviour
	{
		public static NetworkManager singleton { get; internal set; }

		public bool dontDestroyOnLoad = true;
		public string networkAddress = "localhost";
		public int maxConnections = 100;
		public Transport transport;
		public NetworkAuthenticator authenticator;
		public GameObject playerPrefab;
		public bool autoCreatePlayer = true;

		public bool isNetworkActive => NetworkServer.active || NetworkClient.active;

		public virtual void Awake()
		{
			if (singleton != null && singleton != this)
			{
				Debug.Log("Multiple NetworkManagers detected in the scene. Only one NetworkManager can exist at a time. The duplicate NetworkManager will be destroyed.");
				Destroy(gameObject);
				return;
			}
			singleton = this;
			if (dontDestroyOnLoad)
			{
				if (transform.parent != null) transform.SetParent(null);
				DontDestroyOnLoad(gameObject);
			}
			if (transport == null) transport = GetComponent<Transport>();
			Transport.activeTransport = transport;
		}

		/// <summary>Quitting stops whatever is running, as Unity's NetworkManager does.</summary>
		void OnApplicationQuit()
		{
			StopClient();
			StopServer();
		}

		void OnDestroy()
		{
			if (singleton != this) return;
			StopClient();
			StopServer();
			singleton = null;
		}

		/// <summary>Server and local client in this process: the host's player is spawned through OnServerAddPlayer.</summary>
		public void StartHost()
		{
			if (NetworkServer.active || NetworkClient.active)
			{
				Debug.LogWarning("Server or Client already started.");
				return;
			}
			Transport.activeTransport = transport;
			SetupServer();
			NetworkClient.ConnectHost();
			NetworkClient.OnDisconnectedEvent = OnClientDisconnect;

			LocalConnectionToClient local = NetworkServer.localConnection;
			if (authenticator != null)
			{
				authenticator.OnStartClient();
				authenticator.OnClientAuthenticated = OnClientConnect;
				authenticator.OnServerAuthenticate(local);
				authenticator.OnClientAuthenticate();
			}
			else
			{
				local.isAuthenticated = true;
				NetworkClient.connection.isAuthenticated = true;
				OnClientConnect();
			}
		}

		void SetupServer()
		{
			NetworkServer.Listen(maxConnections);
			NetworkServer.OnAddPlayer = conn => OnServerAddPlayer(conn);
			if (authenticator != null)
			{
				authenticator.OnServerAuthenticated = null;
				authenticator.OnStartServer();
			}
			NetworkServer.SpawnObjects();
		}

		/// <summary>Connects to networkAddress through the transport; when nobody answers the client stops again.</summary>
		public void StartClient()
		{
			if (NetworkClient.active)
			{
				Debug.LogWarning("Client already started.");
				return;
			}
			Transport.activeTransport = transport;
			if (authenticator != null) authenticator.OnStartClient();
			NetworkClient.OnDisconnectedEvent = OnClientDisconnect;
			NetworkClient.Connect(networkAddress);
		}

		public void StopHost()
		{
			StopClient();
			StopServer();
		}

		void StopServer()
		{
			if (!NetworkServer.active) return;
			if (authenticator != null) authenticator.OnStopServer();
			NetworkServer.Shutdown();
		}

		public void StopClient()
		{
			if (NetworkClient.connectState == ConnectState.None) return;
			if (authenticator != null) authenticator.OnStopClient();
			NetworkClient.OnDisconnectedEvent = null;
			NetworkClient.Shutdown();
		}

		/// <summary>Called on the server when a client asks for a player: spawns playerPrefab for the connection.</summary>
		public virtual void OnServerAddPlayer(NetworkConnection conn)
		{
			if (playerPrefab == null)
			{
				Debug.LogError("The PlayerPrefab is empty on the NetworkManager. Please setup a PlayerPrefab object.");
				return;
			}
			GameObject player = Instantiate(playerPrefab);
			player.name = $"{playerPrefab.name} [connId={conn.connectionId}]";
			NetworkServer.AddPlayerForConnection(conn, player);
		}

		/// <summary>Called on the client once connected (and authenticated): readies it and asks for a player.</summary>
		void OnClientConnect()
		{
			if (!NetworkClient.ready) NetworkClient.Ready();
			if (autoCreatePlayer) NetworkClient.AddPlayer();
		}

		/// <summary>Called on the client when the connection ends or could not be made.</summary>
		void OnClientDisconnect()
		{
			StopClient();
		}

	}
}
