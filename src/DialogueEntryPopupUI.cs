/*
 * Queues narrative entries and shows them one at a time in a popup, with optional FMOD voice-over
 * whose peak level is metered for other code to read. Trigger calls resolve alternate versions,
 * enqueue the entry with its whole next-chain and unlock a log entry. Update dequeues the next
 * entry only when nothing is showing and no menu other than the log menu is open.
 * StartNarrativeString fills in the text, speaker and portrait, starts the voice-over and runs
 * AnimCoroutine, which fades in, holds, waits for the voice to end, fades out, pauses and then
 * clears the showing flag so Update can advance.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using FMOD.Studio;
using FMODUnity;
using Rewired;

public class DialogueEntryPopupUI : MonoBehaviour {
    [SerializeField]    private Canvas myCanvas;
    [Space(10)]
    [SerializeField]    private CanvasGroup     canvasGroup;
    [SerializeField]    private RectTransform   topLevelRect;
    [SerializeField]    private CanvasGroup     mainTextCanvasGroup;

    [Space(10)]
    [SerializeField]    private AnimationCurve  slideInCurve;
    [SerializeField]    private AnimationCurve  slideOutCurve;
    [SerializeField]    private float           slideInOutDuration  = 1f;
    /// <summary>
    /// Seconds to hold an entry after fade-in; an entry with a non-negative durationOnScreen
    /// overwrites this field, and the new value stays for later entries whose duration is negative.
    /// </summary>
    [SerializeField]    private float           timeOnScreen        = 5f;
    [SerializeField]    private float           timeBetweenEntries  = .5f;

    [Space(10)]
    [SerializeField]    private TextMeshProUGUI messageText;
    [SerializeField]    private TextMeshProUGUI speakerNameText;
    [SerializeField]    private CanvasGroup     speakerPortraitCanvasGroup;
    [SerializeField]    private Image           speakerPortraitImage;

    private RectTransform xfm;
    private float xMovement;
    private Vector2 originalPosn;
    /// <summary>
    /// Gate for Update: while true no entry is dequeued, so entries never overlap.
    /// </summary>
    private bool _showingMessage = false;
    /// <summary>
    /// Entries waiting to be shown; the entry on screen has already been dequeued and is tracked
    /// separately in _currentEntryBeingShown.
    /// </summary>
    private Queue<NarrativeEntryData> queuedEntries = new Queue<NarrativeEntryData>();
    /// <summary>
    /// Set at the end of one entry for the next: when the next entry is chained with the same
    /// speaker, only the text fades in and the frame stays visible.
    /// </summary>
    private bool fadeTextOnly = false;
    private EventInstance     voInstance;
    private float voTrackLength;

    public NarrativeEntryData    currentEntryBeingShown => _currentEntryBeingShown;
    private NarrativeEntryData    _currentEntryBeingShown;
    
    private bool wasPaused;
    /// <summary>
    /// Sum of the left and right peak levels times peakValueScaleAmount, or 0 whenever no
    /// voice-over is being metered.
    /// </summary>
    [System.NonSerialized] public float currentVoPeakLevel;

    private FMOD.ChannelGroup currentVoChannelGroup;
    private FMOD.DSP        currentDsp;
    private bool            capturingPeakValue;
    /// <summary>
    /// Example: peaks of 0.2 and 0.3 give (0.2 + 0.3) * 3 = 1.5.
    /// </summary>
    const float                    peakValueScaleAmount = 3f;

    protected void Start() {
        UIManager.instance.RegisterNonMenuCanvas(myCanvas, topLevelRect, false);

        UIManager.instance.dialoguePopup = this;
        xfm = GetComponent<RectTransform>();
        xMovement =xfm.rect.width;
        // Stored so Reset can put the popup back at its starting place.
        originalPosn = xfm.anchoredPosition;
        Reset();
    }
    protected void Update() {
        // During a flow transition nothing advances, pause state is not synced and the peak level
        // is not refreshed.
        if (FlowManager.isTransitioning)
            return;
        if ( Player.instance != null && ( !UIManager.instance.anyMenuOpen || UIManager.instance.logMenu.isOpen) ) {
            if ( !_showingMessage && queuedEntries.Count > 0) {
                NarrativeEntryData entry = queuedEntries.Dequeue();
                StartNarrativeString(entry);
            }
        }

        // setPaused runs only on frames where the pause state changes, not every frame.
        if (UIManager.instance.pauseMenu.paused != wasPaused && voInstance.isValid() ) {
            if (UIManager.instance.pauseMenu.paused)
                voInstance.setPaused(true);
            else 
                voInstance.setPaused(false);
        }

        wasPaused = UIManager.instance.pauseMenu.paused;

        UpdateVisualization();
    }

    /// <summary>
    /// Writes the current entry's id first, then each queued id in queue order; the list is cleared
    /// first so it holds only this state.
    /// </summary>
    public void SavePendingQueue ( List<int> data ) {
        data.Clear();
        if (_currentEntryBeingShown != null)
            data.Add(_currentEntryBeingShown.uniqueId);

        foreach ( NarrativeEntryData entry in queuedEntries )
            data.Add(entry.uniqueId);
    }

    /// <summary>
    /// Ids with no matching entry are skipped. originalOnly is true because the saved ids are
    /// already-resolved entries; chain members already enqueued by an earlier id are caught by
    /// IsPlayingOrQueued and not added twice.
    /// </summary>
    public void LoadPendingQueue ( List<int> data ) {
        for ( int i = 0; i < data.Count; i++ ) {
            NarrativeEntryData entry = SaveState.GetNarrativeEntryFromId(data[i]);
            if (entry != null)
                OnTriggerNarrativeEntry(entry, true);
        }
    }

    /// <summary>
    /// Each FMOD step must return OK in turn (channel group, first DSP, metering switch, metering
    /// read); any failure, or no capture in progress, sets the level to 0.
    /// </summary>
    private void UpdateVisualization () {
        if (capturingPeakValue) {
            if ( voInstance.getChannelGroup(out currentVoChannelGroup) == FMOD.RESULT.OK && currentVoChannelGroup.hasHandle() ) {
                if (currentVoChannelGroup.getDSP(0, out currentDsp) == FMOD.RESULT.OK) {
                    if (currentDsp.setMeteringEnabled(true, true) == FMOD.RESULT.OK) {
                        if (currentDsp.getMeteringInfo(0, out FMOD.DSP_METERING_INFO info) == FMOD.RESULT.OK)
                            currentVoPeakLevel = (info.peaklevel[0] + info.peaklevel[1]) * peakValueScaleAmount;
                        else
                            currentVoPeakLevel = 0f;
                    } else
                        currentVoPeakLevel = 0f;
                } else
                    currentVoPeakLevel = 0f;
            } else {
                 currentVoPeakLevel = 0f;
            }
        } else {
            currentVoPeakLevel = 0f;
        }
    }

    /// <summary>
    /// Walks forward from the given entry along next links and stops at the first one that is
    /// queued or on screen; earlier entries of the chain are not checked.
    /// </summary>
    public bool IsPlayingOrQueued ( NarrativeEntryData entry ) {
        bool playingOrQueued = false;
        while (entry != null && playingOrQueued == false) {
            playingOrQueued = queuedEntries.Contains(entry) || entry == _currentEntryBeingShown;
            entry = entry.next;
        }

        return playingOrQueued;
    }

    /// <summary>
    /// Only the resolved head entry goes through TryAddLogEntry; the chain entries after it are
    /// enqueued without it.
    /// </summary>
    public void OnTriggerNarrativeEntry(NarrativeEntryData entry, bool originalOnly = false) {
        entry = ValidateEntry(entry, originalOnly);

        if (!IsPlayingOrQueued(entry)) {
            queuedEntries.Enqueue(entry);
            TryAddLogEntry(entry);
            while (entry.next != null) {
                entry = entry.next;
                queuedEntries.Enqueue(entry);
            }
        }
    }

    /// <summary> Checks for a valid alt dialogue. Pass true for the second parameter to force playing the original dialogue </summary>
    private NarrativeEntryData ValidateEntry(NarrativeEntryData entry, bool originalOnly = false) {
        if (!originalOnly) {
            // The noYamaAlt branch is checked before alt, and both recurse so an alternate's own
            // alternate is resolved too; alt is chosen once this entry's id is in
            // unlockedLogEntries.
            if (entry.noYamaAlt != null && !GameState.instance.CheckForKeyItem(GameDefines.instance.paladinKeyItem))
                return ValidateEntry(entry.noYamaAlt, originalOnly);
            else if (entry.alt != null && GameState.instance.unlockedLogEntries.ContainsKey(entry.uniqueId)) {
                PlayerQuestSystem.instance.OnAlternateDialogueTriggered();
                return ValidateEntry(entry.alt, originalOnly);
            }
        }
        return entry;
    }

    public void TryAddLogEntry(NarrativeEntryData entry) {
        entry = ValidateEntry(entry);
        if (entry.addToLogAfterFirstPlayback) {
            GameState gameState = GameState.instance;
            if (!gameState.unlockedLogEntries.ContainsKey(entry.uniqueId)) {
                // Maps the entry id to the play time at which it was unlocked; the ContainsKey
                // check keeps the first time.
                gameState.unlockedLogEntries.Add(entry.uniqueId, SaveState.currentPlayTime);
                gameState.RefreshNumNewLogEntries();
            }
        }
    }

    /// <summary> Clears out all queued dialogue entries </summary>
    public void Stop() {
        queuedEntries.Clear();
        if (_showingMessage) {
            StopAllCoroutines();
            WELVEREL_Utils.ToggleAlpha(canvasGroup, false);

            if (_currentEntryBeingShown != null) {
                NarrativeEntryData entry = _currentEntryBeingShown;
                while (entry != null) {
                    PlayerQuestSystem.instance.DialogueEntryPlayed(entry);
                    entry = entry.next;
                }
            }

            queuedEntries.Clear();
            _currentEntryBeingShown = null;
            _showingMessage = false;

            if (voInstance.isValid()) {
                voInstance.stop(STOP_MODE.IMMEDIATE);
                voInstance.release();
            }
        }
    }

    public void StopandPlay(NarrativeEntryData entry) {
        Stop();
        // The new entry is triggered one frame later, with alternates bypassed.
        StartCoroutine(DelayedTriggerNarrativeEntry(entry, true));
    }

    private System.Collections.IEnumerator DelayedTriggerNarrativeEntry(NarrativeEntryData entry, bool originalOnly) {
        yield return null;
        OnTriggerNarrativeEntry(entry, originalOnly);
    }

    private void Reset() {
        canvasGroup.alpha = 0f;
        xfm.anchoredPosition = originalPosn;
        messageText.text = "";
    }

    private void StartNarrativeString(NarrativeEntryData entryData) {
        _showingMessage = true;
        _currentEntryBeingShown = entryData;
        voTrackLength = 0f;
        WELVEREL_Utils.SetLocFormatString(messageText, entryData.shortText);

        SpeakerInfo speakerInfo = GameDefines.instance.GetSpeakerInfo(entryData.speaker);
        string speakerName = speakerInfo._displayName;
        // Cutscene speakers, like None, end up with an empty name and a hidden portrait through
        // the branch below.
        if (entryData.speaker == NarrativeEntryData.Speaker.None)
            speakerNameText.text = string.Empty;
        else
            WELVEREL_Utils.SetLocFormatString(speakerNameText, speakerName);

        if (entryData.speaker == NarrativeEntryData.Speaker.None || entryData.speaker == NarrativeEntryData.Speaker.Cutscene) {
            WELVEREL_Utils.ToggleAlpha(speakerPortraitCanvasGroup, false);
            speakerNameText.text = string.Empty;
        } else {

            WELVEREL_Utils.SetLocFormatString(speakerNameText, speakerName);
            if (speakerInfo != null && speakerInfo._speakerPortrait != null) {
                WELVEREL_Utils.ToggleAlpha(speakerPortraitCanvasGroup, true);
                speakerPortraitImage.sprite = speakerInfo._speakerPortrait;
            } else {
                WELVEREL_Utils.ToggleAlpha(speakerPortraitCanvasGroup, false); ;
            }
        }

        // A negative durationOnScreen keeps the current timeOnScreen.
        if (entryData.durationOnScreen >= 0f)
            timeOnScreen = entryData.durationOnScreen;

        if (!string.IsNullOrEmpty(entryData.shortTextVOKey)) {
            // voTrackLength comes back from the lookup and the on-screen time is added, so the
            // hold covers the voice plus the extra time; e.g. a 4 s track with durationOnScreen 2
            // gives 6, and the hold is max(2, 6) = 6.
            voInstance = VOPlaybackManager.instance.GetDialogueEventInstance(entryData.shortTextVOKey, entryData.speaker, out voTrackLength);
            if (voInstance.isValid()) { // just in case
                if (_currentEntryBeingShown.durationOnScreen >= 0f)
                    voTrackLength += _currentEntryBeingShown.durationOnScreen;
                else
                    voTrackLength += timeOnScreen;

                voInstance.getDescription(out EventDescription desc);
                desc.is3D(out bool is3d);
                // 3D events are positioned at this popup's transform.
                if (is3d)
                    voInstance.set3DAttributes(RuntimeUtils.To3DAttributes(transform));
                voInstance.start();
                capturingPeakValue = true;

                StartCoroutine(AnimCoroutine());
            } else {
                // The entry is still shown, just without voice.
                Debug.LogWarning("Unable to get valid VO Event instance for " + entryData.name);
                StartCoroutine(AnimCoroutine());
            }
        } else {
            StartCoroutine(AnimCoroutine());
        }
    }

    private System.Collections.IEnumerator AnimCoroutine() {
        float          startTime = Time.time;
        float          timeElapsed = 0f;
        canvasGroup.alpha = 1f;

        // Decided when the animation starts, from the entry at the front of the queue: it must be
        // the current entry's next link and share its speaker.
        bool nextEntryIsChainedAndSameSpeaker = false;
        if (queuedEntries.Count > 0) {
            NarrativeEntryData next = queuedEntries.Peek();
            nextEntryIsChainedAndSameSpeaker = next == _currentEntryBeingShown.next && next.speaker == _currentEntryBeingShown.speaker;
        }

        // The whole popup is set visible first; if the previous chained entry left the frame up,
        // only the text group fades in.
        while (timeElapsed < slideInOutDuration) {
            timeElapsed = Time.time - startTime;
            if (fadeTextOnly) {
                mainTextCanvasGroup.alpha = Mathf.Clamp01(slideInCurve.Evaluate(timeElapsed / slideInOutDuration));
            } else {
                canvasGroup.alpha = Mathf.Clamp01(slideInCurve.Evaluate(timeElapsed / slideInOutDuration));
            }
            yield return null;
        }

        // Holds for the longer of the on-screen time and the voice track time.
        yield return new WaitForSeconds( Mathf.Max(timeOnScreen, voTrackLength) );

        if (voInstance.isValid() ) {
            // Polls each frame until the voice is no longer playing or the state query fails, then
            // stops and releases it and ends metering.
            while (true) {
                var result = voInstance.getPlaybackState(out var state);
                if (result != FMOD.RESULT.OK || state != PLAYBACK_STATE.PLAYING) {
                    break;
                } else {
                    yield return null;
                }
            }
            voInstance.stop(STOP_MODE.IMMEDIATE);
            voInstance.release();
            capturingPeakValue = false;
        }

        startTime = Time.time;
        timeElapsed = 0f;

        // Reported as played before the fade-out begins.
        PlayerQuestSystem.instance.DialogueEntryPlayed(_currentEntryBeingShown);

        while (timeElapsed < slideInOutDuration) {
            timeElapsed = Time.time - startTime;
            // A chained entry with the same speaker fades only the text so the frame stays up for
            // the next line.
            if (nextEntryIsChainedAndSameSpeaker) {
                mainTextCanvasGroup.alpha = 1f - Mathf.Clamp01(slideInCurve.Evaluate(timeElapsed / slideInOutDuration));
            } else {
                canvasGroup.alpha = 1f - Mathf.Clamp01(slideInCurve.Evaluate(timeElapsed / slideInOutDuration));
            }
            yield return null;
        }

        var finalDelay = timeBetweenEntries;
        // An entry with a next link and a non-negative delay uses its own delay and hands it to
        // the next entry if that one has none; e.g. delays 0.2 and -1 leave the next at 0.2, so
        // the delay carries along the chain.
        if (_currentEntryBeingShown.next != null && _currentEntryBeingShown.delayBetweenEntries >= 0f) {
            finalDelay = _currentEntryBeingShown.delayBetweenEntries;
            if (_currentEntryBeingShown.next.delayBetweenEntries < 0f)
                _currentEntryBeingShown.next.delayBetweenEntries = _currentEntryBeingShown.delayBetweenEntries;
        }

        yield return new WaitForSeconds(finalDelay);

        // Leaves fadeTextOnly set for how the next entry will fade in.
        if (nextEntryIsChainedAndSameSpeaker) {
            WELVEREL_Utils.ToggleAlpha(mainTextCanvasGroup, false);
            fadeTextOnly = true;
        } else {
            WELVEREL_Utils.ToggleAlpha(canvasGroup, false);
            fadeTextOnly = false;
        }

        // Clearing these lets Update dequeue the next entry on a later frame.
        _showingMessage = false;
        _currentEntryBeingShown = null;
    }
}
