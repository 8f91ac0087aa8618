/*
 * Singleton that prepares FMOD Studio voice-over events. It picks an event by speaker and, except
 * for System, loads the audio table entry named by key as a streamed sound, keeping the parent and
 * its subsound in fields. The event gets the key as user data plus a callback: on programmer sound
 * creation the callback hands FMOD currentSound, and on destruction it releases parentSound. Since
 * those fields hold one sound at a time, the callback uses whatever the most recent call stored.
 */
using System;
using AOT;
using FMOD;
using FMOD.Studio;
using FMODUnity;
using System.Runtime.InteropServices;
using UnityEngine;
using Debug = UnityEngine.Debug;

internal class VOPlaybackManager : MonoBehaviour
{
	/// <summary>
	/// Set by the first Awake; any later copy deactivates its own object.
	/// </summary>
	public static VOPlaybackManager instance;

	/// <summary>
	/// Held in a field so the delegate stays referenced while native FMOD holds it.
	/// </summary>
	private EVENT_CALLBACK dialogueCallback;

	[Header("Speaker Event References")]
	[SerializeField]
	private EventReference defaultSpeakerEvent;

	[SerializeField]
	private EventReference systemEvent;

	[SerializeField]
	private EventReference sparksEvent;

	[SerializeField]
	private EventReference sparksRadioEvent;

	[SerializeField]
	private EventReference paladinEvent;

	[SerializeField]
	private EventReference cutsceneEvent;

	[SerializeField]
	private EventReference unknownSpeakerEvent;

	[SerializeField]
	private EventReference tapwireAEvent;

	[SerializeField]
	private EventReference tapwireBEvent;

	[SerializeField]
	private EventReference environmentSpeakerEvent;

	[SerializeField]
	private EventReference cutscene2Event;

	[SerializeField]
	private EventReference paladinTapwirePlaybackEvent;

	[SerializeField]
	private EventReference sparksTapwirePlaybackEvent;

	/// <summary>
	/// The whole created stream; currentSound is the subsound inside it that plays.
	/// </summary>
	private Sound parentSound;

	private Sound currentSound;

	private void Awake()
	{
		if (instance == null)
		{
			instance = this;
			dialogueCallback = DialogueEventCallback;
		}
		else
		{
			base.gameObject.SetActive(value: false);
		}
	}

