/*
 * Shows one friend as a row in a friends list and lets the player join that friend's lobby or
 * invite them into the current one. Set stores the friend and whether the row is on the main menu,
 * fills the online indicator and title, then calls RefreshLobbyInfo. RefreshLobbyInfo recomputes
 * button visibility and the lobby status text. The join and invite conditions are properties that
 * are evaluated again on every read, so they always use the current friend and NetworkConnector
 * lobby state. Set must run before any other public method except Highlight, because those methods
 * dereference friend.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TechFriendEntry : MonoBehaviour {
    public bool showJoinButton => _showJoinButton;
    public bool showInviteButton => _showInviteButton;

    /// <summary>
    /// Join is offered only on the main menu, for a compatible lobby we are not already in that has
    /// at least one player and a free slot. For example, 2 of 4 players shows the button, while 0
    /// of 4 or 4 of 4 hides it.
    /// </summary>
    private bool _showJoinButton => friend != null && friend.NumInGame > 0 && friend.NumInGame < friend.MaxInGame && onMainMenu &&
                                        !friend.LobbyMatches(NetworkConnector.Lobby) && friend.LobbyCompatible();
    /// <summary>
    /// Invite is the counterpart used away from the main menu: the local player must be in a lobby,
    /// and the friend must be online, not already in that lobby and compatible.
    /// </summary>
    private bool _showInviteButton => friend != null && friend.IsOnline && NetworkConnector.IsInLobby && !onMainMenu &&
                                        !friend.LobbyMatches(NetworkConnector.Lobby)  && friend.LobbyCompatible();
    /// <summary>
    /// Key given to LocsUtility.TranslateStringFromHash; the translated text is used as a
    /// string.Format pattern, with the friend's rich-text name as argument {0}.
    /// </summary>
    private const string TITLE_FORMAT_LOC_HASH = "668B934A84B075BA00944C8F5414EA3512F579AA18FC5B70B01FE7A8726CDC1F";


    [SerializeField]
    TextMeshProUGUI title;
    [SerializeField]
    TextMeshProUGUI status;
    [SerializeField]
    CanvasGroup onlineIndicator;
    [SerializeField]
    CanvasGroup joinButton;
    [SerializeField]
    CanvasGroup inviteButton;
    [SerializeField]
    CanvasGroup controllerHighlight;

    bool onMainMenu = false;

    private TechFriend friend;

    void Awake() {
        // The highlight starts hidden; Highlight later toggles only its alpha.
        WELVEREL_Utils.ToggleEverything(controllerHighlight, false);
    }

    public void Highlight(bool highlighted = false) {
        WELVEREL_Utils.ToggleAlpha(controllerHighlight, highlighted);
    }

    public void Set(TechFriend friend, bool onMainMenu) {
        this.friend = friend;
        this.onMainMenu = onMainMenu;
        WELVEREL_Utils.ToggleAlpha(onlineIndicator, friend.IsOnline);
        if (friend.InGame) {
            // In-game friends get the formatted title; everyone else gets just the name.
            title.text = string.Format(LocsUtility.TranslateStringFromHash(TITLE_FORMAT_LOC_HASH), friend.FriendNameRichText);
        } else {
            title.text = friend.FriendNameRichText;
        }
        // While a controller is in use, both buttons stay hidden even when their conditions hold,
        // and TryJoinInvite performs the action instead.
        WELVEREL_Utils.ToggleEverything(joinButton, showJoinButton && !FlowManager.instance.useController);
        WELVEREL_Utils.ToggleEverything(inviteButton, showInviteButton && !FlowManager.instance.useController);
        RefreshLobbyInfo();
    }

    public bool LobbyMatches(PlatformLobby lobby) {
        return friend.LobbyMatches(lobby);
    }

    public void RefreshLobbyInfo() {
        WELVEREL_Utils.ToggleEverything(joinButton, showJoinButton && !FlowManager.instance.useController);
        WELVEREL_Utils.ToggleEverything(inviteButton, showInviteButton && !FlowManager.instance.useController);
        // The buttons are refreshed before this early return, so non-lobby friends still get
        // correct button state, only with an empty status.
        if (!friend.IsLobby) {
            status.text = "";
            return;
        }

        // Status examples: an incompatible lobby or 0 players gives "private", 3 of 8 gives "3/8",
        // and 4 or more players gives "full" regardless of MaxInGame.
        if (!friend.LobbyCompatible() || friend.NumInGame <= 0) {
            status.text = "private";
        } else if (friend.NumInGame < 4) {
            status.text = $"{friend.NumInGame}/{friend.MaxInGame}";
        } else {
            status.text = "full";
        }
    }

    public void TryJoinInvite() {
        // Invite is checked before join. Since the two conditions require opposite onMainMenu
        // values, at most one of them can be true.
        if (showInviteButton) {
            Invite();
        } else if (showJoinButton) {
            Join();
        } else {
            Player.instance.audio.error.PlayRandomClip(true);
        }
    }

    public void Join() {
        Debug.LogError("Joining lobby");
        friend.JoinLobby();
    }

    public void Invite() {
        Debug.LogError("Inviting to game");
        friend.InviteToJoin();
    }
}
