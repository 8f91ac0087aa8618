/*
 * One-time research pedestal placed in the world. At Start, each instance registers itself in a
 * static registry under its full transform path. The first interaction plays a discovery animation
 * that raises the recipe disk and fades the hum, and then marks the recipe claimed in the save
 * state; later interactions only play an error sound. MarkAsInteracted sets the same end state at
 * once, without the animation or the save call.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;
using Mirror;
using System;
using UnityEngine.Serialization;

[RequireComponent(typeof(Collider))]
public class PedestalInteraction : MonoBehaviour, IInteractable
{
    [Space(10)]
    [FormerlySerializedAs("humLoop")][SerializeField] private AudioSource humLoopOld = null;
    [SerializeField] private SyncAudioSource humLoop = null;
    [SerializeField] private FMODAudioSource interactSound = default;
    private Collider col = null;

    [SerializeField] private GameObject recipeDisk = null;
    [SerializeField] private GameObject recipePedestal = null;
    [SerializeField] private GameObject uninteractedIndication = null;

    [SerializeField] private float animDuration = 1.5f;

    [Space(10)]
    [SerializeField] private MeshRenderer pedestalMR = null;
    [SerializeField] private int pedestalGlowMatIndex = 0;
    [SerializeField] private Material pedestalOffMat = null;

    private bool interacted = false;

    [NonSerialized] public string registeredID = "";
    /// <summary>
    /// Keyed by the path from FullUniquePath; an instance with the same path replaces the earlier
    /// entry.
    /// </summary>
    public static Dictionary<string, PedestalInteraction> registry = new Dictionary<string, PedestalInteraction>();

    public GenericMachineInstanceRef myMachineRef => GenericMachineInstanceRef.INVALID_REFERENCE;

    public string interactButtonPromptOverride => "Interact";

    public bool interactable => true;

    public bool showHudPrompt => true;

    Transform IInteractable.transform => transform;

    private void Start()
    {
        uninteractedIndication.SetActive(true);
        registeredID = WELVEREL_Utils.FullUniquePath(transform);
        registry[registeredID] = this;
    }

    private void Update()
    {
        // Unmutes the hum every frame until the pedestal has been used.
        if (!interacted) 
        {
            humLoop.audioParams.Mute = false;
        }
    }

    private void OnDestroy()
    {
        interactSound.Destroy(FMOD.Studio.STOP_MODE.IMMEDIATE);
    }

    public void Interact()
    {
        if (!interacted)
        {
            interacted = true;
            // Started on the player, so the coroutine is tied to the player's component rather
            // than to this one.
            Player.instance.StartCoroutine(DiscoverAnim());
            PlayerQuestSystem.instance.OnInteractWithResearchPedestal();
        }
        else
        {
            Player.instance.audio.error.PlayRandomClip(true);
        }
    }

    public void MarkAsInteracted() 
    {
        interacted = true;
        uninteractedIndication.gameObject.SetActive(false);
        // materials returns a copy of the array, so the swapped glow slot only takes effect once
        // the array is assigned back.
        Material[] mats = pedestalMR.materials;
        mats[pedestalGlowMatIndex] = pedestalOffMat;
        pedestalMR.materials = mats;
        recipeDisk.SetActive(false);
        humLoop.audioParams.Mute = true;
        humLoop.audioParams.Stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
    }

    private IEnumerator DiscoverAnim()
    {
        uninteractedIndication.gameObject.SetActive(false);
        Material[] mats = pedestalMR.materials;
        mats[pedestalGlowMatIndex] = pedestalOffMat;
        pedestalMR.materials = mats;
        interactSound.PlayRandomClip(true);

        float duration = 0f;
        float originalPitch = humLoop.audioParams.Pitch;
        float originalVolume = humLoop.audioParams.Volume;
        float targetPitch = 0.75f;
        float targetVolume = 0f;

        // Raises the disk by 0.5 units per second, so with the default 1.5 second duration it
        // climbs about 0.75 units.
        while (duration < animDuration)
        {
            recipeDisk.transform.position += Vector3.up * 0.5f * Time.deltaTime;
            duration += Time.deltaTime;
            // Mathf.Lerp clamps t, so a last frame that overshoots animDuration still lands
            // exactly on pitch 0.75 and volume 0.
            float t = duration / animDuration;
            humLoop.audioParams.Pitch = Mathf.Lerp(originalPitch, targetPitch, t);
            humLoop.audioParams.Volume = Mathf.Lerp(originalVolume, targetVolume, t);
            yield return null;
        }
        humLoop.audioParams.Stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        humLoop.audioParams.Mute = true;
        // The claim is recorded only after the animation has finished.
        SaveState.instance.MarkFindableRecipeClaimed(this);
        recipeDisk.SetActive(false);
    }
}
