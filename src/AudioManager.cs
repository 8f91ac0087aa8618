/*
 * Plays FMOD or Unity audio events looked up by name. On Awake, reflection reads every
 * PlayableAudioClip or PlayableAudioClipVariants field of the serialized AudioDefines into a
 * dictionary keyed by field name. GetAudioClip serves name lookups from that dictionary. The
 * static helpers play a clip or event reference directly and skip null input.
 */
using UnityEngine;
using System.Collections.Generic;
using FMODUnity;
using System.Reflection;

public class AudioManager : MonoBehaviour
{
    public static AudioManager instance => FlowManager.instance.audioManager;
    /// <summary>
    /// Filled only by CompileAudioClipLookup, so lookups before Awake find nothing.
    /// </summary>
    private Dictionary<string, PlayableAudioClip> propertyToAudioClip = new Dictionary<string, PlayableAudioClip>();
    
    [SerializeField] private AudioDefines _audioDefines; 
    public AudioDefines audioDefines => _audioDefines;

    private void Awake()
    {
        CompileAudioClipLookup();
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    #region  PUBLIC FUNCTIONS ====================
    public static void TryPlayOneShot(PlayableAudioClip playableAudioClip)
    {
        if (playableAudioClip == null) { return; }
        TryPlayOneShot(playableAudioClip.eventReference);
    }

    public static void TryPlayOneShot(FMODUnity.EventReference eventReference)
    {
        if (eventReference.IsNull) { return; }
        FMODUnity.RuntimeManager.PlayOneShot(eventReference);
    }

    /// <summary>
    /// Uses FMOD when the clip has an event GUID. Otherwise it falls back to Unity's
    /// AudioSource.PlayClipAtPoint, and only if a plain AudioClip is set. An unknown name or a clip
    /// with neither plays nothing.
    /// </summary>
    public void PlayOneShotpAtPos(string s, Vector3 position)
    {
        PlayableAudioClip aEvt = GetAudioClip(s);
        if (aEvt == null) { return; }
        if(aEvt.eventReference.Guid.IsNull)
        {
            if(aEvt.audioClip != null)
            {
                AudioSource.PlayClipAtPoint(aEvt.audioClip, position);
                Debug.LogWarning ("AudioManager: Playing " + aEvt.audioClip.name + " Through audio listener and not FMOD Studio");
                return;
            }
        }
        else
        {
            FMODUnity.RuntimeManager.PlayOneShot(aEvt.eventReference, position);
        }
    }

    #endregion ======================================

    void CompileAudioClipLookup()
    {
        // Get values in AudioDefines!!
        FieldInfo[] subclassFields = audioDefines.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
        // Dictionary.Add is used, so the keys are the declared field names as they stand, for
        // example "_jump".
        foreach (FieldInfo f in subclassFields)
        {
            if(f.FieldType.Equals(typeof(PlayableAudioClip)) || f.FieldType.Equals(typeof(PlayableAudioClipVariants)))
            {
                PlayableAudioClip playableAudioClip = (PlayableAudioClip)f.GetValue(audioDefines);
                propertyToAudioClip.Add(f.Name, playableAudioClip);
            }
        }
    }

    public PlayableAudioClip GetAudioClip(string s)
    {
        // Callers pass the name without its leading underscore: GetAudioClip("jump") looks up the
        // field "_jump".
        string query = "_" + s;
        if(propertyToAudioClip.ContainsKey(query))
        {
            return propertyToAudioClip[query];
        }
        else
        {
            Debug.LogWarningFormat("Could not find Audio Clip Entry under \"{0}\"", query);
        }
        return null;
    }
}
