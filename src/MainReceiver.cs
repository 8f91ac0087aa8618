/*
 * Receiver machine that signals queued narrative entries by blinking lights with sound. All
 * instances share a static queue and a static list of enabled receivers. QueueSignal adds an entry
 * and starts blinking on every receiver, and DequeueSignal pops one and shows it in the dialogue
 * popup. A receiver is interactable only while entries wait, and interacting sends a dequeue
 * request through the network relay. Blinking continues only while the assigned machine is valid
 * and over half power-satisfied, and no flow transition is running.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MainReceiver : MonoBehaviour, IInteractable
{

    [Header("Light Objects")]
    [SerializeField] Light[] lights;
    [SerializeField] Renderer lightRenderer;
    [Space(10)]
    [SerializeField] Material lightOff;
    [SerializeField] Material lightYellow;
    [SerializeField] Material lightOrange;

    [Space(10)]
    [SerializeField]
    private float blinkDelay = 1;

    [Header("Audio")]
    [SerializeField] FMODAudioSource lightOnAudio;
    [SerializeField] FMODAudioSource lightOffAudio;

    public GenericMachineInstanceRef myMachineRef { get => GenericMachineInstanceRef.INVALID_REFERENCE; }
    private GenericMachineInstanceRef _myMachineRef = GenericMachineInstanceRef.INVALID_REFERENCE;
    public string interactButtonPromptOverride => "Interact";
    /// <summary>
    /// Shared by every receiver; its count also drives interactable.
    /// </summary>
    public static Queue<NarrativeEntryData> queuedEntries = new Queue<NarrativeEntryData>();
    public bool interactable { get => messageQueued; }
    private static bool messageQueued { get => queuedEntries.Count > 0; }
    public bool showHudPrompt => true;
    /// <summary>
    /// Conditions are tested left to right, so GetPowerInfo is reached only after the reference is
    /// valid, no transition is running and MachineManager exists.
    /// </summary>
    private bool isPowered { get => _myMachineRef.IsValid() && !FlowManager.isTransitioning && MachineManager.instance != null
            && _myMachineRef.GetPowerInfo().powerSatisfaction > 0.5f; }

    private bool awaitingCompletion;

    /// <summary>
    /// OnEnable adds to this list and OnDisable removes from it, so QueueSignal and
    /// AssignToNewMachine reach only enabled receivers.
    /// </summary>
    private static List<MainReceiver> allReceivers = new List<MainReceiver>();

    private bool currentlyBlinking = false;

    [Header("Temp Settings")]
    [SerializeField]
    private bool crossBiomeConnected = false;
    #region MonoBehaviour Functions
    /// <summary>
    /// Empties both static collections, which otherwise keep their contents for as long as the
    /// static fields live.
    /// </summary>
    public static void ClearReceivers()
    {
        queuedEntries.Clear();
        allReceivers.Clear();
    }

    /// <summary>
    /// Returns the uniqueId of the entry shown, or -1 when the queue is empty.
    /// </summary>
    public static int DequeueSignal()
    {
        if (messageQueued)
        {
            NarrativeEntryData data = queuedEntries.Dequeue();
            UIManager.instance.dialoguePopup.OnTriggerNarrativeEntry(data, false);
            return data.uniqueId;
        }

        return -1;
    }

    public static void QueueSignal(NarrativeEntryData entry)
    {
        // A null or already queued entry is not added, yet any waiting entries still restart
        // blinking below.
        if (entry != null && !queuedEntries.Contains(entry))
        {
            queuedEntries.Enqueue(entry);
        }

        if (messageQueued)
        {
            foreach(var rec in allReceivers)
            {
                // Blink returns at once on a receiver already blinking, so repeated queuing does
                // not stack coroutines.
                rec.StartCoroutine(rec.Blink());
            }
        }
    }

    public void OnEnable()
    {
        allReceivers.Add(this);
        lightRenderer.material = lightOff;
        if (messageQueued)
        {
            StartCoroutine(Blink());
        }
    }

    public void OnDisable()
    {
        allReceivers.Remove(this);
        // Resets the flag so a later Blink is not turned away as already running, and switches
        // every light off.
        currentlyBlinking = false;
        foreach(var l in lights)
        {
            l.gameObject.SetActive(false);
        }
    }

    public void Interact()
    {
        if (interactable && !awaitingCompletion)
        {
            if (messageQueued)
            {
                
                // The dequeue is requested through the network relay instead of calling
                // DequeueSignal here.
                NetworkMessageRelay.instance.SendNetworkAction(new MainReceiverAction()
                {
                    info = new MainReceiverInfo() { interaction = MainReceiverInfo.ReceiverInteraction.Dequeue }
                });

                return;
            }

            UIManager.instance.waypointManagementMenu.Open();
        }
    }

    public void AssignToNewMachine(GenericMachineInstanceRef newMachineRef)
    {
        // Blink checks this reference's power, so a new assignment restarts blinking on every
        // receiver when entries are queued.
        _myMachineRef = newMachineRef;
        if(messageQueued)
        {
            foreach(var rec in allReceivers)
            {
                rec.StartCoroutine(rec.Blink());
            }
        }
    }

    /// <summary>
    /// Each cycle lights everything for blinkDelay seconds, then goes dark for blinkDelay, so 1 s
    /// on and 1 s off by default. The loop condition is checked only after a full on-off cycle, so
    /// losing power or emptying the queue ends blinking with the lights off.
    /// </summary>
    IEnumerator Blink()
    {
        if(currentlyBlinking)
        {
            yield break;
        }
        currentlyBlinking = true;
        while (isPowered && messageQueued)
        {
            foreach(var l in lights)
            {
                l.gameObject.SetActive(true);
            }
            // Orange when crossBiomeConnected is set, yellow otherwise.
            lightRenderer.material = crossBiomeConnected ? lightOrange :  lightYellow;
            lightOnAudio.PlayRandomClip(true);


            yield return new WaitForSeconds(blinkDelay);

            foreach(var l in lights)
            {
                l.gameObject.SetActive(false);
            }
            lightRenderer.material = lightOff;
            lightOffAudio.PlayRandomClip(true);


            yield return new WaitForSeconds(blinkDelay);
        }
        currentlyBlinking = false;
    }

    #endregion

    #region IInteractable

    Transform IInteractable.transform => transform;

    #endregion
}
