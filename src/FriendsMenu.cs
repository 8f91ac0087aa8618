using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Friends list panel of the main and pause menus. Opening asks the lobby connector for the list,
/// which arrives through UpdateFriendsList and is shown sorted (lobbies first), one entry per
/// friend. With a controller the cursor moves up and down the entries and submit joins or invites;
/// the owning menu shows and hides the panel through canvasGroup and handles going back.
/// </summary>
public class FriendsMenu : MonoBehaviour
{
    public CanvasGroup canvasGroup => _canvasGroup;

    [SerializeField] private CanvasGroup _canvasGroup;

    [Header("MKB and Controller Groups")]
    [SerializeField] private List<CanvasGroup> controllerCGs = new List<CanvasGroup>();
    [SerializeField] private List<CanvasGroup> mkbCGs = new List<CanvasGroup>();

    [Header("Entries")]
    [SerializeField] private TechFriendEntry entryPrefab;
    [SerializeField] private RectTransform entryParent;
    [SerializeField] private ScrollRect scrollRect;
    [Tooltip("Shown while the list is empty or still loading.")]
    [SerializeField] private CanvasGroup noFriendsGroup;

    [Space(10)]
    [Tooltip("Opens the platform's invite screen; only offered inside a game.")]
    [SerializeField] private Button inviteButton;

    private readonly List<TechFriendEntry> entries = new List<TechFriendEntry>();
    private int numEntriesInUse;
    private int selectedIndex;
    private bool hasFocus;
    private bool firstFrameOpen;
    private bool onMainMenu;

    private void Awake()
    {
        if (inviteButton != null)
        {
            inviteButton.onClick.AddListener(ShowInviteScreen);
        }
    }

    /// <summary>
    /// onMainMenu decides whether entries offer joining (main menu) or inviting (in a game).
    /// </summary>
    public void Open(bool onMainMenu = false)
    {
        this.onMainMenu = onMainMenu;
        hasFocus = true;
        firstFrameOpen = true;
        selectedIndex = 0;

        if (_canvasGroup != null)
        {
            WELVEREL_Utils.ToggleEverything(_canvasGroup, true);
        }
        ToggleMKBOrController(FlowManager.instance.useController);
        if (inviteButton != null)
        {
            WELVEREL_Utils.ToggleActive(inviteButton.gameObject, !onMainMenu && NetworkConnector.IsInLobby);
        }

        // The old list stays up until the new one arrives.
        RefreshEntries();
        if (NetworkConnector.instance != null)
        {
            NetworkConnector.instance.RequestFriendsList(this);
        }
    }

    public void Close()
    {
        hasFocus = false;
        HighlightSelected(-1);
        if (_canvasGroup != null)
        {
            WELVEREL_Utils.ToggleEverything(_canvasGroup, false);
        }
    }

    public void UpdateFriendsList(List<TechFriend> friends)
    {
        List<TechFriend> sorted = new List<TechFriend>(friends);
        sorted.Sort();

        MakeEntries(sorted.Count);
        numEntriesInUse = Mathf.Min(sorted.Count, entries.Count);
        for (int i = 0; i < entries.Count; i++)
        {
            bool inUse = i < numEntriesInUse;
            WELVEREL_Utils.ToggleActive(entries[i].gameObject, inUse);
            if (inUse)
            {
                entries[i].Set(sorted[i], onMainMenu);
            }
        }

        if (selectedIndex >= numEntriesInUse)
        {
            selectedIndex = Mathf.Max(0, numEntriesInUse - 1);
        }
        RefreshEntries();
    }

    /// <summary>
    /// Lobby data changed (members, version): entries for that lobby redraw their status and
    /// buttons.
    /// </summary>
    public void UpdateLobbyData(PlatformLobby lobby)
    {
        for (int i = 0; i < numEntriesInUse; i++)
        {
            if (entries[i].LobbyMatches(lobby))
            {
                entries[i].RefreshLobbyInfo();
            }
        }
    }

    public void ShowInviteScreen()
    {
        if (NetworkConnector.instance != null && NetworkConnector.IsInLobby)
        {
            NetworkConnector.instance.ShowInviteGUI();
        }
    }

    private void Update()
    {
        if (!hasFocus)
        {
            return;
        }

        // The press that opened the list is not read again as a submit.
        if (firstFrameOpen)
        {
            firstFrameOpen = false;
            return;
        }

        if (!FlowManager.instance.useController || numEntriesInUse == 0)
        {
            return;
        }

        if (InputHandler.instance.GetRepeatingUINavigationInput(out Vector2Int navInput) && navInput.y != 0)
        {
            // Stick up is positive y while the list grows downward.
            int newIndex = Mathf.Clamp(selectedIndex - navInput.y, 0, numEntriesInUse - 1);
            if (newIndex != selectedIndex)
            {
                selectedIndex = newIndex;
                if (Player.instance != null)
                {
                    Player.instance.audio.cursorTickSlow.PlayRandomClip(true);
                }
                RefreshEntries();
            }
        }

        if (InputHandler.instance.UISubmit)
        {
            entries[selectedIndex].TryJoinInvite();
        }
    }

    private void RefreshEntries()
    {
        if (noFriendsGroup != null)
        {
            WELVEREL_Utils.ToggleAlpha(noFriendsGroup, numEntriesInUse == 0);
        }
        HighlightSelected(hasFocus && FlowManager.instance.useController ? selectedIndex : -1);

        // Keep the selected entry in view: normalized scroll runs from 1 at the top to 0 at the
        // bottom.
        if (scrollRect != null && FlowManager.instance.useController && numEntriesInUse > 1)
        {
            scrollRect.verticalNormalizedPosition = 1f - selectedIndex / (float)(numEntriesInUse - 1);
        }
    }

    private void HighlightSelected(int index)
    {
        for (int i = 0; i < numEntriesInUse; i++)
        {
            entries[i].Highlight(i == index);
        }
    }

    private void MakeEntries(int numNeeded)
    {
        if (entryPrefab == null)
        {
            return;
        }
        Transform parent = entryParent != null ? entryParent : transform;
        while (entries.Count < numNeeded)
        {
            TechFriendEntry entry = Instantiate(entryPrefab, parent);
            entry.name = entryPrefab.name + " " + entries.Count;
            entries.Add(entry);
        }
    }

    private void ToggleMKBOrController(bool useController)
    {
        for (int i = 0; i < controllerCGs.Count; i++)
        {
            WELVEREL_Utils.ToggleEverything(controllerCGs[i], useController);
        }
        for (int i = 0; i < mkbCGs.Count; i++)
        {
            WELVEREL_Utils.ToggleEverything(mkbCGs[i], !useController);
        }
    }
}
