// Stands in for Facepunch.Steamworks' friends, matchmaking, networking and stats interfaces (Steamworks): Steam is not running, so there are no friends or lobbies, nothing is sent or received, and no event is raised.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Steamworks.Data;

namespace Steamworks
{
	public static class SteamFriends
	{
		public static event Action<Friend, string> OnGameRichPresenceJoinRequested;
		public static event Action<Lobby, SteamId> OnGameLobbyJoinRequested;

		public static IEnumerable<Friend> GetFriends() => Array.Empty<Friend>();

		/// <summary>The overlay is part of the Steam client, which is not running.</summary>
		public static void OpenWebOverlay(string url)
		{
		}
	}

	public static class SteamMatchmaking
	{
		public static event Action<Result, Lobby> OnLobbyCreated;
		public static event Action<Lobby> OnLobbyEntered;
		public static event Action<Lobby, Friend> OnLobbyMemberJoined;
		public static event Action<Lobby> OnLobbyDataChanged;

		public static LobbyQuery LobbyList => new LobbyQuery();

		/// <summary>No lobby is made: the result is null.</summary>
		public static Task<Lobby?> CreateLobbyAsync(int maxMembers = 100) => Task.FromResult<Lobby?>(null);

		/// <summary>No lobby is joined: the result is null.</summary>
		public static Task<Lobby?> JoinLobbyAsync(SteamId lobbyId) => Task.FromResult<Lobby?>(null);
	}

	public static class SteamNetworking
	{
		/// <summary>Called when a user asks to open a P2P session. Never called: no one can reach this machine through Steam.</summary>
		public static Action<SteamId> OnP2PSessionRequest;

		public static bool IsP2PPacketAvailable() => false;

		public static P2Packet? ReadP2PPacket() => null;

		public static bool SendP2PPacket(SteamId steamid, byte[] data, int length) => false;

		public static bool AcceptP2PSessionWithUser(SteamId user) => false;

		public static bool CloseP2PSessionWithUser(SteamId user) => false;
	}

	public static class SteamNetworkingSockets
	{
		public static event Action<Connection, ConnectionInfo> OnConnectionStatusChanged;
	}

	public static class SteamUserStats
	{
		/// <summary>False: no stats are stored without Steam.</summary>
		public static bool IndicateAchievementProgress(string achName, int curProg, int maxProg) => false;
	}
}
