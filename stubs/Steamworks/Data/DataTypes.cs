// Stands in for Facepunch.Steamworks' data types (Steamworks.Data): lobbies, connections, packets, achievements. Steam is not running, so a lobby holds only its id and nothing set on it reaches Steam.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Steamworks.Data
{
	public struct Lobby
	{
		public SteamId Id { get; internal set; }

		public int MemberCount => 0;
		public int MaxMembers => 0;

		/// <summary>The owner is unknown without Steam.</summary>
		public Friend Owner => default(Friend);

		public IEnumerable<KeyValuePair<string, string>> Data => new KeyValuePair<string, string>[0];

		public string GetData(string key) => "";

		public bool SetData(string key, string value) => false;

		public bool SetFriendsOnly() => false;

		public bool SetPrivate() => false;

		public bool SetJoinable(bool b) => false;

		public bool Refresh() => false;

		public bool InviteFriend(SteamId steamid) => false;

		/// <summary>Nothing is joined, so OnLobbyEntered is not raised.</summary>
		public Task Join() => Task.CompletedTask;

		/// <summary>This lobby was never entered, so there is nothing to leave.</summary>
		public void Leave()
		{
		}
	}

	/// <summary>A lobby search. Without Steam none is found.</summary>
	public struct LobbyQuery
	{
		public Task<Lobby[]> RequestAsync() => Task.FromResult(new Lobby[0]);
	}

	public struct Connection
	{
	}

	public struct ConnectionInfo
	{
		public ConnectionState State;
	}

	public struct P2Packet
	{
		public SteamId SteamId;
		public byte[] Data;
	}

	public struct Achievement
	{
		readonly string identifier;

		public Achievement(string name)
		{
			identifier = name;
		}

		/// <summary>False: no achievement is stored without Steam.</summary>
		public bool Trigger(bool apply = true) => false;
	}
}
