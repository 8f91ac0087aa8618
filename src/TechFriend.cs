using System;

/*
	Controls behavior of an individual player's representation in the friends list and how we represent a Lobby in the system
*/

public class TechFriend : IComparable<TechFriend> {
	
	// Handles both players and lobbies for us
	public bool IsLobby => lobby != null;
	private string friendName;
	private bool inGame;
	private bool isOnline;
	private PlatformLobby lobby;       // Will be null if we are a friend online playing normally
	private PlatformUserId playerId;
	
	public string FriendNameRaw => friendName;
	public string FriendNameRichText => WELVEREL_Utils.FormatRichTextUsername(friendName);
	public bool InGame => inGame;
	public bool IsOnline => isOnline;
	/// <summary>
	/// A value of -1 marks a plain friend, so friends sort below lobbies of any size.
	/// </summary>
	public int NumInGame => IsLobby ? lobby.MemberCount : -1;
	public int MaxInGame => IsLobby ? lobby.MaxMembers : -1;

	public TechFriend(PlatformUserId id, string name, bool inGame, bool isOnline, PlatformLobby lobby) {
		playerId = id;
		
		friendName = name;
		
		this.inGame = inGame;
		this.isOnline = isOnline;
		this.lobby = lobby;
	}

	public bool LobbyMatches(PlatformLobby other) {
		return lobby != null && lobby.Matches(other);
	}

	public bool LobbyCompatible() {
		if (lobby != null) {
			// The save format is passed as "6" and must match the lobby's text exactly.
			return lobby.VersionMatches(FlowManager.instance.versionSetting.version, 6.ToString());
		}
		return true;
	}

	public void JoinLobby() {
		NetworkConnector.JoinLobby(lobby);
	}

	public void InviteToJoin() {
		NetworkConnector.InvitePlayer(playerId);
	}
	
	/// <summary>
	/// Order: lobbies first, then member count ascending, then in-game, then online, then name.
	/// Negating a comparison puts the true values first.
	/// </summary>
	public int CompareTo(TechFriend other) {
		int comp = -1 * IsLobby.CompareTo(other.IsLobby);
		if (comp == 0)   comp = NumInGame.CompareTo(other.NumInGame);
		if (comp == 0)   comp = -1 * InGame.CompareTo(other.InGame);
		if (comp == 0)   comp = -1 * IsOnline.CompareTo(other.IsOnline);
		if (comp == 0)   comp = friendName.CompareTo(other.friendName);
		
		return comp;
	}
}
