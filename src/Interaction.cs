/*
 * A scene object that players interact with. Interact only sends a network action carrying
 * registeredID and plays a sound; InteractByType performs the effect, given the instigating
 * player's network ID or "host". Start adds the object to a static registry keyed by registeredID,
 * then waits for Player.instance before registering its quest marker. InteractByType filters out
 * other players for instanced pickups and instigator-only dialogue, checks and optionally consumes
 * a required key item, dispatches on the interaction type, grants key items and fires audio
 * triggers. Pickups and toggles record their outcome in SaveState.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using FMOD.Studio;

public class Interaction : MonoBehaviour, IInteractable
{
    public static Dictionary<string, Interaction> registry = new Dictionary<string, Interaction>();

    public enum InteractionType
    {
        Unassigned,
        Pickup,
        ToggleObject,
        ToggleAnimator,
        TriggerDialogue
    }

    /// <summary>
    /// This ID is the registry key, the interactableID sent over the network and the entry stored
    /// in save removal lists, so it must be unique per object.
    /// </summary>
    public string registeredID = "";
    [SerializeField] private InteractionType _interactionType = InteractionType.Unassigned;
    [SerializeField] private ParticleSystem _onInteractFX;
    [SerializeField] private FMODAudioSource _onInteractSound;
    [ButtonPromptOverride]
    [SerializeField] private string _interactButtonPromptOverride;
    /// <summary>
    /// If instanced, the object will only be disabled/destroyed for the player who instantiates the interaction
    /// </summary>
    [SerializeField] private bool _instanced = false;

    public InteractionType interactionType => _interactionType; 
    public bool instanced => _instanced;

    [Header("Toggle")]
    public bool usePermaToggle;
    [Tooltip("Turns an object on and off")]
    [SerializeField] private GameObject _toggleObject;
    [Tooltip("Sends the 'Toggle' trigger to the animator to switch states")]
    [SerializeField] private Animator _toggleAnimator;
    
    public bool toggleOnAllDoorsUnlockedCustomSettting;

    private readonly int _hashToggle = Animator.StringToHash("Toggle");
    
    [Header("Dialogue")]
    [SerializeField] private NarrativeEntryData _dialogue;
    [SerializeField] private bool _onlyForInstigator = false;
    /// <summary>
    /// True if either the local flag or the dialogue asset's own instigator-only flag is set.
    /// </summary>
    public bool dialogueOnlyForInstigator => _onlyForInstigator || (_dialogue != null && _dialogue.onlyPlayForInstigatingPlayer);

    [Header("Pickup")]
    [SerializeField] protected List<Reward> _rewards = new List<Reward>();
    public List<Reward> rewards => _rewards;
    public List<KeyItemData> keyItemsGranted = new List<KeyItemData>();

    [Header("Required Key Item")] 
    public KeyItemData keyItemRequired;
    public bool consumesKeyItem;
    public NarrativeEntryData missingItemDialogue;

    public GenericMachineInstanceRef myMachineRef => GenericMachineInstanceRef.INVALID_REFERENCE; // Now defunct. Only used for the myMachineRef.IsValid() call in showHudPrompt

    public string interactButtonPromptOverride => _interactButtonPromptOverride;

    [Header("Quest System")]
    [QuestMarker]
    [SerializeField] private string questMarker = string.Empty;
    
    [Header("Audio")]
    [Tooltip("Executes Audio Triggers on Interaction")]
    [SerializeField] private AudioTriggerZone.AudioTrigger[] audioTriggers;

    public bool interactable => true;
    Transform IInteractable.transform => base.transform; 
    
    #region Game Functions

    private void Start()
    {
        // A duplicate is only logged; the next line still runs, so the later object replaces the
        // earlier one in the registry.
        if (registry.ContainsKey(registeredID)) {
            Debug.LogError($"Duplicate key found in Interaction objects: {registeredID}. Need to call Validate Unique Ids For Components");
        }
        registry[registeredID] = this;
        
        // Quest registration needs the player, which may not exist yet at Start, so it is deferred
        // to a coroutine.
        StartCoroutine(WaitForPlayerInstance());
    }

    private void OnDestroy()
    {
        _onInteractSound.Destroy(FMOD.Studio.STOP_MODE.IMMEDIATE);
    }

    /// <summary>
    /// Waits for the players to be instantiated before invoke any quest systems
    /// </summary>
    /// <returns></returns>
    private IEnumerator WaitForPlayerInstance()
    {
        // Polls once per frame until the player exists, then runs LateStart exactly once.
        while (Player.instance == null) {
            yield return null;   
        }
        
        LateStart();
    }

    private void LateStart()
    {
        // "None" is treated here the same as an empty marker.
        if (!string.IsNullOrEmpty(questMarker) && questMarker != "None") {
            PlayerQuestSystem.instance.RegisterQuestTriggeredInteraction(questMarker, this);
        }
    }

    public void Interact()
    {
        // No effect is applied here; only the ID travels in the action, and the receiver is
        // expected to look the object up by it.
        var interactAction = new InteractAction
        {
            info = new InteractInfo() {
                interactableID = registeredID
            }
        };
        
        NetworkMessageRelay.instance.SendNetworkAction(interactAction);

        // The sound plays only when a source is assigned.
        if (!_onInteractSound.IsNull) {
            _onInteractSound.PlayRandomClip(true);
        }
    }
    
    #endregion

    public bool showHudPrompt {
        get {
            if (!myMachineRef.IsValid()) {
                return true;
            }
            return myMachineRef.MyBuilderInfo.ShowInteractHudPrompt();
        }
    }

    public void InteractByType(string instigatingPlayer)
    {
        var interactedByMainPlayer = Player.instance.networkedPlayer.NetworkID == instigatingPlayer;
        var shouldInteract = true;

        // && binds tighter than ||, so the filter covers two cases: instanced pickups, and
        // dialogue marked instigator-only.
        if (interactionType == InteractionType.Pickup && instanced || // since pickups are broadcasted for instanced items, 
            interactionType == InteractionType.TriggerDialogue && dialogueOnlyForInstigator)
        {
            if (!interactedByMainPlayer) {
                shouldInteract = false;
            }
        }

        // For a filtered-out player, only dialogue is shown, as log entries rather than the popup.
        // The key-item check uses the local GameState. No effect, key grant or audio trigger runs
        // for them.
        if (!shouldInteract) {
            if (keyItemRequired != null && !GameState.instance.CheckForKeyItem(keyItemRequired) && missingItemDialogue != null) {
                UIManager.instance.dialoguePopup.TryAddLogEntry(missingItemDialogue);
            }
            if (_interactionType == InteractionType.TriggerDialogue && _dialogue) {
                UIManager.instance.dialoguePopup.TryAddLogEntry(_dialogue);
            }            
            return;
        }

        // A missing key item shows its dialogue and returns before any effect, key grant or audio
        // trigger. When the item is present and consumesKeyItem is set, it is spent before the
        // effect runs.
        if (keyItemRequired != null) {
            if (GameState.instance.CheckForKeyItem(keyItemRequired) == false) {
                if (missingItemDialogue != null) {
                    UIManager.instance.dialoguePopup.OnTriggerNarrativeEntry(missingItemDialogue, false);
                }

                return;
            }

            if (consumesKeyItem) {
                GameState.instance.ConsumeKeyItem(keyItemRequired);
            }
        }

        switch (_interactionType)
        {
            case InteractionType.Unassigned:
                Debug.LogWarning($"{name} does not have an interaction type set");
                break;
            case InteractionType.Pickup:
                Pickup(instigatingPlayer);
                break;
            case InteractionType.ToggleObject:
                ToggleObject();
                break;
            case InteractionType.ToggleAnimator:
                ToggleAnimation();
                break;
            case InteractionType.TriggerDialogue:
                TriggerDialogue(instigatingPlayer);
                break;
        }

        // Grants every listed key item, walking backwards. Null entries are logged against this
        // object and skipped.
        for (int x = keyItemsGranted.Count - 1; x >= 0; x--) {
            if (keyItemsGranted[x] == null) {
                Debug.LogError($"Invalid Key Items set for reward on {name}", this);
                continue;
            }
            
            GameState.instance.AddKeyItem(keyItemsGranted[x]);
        }
        
        //Trigger any audio trigger zone ("Music Triggers") events
        if (audioTriggers != null) {
            foreach (var trigger in audioTriggers) {
                trigger.Execute();
            }
        }
    }

    public void Pickup(string instigatingPlayer)
    {
        //Notifies quest system upon interaction, for pickup type, we don't give users the option to cancel
        if (!string.IsNullOrEmpty(questMarker))
        {
            PlayerQuestSystem.instance.OnTriggeredQuestMarker(questMarker);
        }

        // Both flags need _instanced. "host" as instigator hides the object with SetActive(false);
        // an instigator matching the local player destroys it. For any other instigator, nothing
        // is removed locally.
        var isHost = _instanced && instigatingPlayer != null && instigatingPlayer.Equals("host");
        var isPlayer = _instanced && instigatingPlayer == Player.instance.networkedPlayer.NetworkID;
        
        if (isHost || isPlayer) {
            if (_onInteractFX) {
                Instantiate(_onInteractFX, transform.position, transform.rotation).Play();
            }
            
            if (isHost) {
                gameObject.SetActive(false);
            } else {
                Destroy(gameObject);
            }
        }

        if (_instanced)
        {
            //Mark our interactable removed for this player
            if (instigatingPlayer != null && SaveState.instance.GetPlayerSaveInfo(instigatingPlayer, out SaveState.PlayerSaveInfo info)) {
                Debug.Log($"Adding interactable {registeredID} to removed list for player {instigatingPlayer}");
                info.interactablesRemoved.Add(registeredID);
            }
        } else {
            //Removed for ALL
            Debug.Log($"Marking interactable {registeredID} removed for everyone");
            // Non-instanced pickups are marked removed for everyone and destroyed on every client
            // that runs this.
            SaveState.instance.MarkInteractionRemoved(this);
            Destroy(gameObject);
        }
    }

    public void ToggleObject()
    {
        if (_toggleObject)
        {
            // The toggle is recorded in SaveState before the object's state is flipped.
            SaveState.instance.MarkInteractionToggled(this);

            // The new state comes from activeInHierarchy, not activeSelf. Example: with an
            // inactive parent, activeInHierarchy is false, so the object is set active even if it
            // was already active itself.
            _toggleObject.SetActive(!_toggleObject.activeInHierarchy);

            //Notifies quest system upon interaction, for toggleobject, we don't give users the option to cancel
            if (!string.IsNullOrEmpty(questMarker)) {
                PlayerQuestSystem.instance.OnTriggeredQuestMarker(questMarker);
            }
        }
        else {
            Debug.LogWarning($"{name} trying to toggle game object  but no GameObject has been assigned");
        }
    }

    public void ToggleAnimation(bool playbackAnimation = true)
    {
        if (_toggleAnimator) {
            SaveState.instance.MarkInteractionToggled(this);
            
            // Only the Toggle trigger is sent; which state the animator moves to is up to its
            // controller.
            _toggleAnimator.SetTrigger(_hashToggle);

            //Notifies quest system upon interaction, for toggleanimation, we don't give users the option to cancel
            if (!string.IsNullOrEmpty(questMarker)) {
                PlayerQuestSystem.instance.OnTriggeredQuestMarker(questMarker);
            }
        }
        else {
            Debug.LogWarning($"{name} trying to toggle animation but no Animator has been assigned");
        }
    }

    public void TriggerDialogue(string instigatingPlayer) {
        if (_dialogue) {
            // The popup shows if the dialogue is not instigator-only, if the local player is the
            // instigator, or if the instigator is "host".
            if (!dialogueOnlyForInstigator || instigatingPlayer == Player.instance.networkedPlayer.NetworkID || instigatingPlayer.Equals("host")) {
                UIManager.instance.dialoguePopup.OnTriggerNarrativeEntry(_dialogue, false);
            }
            
            //Notifies quest system upon interaction, for dialogues, we don't give users the option to cancel
            if (!string.IsNullOrEmpty(questMarker)) {
                // The quest marker fires whenever dialogue is assigned, even if the popup was not
                // shown to this player.
                PlayerQuestSystem.instance.OnTriggeredQuestMarker(questMarker);
            }
        }
    }
}
