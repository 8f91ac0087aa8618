// Stands in for Facepunch.Steamworks' Friend (Steamworks): a Steam user; with Steam not running there are none, so it only holds its id.
using Steamworks.Data;

namespace Steamworks
{
	public struct Friend
	{
		public SteamId Id;

		public string Name => "";
		public bool IsOnline => false;
		public bool IsPlayingThisGame => false;
		public FriendGameInfo? GameInfo => null;

		public struct FriendGameInfo
		{
			public Lobby? Lobby;
		}
	}
}
