/// <summary>
/// Platform lobby contract with Awake, Start and Update hooks. It also covers creating, joining,
/// leaving and rejoining lobbies, friend lists, invites, lobby type updates and shutdown.
/// </summary>
public interface LobbyConnector
{
    public void Awake();
    public void Start();
    public void Update();
    public void StartLobby();
    public void JoinLobby(PlatformLobby lobbyParams);
    public void OnShutdown();
    public void RequestFriendsList(FriendsMenu menu);
    public bool IsInLobby();
    public PlatformLobby GetLobby();
    public void LeaveLobby();
    public void RejoinPreviousLobby();
    public void InviteFriend(PlatformUserId friend);
	public void DisplaySystemInviteScreen();
    public void UpdateLobbyType();
}
