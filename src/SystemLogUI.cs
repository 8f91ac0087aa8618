/*
 * Runs the on-screen system log. Callers pass messages through FlashMessage or its typed wrappers.
 * A message whose type and ID match a visible card updates that card in place; any other message
 * waits in a queue. Update releases queued messages at most one per frame, at least
 * timeBetweenEntries apart. It also ages visible cards, fading each near the end of
 * messageActiveDuration and returning it to the pool when that time is up. activeCards keeps
 * screen order and activeCardLookup indexes the same cards by type, then ID, so every add and
 * removal touches both. AnimCoroutine fades the whole log in, keeps it up while messages keep
 * arriving, then fades it out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SystemLogUI : MonoBehaviour
{
    [SerializeField] private Canvas myCanvas;
    [SerializeField] private RectTransform topLevelRect;

    [Header("System Log Messages")]
    [SerializeField] private CanvasGroup canvasGroup;
    [Space(10)]
    [SerializeField] private float logDurationOnScreen = 2;
    [SerializeField] private float logFadeInOutDuration = 0.5f;
    
    [SerializeField] private SystemLogMessageCard systemLogMessagePrefab;
    [SerializeField] private RectTransform systemLogContainer;
    [SerializeField] private RectTransform systemLogMessageContainer;
    
    private CardUIPool<SystemLogMessageCard, SystemMessageInfo> systemLogMessagePool;
    
    [Space(10)]
    [SerializeField] private float spacing = 5;
    [SerializeField] private float fadeInDuration = 1;
    [SerializeField] private float messageActiveDuration = 10;
    [SerializeField] private float timeBetweenEntries = 0.2f;
    [SerializeField] private int maxMessagesOnScreen = 5;

    [Space(10)]
    [SerializeField] private MessageCardUISettings[] uiSettings;
    public Dictionary<SystemMessageInfo.MessageType, MessageCardUISettings> uiSettingsLookup = new Dictionary<SystemMessageInfo.MessageType, MessageCardUISettings>();

    private Dictionary<SystemMessageInfo.MessageType, Dictionary<int, SystemLogMessageCard>> activeCardLookup = new Dictionary<SystemMessageInfo.MessageType, Dictionary<int, SystemLogMessageCard>>();
    private List<SystemLogMessageCard> activeCards = new List<SystemLogMessageCard>();
    private Queue<SystemMessageInfo> queuedMessages = new Queue<SystemMessageInfo>();

    bool showingMessage;
    bool showingLog;
    float timeLastMessageShown;

    #region Initialisation
    void Start()
    {
        UIManager.instance.RegisterNonMenuCanvas(myCanvas, topLevelRect);
        UIManager.instance.systemLog = this;

        InitSystemLogMessages();
    }

    /// <summary>
    /// Can run more than once: an existing pool is hard-cleared rather than rebuilt, and the
    /// settings lookup is cleared before it is refilled. Dictionary.Add throws if uiSettings lists
    /// the same message type twice.
    /// </summary>
    void InitSystemLogMessages()
    {
        if (systemLogMessagePool != null)
        {
            systemLogMessagePool.HardClearCards();
        }
        else
        {
            systemLogMessagePool = new CardUIPool<SystemLogMessageCard, SystemMessageInfo>(systemLogMessagePrefab, systemLogMessageContainer);
        }

        Vector2 size = systemLogContainer.sizeDelta;
        // The container fits maxMessagesOnScreen cards, with spacing above, between and below
        // them. Five cards 40 high with spacing 5 give 40*5 + 5*6 = 230.
        size.y = systemLogMessagePrefab.xfm.sizeDelta.y * maxMessagesOnScreen + spacing * (maxMessagesOnScreen + 1);
        systemLogContainer.sizeDelta = size;

        uiSettingsLookup.Clear();
        foreach (var uiSetting in uiSettings)
        {
            uiSettingsLookup.Add(uiSetting.messageType, uiSetting);
        }
    }
    #endregion

    #region Updating Log Messages
    /// <summary>
    /// Merging happens at once, skipping both the queue and the gap between entries, so a repeated
    /// message refreshes its card right away.
    /// </summary>
    public void FlashMessage(SystemMessageInfo info)
    {
        if (!TryUpdateActiveCard(info))
            queuedMessages.Enqueue(info);
    }

    public void FlashMessage(string message)
    {
        SystemMessageInfo info = new SystemMessageInfo(message);
        FlashMessage(info);
    }

    public void FlashWarning(WarningSystemMessage.WarningType warningType)
    {
        WarningSystemMessage messageInfo = new WarningSystemMessage(warningType);
        FlashMessage(messageInfo);
    }

    public void OnCollectResource(ResourceInfo info, int quantity, int addedThisFrame)
    {
        CollectionSystemMessage messageInfo = new CollectionSystemMessage(info, quantity, addedThisFrame);
        FlashMessage(messageInfo);
    }

    public void StartQuest(QuestData quest, string senderDisplayName = "", bool startingQuest = true)
    {
        if (quest.category != "DEBUG" && !quest.isAchievement) //Dont spam log will all debug quest 
        {
            QuestSystemMessage messageInfo = new QuestSystemMessage(quest, senderDisplayName, startingQuest);
            FlashMessage(messageInfo);
        }
    }

    public void CompleteQuest(QuestData quest, string senderDisplayName = "")
    {
        if (quest.category != "DEBUG" && !quest.isAchievement) //Dont spam log will all debug quest 
        {
            QuestSystemMessage messageInfo = new QuestSystemMessage(quest, senderDisplayName, false);
            FlashMessage(messageInfo);
        }
    }

    public void ScanUnlock(Unlock unlock, string senderDisplayName = "")
    {
        ScannedItemSystemMessage messageInfo = new ScannedItemSystemMessage(unlock, senderDisplayName);
        FlashMessage(messageInfo);
    }

    public void NewDatabankEntry(DatabankEntryData entry)
    {
        DatabankEntrySystemMessage messageInfo = new DatabankEntrySystemMessage(entry);
        FlashMessage(messageInfo);
    }

    public void OnTechActive(int unlockID, string senderDisplayName = "")
    {
        ref Unlock unlock = ref TechTreeState.instance.unlockStates[unlockID].unlockRef;
        TechActivatedSystemMessage messageInfo = new TechActivatedSystemMessage(unlock, senderDisplayName);
        FlashMessage(messageInfo);
    }

    public void OnNewResources(ResourceInfo mainResource, bool othersPresent)
    {
        ResourcesAvaibleSystemMessage messageInfo = new ResourcesAvaibleSystemMessage(mainResource, othersPresent);
        FlashMessage(messageInfo);
    }

    public void OnSeekInfoDiscovered(PlayerOmniseeker.SeekInfo seekInfo)
    {
        FrequencyDiscoveredSystemMessage messageInfo = new FrequencyDiscoveredSystemMessage(seekInfo);
        FlashMessage(messageInfo);
    }

    public void Update()
    {
        if (!showingMessage && queuedMessages.Count > 0)
        {
            // The head is only peeked, so a message stays queued until it is merged or shown. It
            // can become mergeable while waiting, if a card of the same type and ID appeared after
            // it was queued.
            var message = queuedMessages.Peek();

            if (TryUpdateActiveCard(message))
            {
                queuedMessages.Dequeue();
            }
            else
            {
                // Otherwise the head waits until timeBetweenEntries has passed since the last card
                // was shown or updated.
                if (WELVEREL_Utils.TimeElapsed(timeLastMessageShown, timeBetweenEntries) >= 1)
                {
                    ShowMessage(message);
                    queuedMessages.Dequeue();
                }
            }
        }

        //Update active messages
        for (int i = activeCards.Count - 1; i >= 0; --i)
        {
            // The loop runs backward because RemoveCardFromLog deletes by index, which would shift
            // the entries still to be visited in a forward loop.
            var card = activeCards[i];
            // Fading starts fadeOutDuration before the card expires. With messageActiveDuration 10
            // and fadeOutDuration 0.5, a card last changed at t = 100 starts fading at 109.5 and
            // is removed at 110. Fade ignores repeat calls while its fade is running.
            if (WELVEREL_Utils.TimeElapsed(card.info.timeLastChanged, messageActiveDuration - card.fadeOutDuration) >= 1)
            {
                card.Fade();
                if (WELVEREL_Utils.TimeElapsed(card.info.timeLastChanged, messageActiveDuration) >= 1)
                {
                    // The fade is stopped before the card returns to the pool, which clears its
                    // coroutine handle for the card's next use.
                    card.StopFade();
                    RemoveCardFromLog(i);
                    RefreshCardPositions();
                }
            }
        }
    }
    #endregion

    #region Card Functions
    /// <summary>
    /// Removes the card from the pool, the ordered list and the type-and-ID lookup together, keyed
    /// by the card's own info.
    /// </summary>
    void RemoveCardFromLog(int index)
    {
        var card = activeCards[index];
        systemLogMessagePool.ClearCard(card);
        activeCards.RemoveAt(index);
        activeCardLookup[card.info.type].Remove(card.info.ID);
    }

    /// <summary>
    /// Looks for a visible card with the same type and ID. When one is found, the new data is
    /// copied into that card's info, the card is redrawn and the log stays shown. Collection cards
    /// keep their place and do not flash, so a burst of pickups only updates counts. Cards of other
    /// types move to the end of the list, which is the bottom slot, and flash.
    /// </summary>
    bool TryUpdateActiveCard(SystemMessageInfo info)
    {
        if (activeCardLookup.TryGetValue(info.type, out var cardLookupByID)
            && cardLookupByID.TryGetValue(info.ID, out var card))
        {
            //Update the existing message
            card.info.Update(info);
            card.Refresh();

            if (info.type != SystemMessageInfo.MessageType.Collection)
            {
                //Move this card to end of list
                activeCards.Remove(card);
                activeCards.Add(card);

                card.Focus();
            }

            RefreshCardPositions();

            // Counts as fresh activity, so both the log's hide timer in AnimCoroutine and the gap
            // before the next queued entry restart.
            timeLastMessageShown = Time.time;

            Show();

            return true;
        }

        return false;
    }

    void ShowMessage(SystemMessageInfo info)
    {
        timeLastMessageShown = Time.time;
        Show();

        // Stamps the start of the card's life, which Update measures against
        // messageActiveDuration.
        info.timeLastChanged = Time.time;

        var newCard = systemLogMessagePool.MakeNewCard(info);

        if (uiSettingsLookup.TryGetValue(info.type, out var messageCardUISetting))
        {
            newCard.SetUISettings(messageCardUISetting);
        }
        else
        {
            Debug.Log(string.Format("System Log UI Setings for type {0} not found. Default used.", info.type));
        }

        // With the log full, the oldest card at index 0 is evicted before the new one is added, so
        // the count never passes maxMessagesOnScreen.
        if (activeCards.Count == maxMessagesOnScreen)
        {
            RemoveCardFromLog(0);
        }

        activeCards.Add(newCard);

        RefreshCardPositions();
        newCard.Show();

        if (!activeCardLookup.TryGetValue(info.type, out var cardLookupByID))
        {
            cardLookupByID = new Dictionary<int, SystemLogMessageCard>();
            activeCardLookup.Add(info.type, cardLookupByID);
        }

        // Dictionary.Add would throw on a second card for the same type and ID. ShowMessage is
        // only reached from Update after TryUpdateActiveCard found no such card.
        cardLookupByID.Add(info.ID, newCard);
    }

    void RefreshCardPositions()
    {
        for (int i = 0; i < activeCards.Count; i++)
        {
            var card = activeCards[i];
            card.SetPosition(i, spacing);
        }
    }
    #endregion

    #region Appearance
    void Show()
    {
        // Only one animation runs at a time. While it runs, new activity only moves
        // timeLastMessageShown, which the coroutine reads.
        if (!showingLog)
            StartCoroutine(AnimCoroutine());
    }

    void Hide()
    {
        WELVEREL_Utils.ToggleAlpha(canvasGroup, false);
    }

    /// <summary>
    /// Fades the log in over logFadeInOutDuration, waits until logDurationOnScreen has passed since
    /// the last message activity, then fades it out.
    /// </summary>
    IEnumerator AnimCoroutine()
    {
        showingLog = true;
        Hide();
        float animStart = Time.time;

        while (WELVEREL_Utils.TimeElapsed(animStart, logFadeInOutDuration) < 1)
        {
            canvasGroup.alpha = Mathf.Clamp01(WELVEREL_Utils.TimeElapsed(animStart, logFadeInOutDuration));
            yield return null;
        }

        while (WELVEREL_Utils.TimeElapsed(timeLastMessageShown, logDurationOnScreen) < 1)
        {
            yield return null;
        }
        animStart = Time.time;

        while (WELVEREL_Utils.TimeElapsed(animStart, logFadeInOutDuration) < 1)//show log for logDuration after time last message change
        {
            // A message that arrives during the fade-out moves animStart to logDurationOnScreen
            // after that message, so the fade-out restarts from that later point. With a duration
            // of 2, a fade-out begun at t = 20 and a message at t = 20.2, it starts over at 22.2.
            if(animStart < timeLastMessageShown)
            {
                animStart = timeLastMessageShown + logDurationOnScreen;
            }
            canvasGroup.alpha = 1 - Mathf.Clamp01(WELVEREL_Utils.TimeElapsed(animStart, logFadeInOutDuration));
            yield return null;
        }

        Hide();
        showingLog = false;
    }
    #endregion

    #region Colors and Fonts
    /// <summary>
    /// Per-type appearance data. uiSettings entries are loaded into uiSettingsLookup by
    /// messageType, and SystemMessageInfo reads the two text colours from there for inline markup.
    /// </summary>
    [System.Serializable]
    public struct MessageCardUISettings
    {
        public SystemMessageInfo.MessageType messageType;
        public float width;
        public float height;
        public Color textColor;
        public Color textHighlightColor;
        public Color textUrgentColor;
        public Color barColor;
        public Sprite icon;
    }
    #endregion
}
