// Stands in for FMOD Studio's API (FMOD.Studio): events, descriptions, buses, VCAs and the Studio system. No audio device: events hold their parameters and playback state and play nowhere.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FMOD.Studio
{
	/// <summary>What an event is. No banks ship, so an event is known by its path or guid only: it is 2D, a one-shot, and its timeline is empty (length 0), so once started it plays out by the next frame.</summary>
	internal sealed class EventData
	{
		public IntPtr handle;
		public string path;
		public GUID guid;
		public int lengthMs;
		public bool is3D;
		public bool oneShot = true;
		public float minDistance = 1f;
		public float maxDistance = 20f;
	}

	/// <summary>The state of one live event instance.</summary>
	internal sealed class InstanceData
	{
		public EventData desc;
		public PLAYBACK_STATE state = PLAYBACK_STATE.STOPPED;
		public bool released;
		public bool paused;
		public float volume = 1f;
		public float pitch = 1f;
		public int timelineAtStart;
		public float playStart;
		public int startFrame;
		public ATTRIBUTES_3D attributes;
		public IntPtr userData;
		public EVENT_CALLBACK callback;
		public IntPtr programmerSound;
		public uint programmerSoundMs;
		public readonly Dictionary<string, float> parametersByName = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
	}

	/// <summary>Handle tables for the Studio stand-in.</summary>
	internal static class Registry
	{
		static long nextHandle = 1;
		public static readonly Dictionary<IntPtr, InstanceData> instances = new Dictionary<IntPtr, InstanceData>();
		public static readonly HashSet<IntPtr> released = new HashSet<IntPtr>();
		public static readonly Dictionary<IntPtr, EventData> descriptions = new Dictionary<IntPtr, EventData>();
		public static readonly Dictionary<string, IntPtr> descriptionByKey = new Dictionary<string, IntPtr>(StringComparer.OrdinalIgnoreCase);
		public static readonly Dictionary<string, PARAMETER_ID> globalParameterIds = new Dictionary<string, PARAMETER_ID>(StringComparer.OrdinalIgnoreCase);
		public static readonly Dictionary<PARAMETER_ID, float> globalParameters = new Dictionary<PARAMETER_ID, float>();

		public static IntPtr NewHandle() => new IntPtr(nextHandle++);

		public static EventDescription Describe(string path, GUID guid)
		{
			string key = string.IsNullOrEmpty(path) ? guid.ToString() : path;
			if (!descriptionByKey.TryGetValue(key, out IntPtr h))
			{
				h = NewHandle();
				descriptions[h] = new EventData { handle = h, path = path, guid = guid };
				descriptionByKey[key] = h;
			}
			return new EventDescription { handle = h };
		}

		public static PARAMETER_ID GlobalParameterId(string name)
		{
			string key = NormalizeParameterName(name);
			if (!globalParameterIds.TryGetValue(key, out PARAMETER_ID id))
			{
				id = new PARAMETER_ID { data1 = (uint)(globalParameterIds.Count + 1), data2 = 0x5354 };
				globalParameterIds[key] = id;
			}
			return id;
		}

		/// <summary>"parameter:/Music Intensity" and "Music Intensity" name the same parameter.</summary>
		public static string NormalizeParameterName(string name)
		{
			const string prefix = "parameter:/";
			return name != null && name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? name.Substring(prefix.Length) : name ?? "";
		}

		/// <summary>Brings an instance's state up to date: a one-shot stops by itself once a frame has passed since its start and its timeline is past its length; a released instance that has stopped is freed.</summary>
		public static InstanceData Get(IntPtr handle)
		{
			if (handle == IntPtr.Zero || !instances.TryGetValue(handle, out InstanceData data))
				return null;
			if (data.state == PLAYBACK_STATE.PLAYING && data.desc.oneShot && !data.paused && Time.frameCount > data.startFrame && TimelineMs(data) >= Math.Max(data.desc.lengthMs, (int)data.programmerSoundMs))
				SetStopped(handle, data);
			if (data.released && data.state == PLAYBACK_STATE.STOPPED)
			{
				Free(handle, data);
				return null;
			}
			return data;
		}

		/// <summary>Where the timeline is (ms), on the game's unscaled clock.</summary>
		public static int TimelineMs(InstanceData data)
		{
			if (data.state == PLAYBACK_STATE.STOPPED || data.paused)
				return data.timelineAtStart;
			return data.timelineAtStart + (int)((Time.unscaledTime - data.playStart) * 1000f);
		}

		public static void SetStopped(IntPtr handle, InstanceData data)
		{
			data.timelineAtStart = 0;
			bool wasPlaying = data.state != PLAYBACK_STATE.STOPPED;
			data.state = PLAYBACK_STATE.STOPPED;
			if (data.programmerSound != IntPtr.Zero)
			{
				ProgrammerSound(handle, data, EVENT_CALLBACK_TYPE.DESTROY_PROGRAMMER_SOUND);
				data.programmerSound = IntPtr.Zero;
				data.programmerSoundMs = 0;
			}
			if (wasPlaying)
				Fire(handle, data, EVENT_CALLBACK_TYPE.STOPPED);
		}

		/// <summary>
		/// An event the game calls back on holds a programmer instrument (its voice lines): on start it asks the callback for
		/// its sound and plays as long as that sound; on stop it hands the sound back.
		/// </summary>
		public static void ProgrammerSound(IntPtr handle, InstanceData data, EVENT_CALLBACK_TYPE type)
		{
			PROGRAMMER_SOUND_PROPERTIES props = new PROGRAMMER_SOUND_PROPERTIES { sound = data.programmerSound, subsoundIndex = -1 };
			IntPtr p = global::System.Runtime.InteropServices.Marshal.AllocHGlobal(global::System.Runtime.InteropServices.Marshal.SizeOf<PROGRAMMER_SOUND_PROPERTIES>());
			try
			{
				global::System.Runtime.InteropServices.Marshal.StructureToPtr(props, p, false);
				data.callback(type, handle, p);
				props = global::System.Runtime.InteropServices.Marshal.PtrToStructure<PROGRAMMER_SOUND_PROPERTIES>(p);
			}
			finally { global::System.Runtime.InteropServices.Marshal.FreeHGlobal(p); }
			if (type == EVENT_CALLBACK_TYPE.CREATE_PROGRAMMER_SOUND && AudioTable.lengths.TryGetValue(props.sound, out uint ms))
			{
				data.programmerSound = props.sound;
				data.programmerSoundMs = ms;
			}
		}

		/// <summary>Frees the released instances that have stopped playing (nothing else looks at a released handle).</summary>
		public static void Sweep()
		{
			foreach (IntPtr h in new List<IntPtr>(released))
				Get(h);
		}

		public static void Free(IntPtr handle, InstanceData data)
		{
			instances.Remove(handle);
			released.Remove(handle);
			Fire(handle, data, EVENT_CALLBACK_TYPE.DESTROYED);
		}

		public static void Fire(IntPtr handle, InstanceData data, EVENT_CALLBACK_TYPE type)
		{
			if (data.callback != null)
				data.callback(type, handle, IntPtr.Zero);
		}
	}

	public struct EventDescription
	{
		public IntPtr handle;

		public RESULT getLength(out int length)
		{
			length = 0;
			if (!Registry.descriptions.TryGetValue(handle, out EventData d))
				return RESULT.ERR_INVALID_HANDLE;
			length = d.lengthMs;
			return RESULT.OK;
		}

		public RESULT is3D(out bool is3D)
		{
			is3D = false;
			if (!Registry.descriptions.TryGetValue(handle, out EventData d))
				return RESULT.ERR_INVALID_HANDLE;
			is3D = d.is3D;
			return RESULT.OK;
		}

		public RESULT isOneshot(out bool oneshot)
		{
			oneshot = false;
			if (!Registry.descriptions.TryGetValue(handle, out EventData d))
				return RESULT.ERR_INVALID_HANDLE;
			oneshot = d.oneShot;
			return RESULT.OK;
		}
	}

	/// <summary>A playing (or ready) event. Holds its parameters, volume, pitch, position and playback state; the sound goes nowhere.</summary>
	public struct EventInstance
	{
		public IntPtr handle;

		public bool isValid() => Registry.Get(handle) != null;

		public void clearHandle() => handle = IntPtr.Zero;

		public RESULT getDescription(out EventDescription description)
		{
			description = default(EventDescription);
			InstanceData d = Registry.Get(handle);
			if (d == null)
				return RESULT.ERR_INVALID_HANDLE;
			description.handle = d.desc.handle;
			return RESULT.OK;
		}

		public RESULT start()
		{
			InstanceData d = Registry.Get(handle);
			if (d == null)
				return RESULT.ERR_INVALID_HANDLE;
			bool restart = d.state != PLAYBACK_STATE.STOPPED;
			d.state = PLAYBACK_STATE.PLAYING;
			d.playStart = Time.unscaledTime;
			d.startFrame = Time.frameCount;
			Registry.Fire(handle, d, restart ? EVENT_CALLBACK_TYPE.RESTARTED : EVENT_CALLBACK_TYPE.STARTED);
			if (d.callback != null && d.programmerSound == IntPtr.Zero)
				Registry.ProgrammerSound(handle, d, EVENT_CALLBACK_TYPE.CREATE_PROGRAMMER_SOUND);
			Registry.Get(handle);
			return RESULT.OK;
		}

		public RESULT stop(STOP_MODE mode)
		{
			InstanceData d = Registry.Get(handle);
			if (d == null)
				return RESULT.ERR_INVALID_HANDLE;
			Registry.SetStopped(handle, d);
			Registry.Get(handle);
			return RESULT.OK;
		}

		/// <summary>Frees the instance once it has stopped (at once when it is not playing).</summary>
		public RESULT release()
		{
			InstanceData d = Registry.Get(handle);
			if (d == null)
				return RESULT.ERR_INVALID_HANDLE;
			d.released = true;
			Registry.released.Add(handle);
			Registry.Get(handle);
			return RESULT.OK;
		}

		public RESULT getPlaybackState(out PLAYBACK_STATE state)
		{
			state = PLAYBACK_STATE.STOPPED;
			InstanceData d = Registry.Get(handle);
			if (d == null)
				return RESULT.ERR_INVALID_HANDLE;
			state = d.state;
			return RESULT.OK;
		}

		public RESULT setPaused(bool paused)
		{
			InstanceData d = Registry.Get(handle);
			if (d == null)
				return RESULT.ERR_INVALID_HANDLE;
			if (paused == d.paused)
				return RESULT.OK;
			if (paused)
				d.timelineAtStart = Registry.TimelineMs(d);
			else
				d.playStart = Time.unscaledTime;
			d.paused = paused;
			return RESULT.OK;
		}

		public RESULT setVolume(float volume)
		{
			InstanceData d = Registry.Get(handle);
			if (d == null)
				return RESULT.ERR_INVALID_HANDLE;
			d.volume = volume;
			return RESULT.OK;
		}

		public RESULT getVolume(out float volume)
		{
			InstanceData d = Registry.Get(handle);
			volume = d != null ? d.volume : 0f;
			return d == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
		}

		public RESULT setPitch(float pitch)
		{
			InstanceData d = Registry.Get(handle);
			if (d == null)
				return RESULT.ERR_INVALID_HANDLE;
			d.pitch = pitch;
			return RESULT.OK;
		}

		public RESULT getPitch(out float pitch)
		{
			InstanceData d = Registry.Get(handle);
			pitch = d != null ? d.pitch : 0f;
			return d == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
		}

		public RESULT getMinMaxDistance(out float min, out float max)
		{
			InstanceData d = Registry.Get(handle);
			min = d != null ? d.desc.minDistance : 0f;
			max = d != null ? d.desc.maxDistance : 0f;
			return d == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
		}

		public RESULT setTimelinePosition(int position)
		{
			InstanceData d = Registry.Get(handle);
			if (d == null)
				return RESULT.ERR_INVALID_HANDLE;
			d.timelineAtStart = position;
			d.playStart = Time.unscaledTime;
			return RESULT.OK;
		}

		public RESULT set3DAttributes(ATTRIBUTES_3D attributes)
		{
			InstanceData d = Registry.Get(handle);
			if (d == null)
				return RESULT.ERR_INVALID_HANDLE;
			d.attributes = attributes;
			return RESULT.OK;
		}

		public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
		{
			InstanceData d = Registry.Get(handle);
			if (d == null)
				return RESULT.ERR_INVALID_HANDLE;
			d.parametersByName[Registry.NormalizeParameterName(name)] = value;
			return RESULT.OK;
		}

		public RESULT setUserData(IntPtr userdata)
		{
			InstanceData d = Registry.Get(handle);
			if (d == null)
				return RESULT.ERR_INVALID_HANDLE;
			d.userData = userdata;
			return RESULT.OK;
		}

		/// <summary>The callback is told when the event starts, restarts, stops and is freed.</summary>
		public RESULT setCallback(EVENT_CALLBACK callback)
		{
			InstanceData d = Registry.Get(handle);
			if (d == null)
				return RESULT.ERR_INVALID_HANDLE;
			d.callback = callback;
			return RESULT.OK;
		}

		/// <summary>Nothing is mixed, so an event has no channel group.</summary>
		public RESULT getChannelGroup(out ChannelGroup group)
		{
			group = default(ChannelGroup);
			return Registry.Get(handle) == null ? RESULT.ERR_INVALID_HANDLE : RESULT.ERR_STUDIO_NOT_LOADED;
		}
	}

	/// <summary>A mixer bus. "bus:/" is the master bus that every event goes through.</summary>
	public struct Bus
	{
		public IntPtr handle;

		public RESULT stopAllEvents(STOP_MODE mode)
		{
			if (handle == IntPtr.Zero)
				return RESULT.ERR_INVALID_HANDLE;
			foreach (IntPtr h in new List<IntPtr>(Registry.instances.Keys))
			{
				InstanceData d = Registry.Get(h);
				if (d != null)
				{
					Registry.SetStopped(h, d);
					Registry.Get(h);
				}
			}
			return RESULT.OK;
		}
	}

	/// <summary>A volume control. Holds its volume.</summary>
	public struct VCA
	{
		internal static readonly Dictionary<string, float> volumes = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);

		public IntPtr handle;
		internal string path;

		public RESULT setVolume(float volume)
		{
			if (handle == IntPtr.Zero)
				return RESULT.ERR_INVALID_HANDLE;
			volumes[path] = volume;
			return RESULT.OK;
		}
	}

	/// <summary>The Studio system: global parameters (held by name and id), buses and VCAs, the audio table's keys. No banks ship.</summary>
	public struct System
	{
		public IntPtr handle;

		public RESULT getParameterDescriptionByName(string name, out PARAMETER_DESCRIPTION parameter)
		{
			parameter = default(PARAMETER_DESCRIPTION);
			if (string.IsNullOrEmpty(name))
				return RESULT.ERR_INVALID_PARAM;
			parameter.id = Registry.GlobalParameterId(name);
			return RESULT.OK;
		}

		public RESULT setParameterByID(PARAMETER_ID id, float value, bool ignoreseekspeed = false)
		{
			if (!Registry.globalParameterIds.ContainsValue(id))
				return RESULT.ERR_INVALID_PARAM;
			Registry.globalParameters[id] = value;
			return RESULT.OK;
		}

		public RESULT setParameterByName(string name, float value)
		{
			if (string.IsNullOrEmpty(name))
				return RESULT.ERR_INVALID_PARAM;
			Registry.globalParameters[Registry.GlobalParameterId(name)] = value;
			return RESULT.OK;
		}

		/// <summary>A key of the audio table (see FMOD.AudioTable): the sound to create is the key itself, its only sub-sound.</summary>
		public RESULT getSoundInfo(string key, out SOUND_INFO info)
		{
			info = default(SOUND_INFO);
			if (!AudioTable.TryGet(key, out _))
				return RESULT.ERR_EVENT_NOTFOUND;
			info.name_or_data = key;
			return RESULT.OK;
		}

		public RESULT getMemoryUsage(out MEMORY_USAGE memoryusage)
		{
			memoryusage = default(MEMORY_USAGE);
			return RESULT.OK;
		}
	}
}
