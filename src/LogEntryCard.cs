/*
 * A log-menu card for one log entry: a timestamp, a column listing each speaker once and a column
 * of transcript lines, all placed by explicit y offsets. Set stores the entry, creates the two
 * card pools on first use and wires hover and click to the LogUI menu. A hard Refresh then
 * rebuilds the child cards and resizes the card. Heights build upward: transcript cards report
 * their own heights, the two group methods sum each column, and GetHeight takes the taller.
 * Hovering also selects the entry, and selecting records it as acknowledged in GameState.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using static LogUI;

public class LogEntryCard : CardUI<LogEntryInfo>
{
    /// <summary>
    /// Minimum card height while collapsed.
    /// </summary>
    [SerializeField]
    private float cardHeight = 30f;
    /// <summary>
    /// Vertical step per speaker row, used both to place and to measure the speaker column.
    /// </summary>
    [SerializeField]
    private float speakerCardHeight = 15f;
    /// <summary>
    /// Gap between consecutive transcript lines.
    /// </summary>
    [SerializeField]
    private float transcriptSpacing = 8f;

    [SerializeField]
    private TextMeshProUGUI timestamp;

    [SerializeField]
    private LogEntryPlaybackButton playbackButton;

    [Header("Transform Settings")]
    [SerializeField]
    private RectTransform xfm;

    [Header("Collapsability")]
    [SerializeField]
    private MouseInteraction expandCollapseButton;
    [SerializeField]
    private TextMeshProUGUI expandCollapseButtonText;

    [Header("State Notifiers")]
    [SerializeField]
    private CanvasGroup newGroup;
    [SerializeField]
    private CanvasGroup selectedCG;
    [SerializeField]
    private CanvasGroup hoveredCG;

    [Header("Prefabs")]
    [SerializeField]
    private LogEntrySpeakerNameCard speakerCardPrefab;
    [SerializeField]
    private LogEntryTranscriptCard transcriptCardPrefab;

    [SerializeField]
    private RectTransform speakerContainer;
    [SerializeField]
    private RectTransform transcriptContainer;

    /// <summary>
    /// Pools are created in Set, so Set must run before a hard Refresh uses them.
    /// </summary>
    private CardUIPool<LogEntrySpeakerNameCard, SpeakerInfo> speakerCardPool;
    private CardUIPool<LogEntryTranscriptCard, NarrativeEntryData> transcriptCardPool;
    private List<LogEntryTranscriptCard> currentTranscriptCards = new List<LogEntryTranscriptCard>();

    public LogEntryInfo currentLogEntryInfo;

    /// <summary>
    /// Running y positions for the next child card; they start at 0 and go negative downward.
    /// </summary>
    private float speakerOffsetY = 0;
    private float transcriptOffsetY = 0;

    private LogUI menu => UIManager.instance.logMenu;

    public RectTransform rect => this.xfm;

    public void Start()
    {
        this.playbackButton.button.onClick.AddListener(HandlePlaybackButtonPressed);
    }

    public override void Set(LogEntryInfo info)
    {
        // Each pool is created once per card and reused on later Set calls.
        if (speakerCardPool == null)
        {
            speakerCardPool = new CardUIPool<LogEntrySpeakerNameCard, SpeakerInfo>(speakerCardPrefab);
        }
        if (transcriptCardPool == null)
        {
            transcriptCardPool = new CardUIPool<LogEntryTranscriptCard, NarrativeEntryData>(transcriptCardPrefab);
        }

        this.currentLogEntryInfo = info;

        SetCallbacks(
            new System.Action(MouseHover),
            new System.Action(ExitMouseHover),
            new System.Action(MouseClick),
            null,
            null,
            null
        );
    }

    public void Refresh(bool hardRefresh, bool showNewFlag)
    {
        // Show selected / deselected.
        {
            bool isSelected = menu.selectedEntryCard != null && menu.selectedEntryCard.id == this.currentLogEntryInfo.id;
            WELVEREL_Utils.ToggleAlpha(this.selectedCG, isSelected);
        }

        // Show / hide hover highlight.
        {
            bool isHovered = menu.hoveredEntryCard != null && menu.hoveredEntryCard.id == this.currentLogEntryInfo.id;
            WELVEREL_Utils.ToggleAlpha(this.hoveredCG, isHovered);
        }

        // Unlike the day card, the "new" marker here is shown regardless of selection.
        WELVEREL_Utils.ToggleAlpha(this.newGroup, showNewFlag);

        if (hardRefresh)
        {
            bool isCollapsed = menu.CardCollapsed(currentLogEntryInfo);

            // Cards and the tracked list from the previous build are cleared first, so rebuilding
            // never stacks duplicates.
            this.speakerCardPool.HardClearCards();
            this.transcriptCardPool.HardClearCards();
            this.currentTranscriptCards.Clear();

            this.speakerOffsetY = 0f;
            this.transcriptOffsetY = 0f;

            List<NarrativeEntryData.Speaker> speakers = new List<NarrativeEntryData.Speaker>();
            this.timestamp.text = this.currentLogEntryInfo.useShortHand ? this.currentLogEntryInfo.gameTimeShortHand : this.currentLogEntryInfo.gameTime;

            // One speaker card per distinct speaker, in order of first appearance. Example:
            // speakers A, B, A give A at y 0 and B at y -15.
            for (int i = 0; i < currentLogEntryInfo.entries.Count; ++i)
            {
                if (!speakers.Contains(this.currentLogEntryInfo.entries[i].speaker))
                {
                    SpeakerInfo speakerInfo = GameDefines.instance.GetSpeakerInfo(this.currentLogEntryInfo.entries[i].speaker);

                    var card = this.speakerCardPool.MakeNewCard(speakerInfo, speakerContainer);
                    card.transform.SetAsFirstSibling();
                    card.SetOffset(this.speakerOffsetY);
                    this.speakerOffsetY -= this.speakerCardHeight;

                    speakers.Add(this.currentLogEntryInfo.entries[i].speaker);
                }
            }

            for (int i = 0; i < currentLogEntryInfo.entries.Count; ++i)
            {
                // Collapsed shows only the first line; expanded shows all of them.
                if ((isCollapsed && i == 0) || !isCollapsed)
                {
                    LogEntryTranscriptCard card = this.transcriptCardPool.MakeNewCard(this.currentLogEntryInfo.entries[i], transcriptContainer);
                    card.transform.SetAsLastSibling();
                    card.SetOffset(this.transcriptOffsetY);
                    // A collapsed line stretches to the speaker column height (measured without
                    // the container's offset), so the single line lines up with the names.
                    card.SetHeight(isCollapsed, GetSpeakerGroupHeight(false));

                    this.currentTranscriptCards.Add(card);

                    this.transcriptOffsetY -= card.GetHeight() + transcriptSpacing;
                }
            }

            // Must follow the rebuild, because GetHeight measures the cards just created.
            this.SetHeight();
            this.expandCollapseButtonText.text = isCollapsed ? "[+]" : "[-]";
        }
    }

    public void HandlePlaybackButtonPressed()
    {
        // Plays only the entry's first line, and does nothing for an entry with no lines.
        if (this.currentLogEntryInfo != null && this.currentLogEntryInfo.entries.Count > 0)
        {
            DialogueEntryPopupUI popup = UIManager.instance.dialoguePopup;
            NarrativeEntryData lineToShow = this.currentLogEntryInfo.entries[0];

            popup.StopandPlay(lineToShow);
        }
    }

    private void SetHeight()
    {
        float height = GetHeight();
        this.xfm.sizeDelta = new Vector2(this.xfm.sizeDelta.x, height);
    }

    public void SetOffset(float offsetY)
    {
        if (xfm == null)
        {
            xfm = GetComponent<RectTransform>();
        }
        xfm.anchoredPosition = new Vector2(xfm.anchoredPosition.x, offsetY);
    }

    public float GetHeight()
    {
        // Collapsed cards stay at least cardHeight tall, e.g. 30 even with one 15-unit speaker
        // row.
        if (menu.CardCollapsed(currentLogEntryInfo))
        {
            return Mathf.Max(cardHeight, GetSpeakerGroupHeight());
        }

        return Mathf.Max(GetSpeakerGroupHeight(), GetTranscriptGroupHeight());
    }

    public float GetSpeakerGroupHeight(bool includePositionOffset = true)
    {
        float height = 0f;

        if (includePositionOffset)
        {
            // Subtracting the container's anchored y turns a downward inset into extra height: a
            // container at y -12 with two active speakers gives 12 + 30 = 42.
            height -= this.speakerContainer.anchoredPosition.y;
        }
        for (int i = 0; i < this.speakerContainer.childCount; ++i)
        {
            // Only children active in the hierarchy are counted.
            if (this.speakerContainer.GetChild(i).gameObject.activeInHierarchy)
            {
                height += speakerCardHeight;
            }
        }
        return height;
    }

    public float GetTranscriptGroupHeight()
    {
        float height = 0f;

        height -= this.transcriptContainer.anchoredPosition.y;

        for (int i = 0; i < this.currentTranscriptCards.Count; ++i)
        {
            height += this.currentTranscriptCards[i].GetHeight();

            if (i < this.currentTranscriptCards.Count - 1)
            {
                height += transcriptSpacing;
            }
        }

        return height;
    }

    public override void Hide()
    {
        if(canvasGroup != null)
        {
            WELVEREL_Utils.ToggleEverything(canvasGroup, false);
        }
    }

    public override void Show()
    {
        if (canvasGroup != null)
        {
            WELVEREL_Utils.ToggleEverything(canvasGroup, true);
        }
    }

    public override void Select(bool selected)
    {
        // Only selecting does anything: it records the entry id as acknowledged, hides the marker,
        // tells the menu and recounts new entries. Deselecting is ignored.
        if (selected)
        {
            GameState gameState = GameState.instance;
            gameState.acknowledgedLogEntries.Add(this.currentLogEntryInfo.id);

            WELVEREL_Utils.ToggleAlpha(newGroup, false);
            menu.TryRemoveNewFlag(currentLogEntryInfo);
            gameState.RefreshNumNewLogEntries();
        }
    }

    private void MouseClickExpand()
    {
        menu.ToggleCollapse(currentLogEntryInfo);
    }

    /// <summary>
    /// A click anywhere on the card toggles its collapsed state.
    /// </summary>
    private void MouseClick()
    {
        MouseClickExpand();
    }

    private void MouseHover()
    {
        // Hovering both highlights and selects, so passing over an entry acknowledges it; leaving
        // clears both.
        menu.SetEntryHovered(currentLogEntryInfo);
        menu.SetEntrySelected(currentLogEntryInfo);
    }

    private void ExitMouseHover()
    {
        menu.SetEntryHovered(null);
        menu.SetEntrySelected(null);
    }
}