	public EventInstance GetDialogueEventInstance(string key, NarrativeEntryData.Speaker speaker, out float length)
	{
		EventInstance eventInstance = default(EventInstance);
		// Stays 0 on every failure path.
		length = 0f;
		switch (speaker)
		{
		case NarrativeEntryData.Speaker.System:
			eventInstance = RuntimeManager.CreateInstance(systemEvent);
			break;
		case NarrativeEntryData.Speaker.Sparks:
			eventInstance = RuntimeManager.CreateInstance(sparksEvent);
			break;
		case NarrativeEntryData.Speaker.SparksRadio:
			eventInstance = RuntimeManager.CreateInstance(sparksRadioEvent);
			break;
		case NarrativeEntryData.Speaker.Paladin:
			eventInstance = RuntimeManager.CreateInstance(paladinEvent);
			break;
		case NarrativeEntryData.Speaker.Cutscene:
			eventInstance = RuntimeManager.CreateInstance(cutsceneEvent);
			break;
		case NarrativeEntryData.Speaker.Unknown:
			eventInstance = RuntimeManager.CreateInstance(unknownSpeakerEvent);
			break;
		case NarrativeEntryData.Speaker.TapwireA:
			eventInstance = RuntimeManager.CreateInstance(tapwireAEvent);
			break;
		case NarrativeEntryData.Speaker.TapwireB:
			eventInstance = RuntimeManager.CreateInstance(tapwireBEvent);
			break;
		case NarrativeEntryData.Speaker.Cutscene2:
			eventInstance = RuntimeManager.CreateInstance(cutscene2Event);
			break;
		case NarrativeEntryData.Speaker.TapwirePlaybackPaladin:
			eventInstance = RuntimeManager.CreateInstance(paladinTapwirePlaybackEvent);
			break;
		case NarrativeEntryData.Speaker.TapwirePlaybackSparks:
			eventInstance = RuntimeManager.CreateInstance(sparksTapwirePlaybackEvent);
			break;
		case NarrativeEntryData.Speaker.None:
		default:
			eventInstance = RuntimeManager.CreateInstance(defaultSpeakerEvent);
			break;
		}
		// System lines take their length from the event description and return without a
		// programmer sound or callback.
		if (speaker == NarrativeEntryData.Speaker.System)
		{
			eventInstance.getDescription(out var description);
			if (description.getLength(out var length2) == RESULT.OK)
			{
				length = length2;
			}
			else
			{
				Debug.LogError("Unable to get the length of event for Cutscene");
				length = 0f;
			}
			return eventInstance;
		}
		SOUND_INFO soundInfo_Internal;
		RESULT soundInfo = RuntimeManager.StudioSystem.getSoundInfo(key, out soundInfo_Internal);
		// Clears the file and read hooks in exinfo before it goes back into createSound.
		soundInfo_Internal.exinfo.pcmreadcallback = null;
		soundInfo_Internal.exinfo.pcmsetposcallback = null;
		soundInfo_Internal.exinfo.nonblockcallback = null;
		soundInfo_Internal.exinfo.fileuseropen = null;
		soundInfo_Internal.exinfo.fileuserclose = null;
		soundInfo_Internal.exinfo.fileuserread = null;
		soundInfo_Internal.exinfo.fileuserseek = null;
		soundInfo_Internal.exinfo.fileuserasyncread = null;
		soundInfo_Internal.exinfo.fileuserasynccancel = null;
		if (soundInfo == RESULT.OK)
		{
			// Adds streaming and no looping on top of the mode from the sound info.
			MODE mode = MODE.LOOP_OFF | MODE.CREATESTREAM;
			RESULT error = RuntimeManager.CoreSystem.createSound(soundInfo_Internal.name_or_data, mode | soundInfo_Internal.mode, ref soundInfo_Internal.exinfo, out parentSound);
			if (error == RESULT.OK)
			{
				// The entry sits inside the bank's file; its subsound index comes from the sound
				// info.
				RESULT error2 = parentSound.getSubSound(soundInfo_Internal.subsoundindex, out var subSound);
				if (error2 == RESULT.OK)
				{
					currentSound = subSound;
					RESULT error3 = subSound.getLength(out var length3, TIMEUNIT.MS);
					if (error3 == RESULT.OK)
					{
						// Converts milliseconds to seconds, so 2500 ms gives 2.5.
						length = (float)length3 / 1000f;
					}
					else
					{
						Debug.LogError($"Error getting length: {error3}");
						// On failure the instance is released but still returned, with length 0.
						eventInstance.release();
						return eventInstance;
					}
				}
				else
				{
					Debug.LogError($"Error getting subsound: {error2}");
					eventInstance.release();
					return eventInstance;
				}
			}
			else
			{
				Debug.LogError($"Error getting sound: {error}");
				eventInstance.release();
				return eventInstance;
			}
		}
		else
		{
			Debug.LogError($"Error getting sound info: {soundInfo}");
			eventInstance.release();
			return eventInstance;
		}
		// A normal GCHandle keeps key from being collected while its pointer is stored as the
		// event's user data.
		GCHandle value = GCHandle.Alloc(key);
		eventInstance.setUserData(GCHandle.ToIntPtr(value));
		eventInstance.setCallback(dialogueCallback);
		return eventInstance;
	}

	/// <summary>
	/// Static and marked for AOT so native FMOD can call it; it reaches state only through the
	/// static instance.
	/// </summary>
	[MonoPInvokeCallback(typeof(EVENT_CALLBACK))]
	private static RESULT DialogueEventCallback(EVENT_CALLBACK_TYPE type, IntPtr instancePtr, IntPtr parameterPtr)
	{
		switch (type)
		{
		case EVENT_CALLBACK_TYPE.CREATE_PROGRAMMER_SOUND:
		{
			PROGRAMMER_SOUND_PROPERTIES pROGRAMMER_SOUND_PROPERTIES = (PROGRAMMER_SOUND_PROPERTIES)Marshal.PtrToStructure(parameterPtr, typeof(PROGRAMMER_SOUND_PROPERTIES));
			pROGRAMMER_SOUND_PROPERTIES.sound = instance.currentSound.handle;
			// -1 tells FMOD to use the handed sound itself rather than one of its subsounds.
			pROGRAMMER_SOUND_PROPERTIES.subsoundIndex = -1;
			// Writes the edited struct back into FMOD's native memory.
			Marshal.StructureToPtr(pROGRAMMER_SOUND_PROPERTIES, parameterPtr, fDeleteOld: false);
			break;
		}
		case EVENT_CALLBACK_TYPE.DESTROY_PROGRAMMER_SOUND:
			// Releasing the parent also frees the subsound that was handed out.
			instance.parentSound.release();
			break;
		}
		return RESULT.OK;
	}
}
