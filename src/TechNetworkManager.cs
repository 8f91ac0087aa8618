using Mirror.FizzySteam;
using UnityEngine;

public class TechNetworkManager : Mirror.NetworkManager {
	// By default, Mirror's NetworkManager will use the TelepathyTransport.
	// We need to use the FacepunchTransport for SteamP2P functionality though, so we are setting it manually here.
	// This transport object can actually be found as an inspector variable on NetworkManager, but pre-instantiating a prefab
	// that has everything set up provides some on-hand Debug access, much like the custom version of NetworkManager itself does.
	public GameObject customTransportPrefab;
	
	public override void Awake() {
		// The transport is parented to this object, so it lives and is destroyed with the manager.
		FizzyFacepunch t = Instantiate(customTransportPrefab, transform).GetComponent<FizzyFacepunch>();
		
		Debug.Log("Initializing Facepunch with app ID: " + t.SteamAppID);
		
		this.transport = t;
		// Remove Telepathy transport, though we have to ensure it stays 0 index on the components list.
		Destroy(gameObject.GetComponent<Mirror.TelepathyTransport>());
		
		// The base Awake runs only after the transport is assigned, so it starts with the
		// Facepunch transport rather than Telepathy.
		base.Awake();
	}

	public override void OnServerAddPlayer(Mirror.NetworkConnection conn) {
		// Connection id 0 is the host's own connection; its save entry is keyed as "host" rather
		// than by authentication data.
		bool firstConnection = conn.connectionId == 0;
        string playerId = firstConnection ? "host" : (string)conn.authenticationData;

        // Check if we have a saved state for this player
        SaveState.PlayerSaveInfo playerInfo;
		Vector3 pos, camEuler;
        // A saved entry wins over spawn points, so a returning player comes back where they left.
        if (SaveState.instance.GetPlayerSaveInfo(playerId, out playerInfo)) {
            // Restore their position and camera angles
            pos = playerInfo.playerPos;
            camEuler = playerInfo.playerCamEuler;
        } else {
			// Spawn them at a spawn point based on distance from host
			PlayerSpawnInfo spawnInfo = GameState.instance.GetSpawnInfoClosestToHost();
			pos = spawnInfo.pos;
			camEuler = spawnInfo.rot.eulerAngles;
        }
		
		
		GameObject playerTemp = GameObject.Instantiate(playerPrefab, pos, Quaternion.Euler(camEuler));
		playerTemp.name = $"{playerPrefab.name} [connId={conn.connectionId}]";
		// The name carries the connection id so several player instances can be told apart in the
		// hierarchy.
		Mirror.NetworkServer.AddPlayerForConnection(conn, playerTemp);
    }
}
