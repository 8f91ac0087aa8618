// Stands in for FMOD's core API (FMOD): results, sounds, channel groups, DSPs; no audio device: only the audio table's sounds load (as their length), nothing plays.
using System;

namespace FMOD
{
	public enum RESULT
	{
		OK,
		ERR_EVENT_NOTFOUND,
		ERR_FILE_NOTFOUND,
		ERR_INVALID_HANDLE,
		ERR_INVALID_PARAM,
		ERR_STUDIO_NOT_LOADED,
	}

	[Flags]
	public enum MODE : uint
	{
		LOOP_OFF = 0x00000001,
		CREATESTREAM = 0x00000080,
	}

	public enum TIMEUNIT : uint
	{
		MS = 0x00000001,
	}

	public struct GUID : IEquatable<GUID>
	{
		public int Data1;
		public int Data2;
		public int Data3;
		public int Data4;

		public bool IsNull => Data1 == 0 && Data2 == 0 && Data3 == 0 && Data4 == 0;

		public bool Equals(GUID other) => Data1 == other.Data1 && Data2 == other.Data2 && Data3 == other.Data3 && Data4 == other.Data4;
		public override bool Equals(object obj) => obj is GUID g && Equals(g);
		public override int GetHashCode() => HashCode.Combine(Data1, Data2, Data3, Data4);
		public static bool operator ==(GUID a, GUID b) => a.Equals(b);
		public static bool operator !=(GUID a, GUID b) => !a.Equals(b);
		public override string ToString() => $"{{{Data1:x8}-{Data2:x8}-{Data3:x8}-{Data4:x8}}}";
	}

	public struct VECTOR
	{
		public float x;
		public float y;
		public float z;
	}

	public struct ATTRIBUTES_3D
	{
		public VECTOR position;
		public VECTOR forward;
		public VECTOR up;
	}

	public struct CREATESOUNDEXINFO
	{
		public Delegate pcmreadcallback;
		public Delegate pcmsetposcallback;
		public Delegate nonblockcallback;
		public Delegate fileuseropen;
		public Delegate fileuserclose;
		public Delegate fileuserread;
		public Delegate fileuserseek;
		public Delegate fileuserasyncread;
		public Delegate fileuserasynccancel;
	}

	public struct DSP_METERING_INFO
	{
		public float[] peaklevel;
	}

	/// <summary>A loaded sound: a line of the audio table (its length held), else an empty handle.</summary>
	public struct Sound
	{
		public IntPtr handle;

		/// <summary>The table's sound is its own only sub-sound.</summary>
		public RESULT getSubSound(int index, out Sound subsound)
		{
			subsound = default(Sound);
			if (!AudioTable.lengths.TryGetValue(handle, out uint ms) || index != 0)
				return RESULT.ERR_INVALID_HANDLE;
			subsound = AudioTable.New(ms);
			return RESULT.OK;
		}

		public RESULT getLength(out uint length, TIMEUNIT lengthtype)
		{
			return AudioTable.lengths.TryGetValue(handle, out length) ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
		}

		public RESULT release()
		{
			AudioTable.lengths.Remove(handle);
			handle = IntPtr.Zero;
			return RESULT.OK;
		}
	}

	/// <summary>
	/// The audio table the programmer sounds (voice lines) come from: the text asset "FMODAudioTable", a JSON object of
	/// key: length in ms. No audio ships, so a sound is its length.
	/// </summary>
	internal static class AudioTable
	{
		public static readonly global::System.Collections.Generic.Dictionary<IntPtr, uint> lengths = new global::System.Collections.Generic.Dictionary<IntPtr, uint>();
		static long nextHandle = 1L << 40;

		public static bool TryGet(string key, out uint ms)
		{
			ms = 0;
			UnityEngine.TextAsset table = UnityEngine.AssetLoader.Load<UnityEngine.TextAsset>("FMODAudioTable");
			if (table == null || string.IsNullOrEmpty(key))
				return false;
			using (global::System.Text.Json.JsonDocument doc = global::System.Text.Json.JsonDocument.Parse(table.text))
			{
				if (!doc.RootElement.TryGetProperty(key, out global::System.Text.Json.JsonElement v))
					return false;
				ms = v.GetUInt32();
				return true;
			}
		}

		public static Sound New(uint ms)
		{
			Sound sound = new Sound { handle = new IntPtr(nextHandle++) };
			lengths[sound.handle] = ms;
			return sound;
		}
	}

	/// <summary>A mixer group. No sound plays, so no event owns one.</summary>
	public struct ChannelGroup
	{
		public IntPtr handle;

		public bool hasHandle() => handle != IntPtr.Zero;

		public RESULT getDSP(int index, out DSP dsp)
		{
			dsp = default(DSP);
			return RESULT.ERR_INVALID_HANDLE;
		}
	}

	public struct DSP
	{
		public IntPtr handle;

		public RESULT setMeteringEnabled(bool inputEnabled, bool outputEnabled) => RESULT.ERR_INVALID_HANDLE;

		public RESULT getMeteringInfo(int inputInfo, out DSP_METERING_INFO outputInfo)
		{
			outputInfo = new DSP_METERING_INFO { peaklevel = new float[32] };
			return RESULT.ERR_INVALID_HANDLE;
		}
	}

	/// <summary>The core system. No sound files ship: a sound is made for a key of the audio table only.</summary>
	public struct System
	{
		public IntPtr handle;

		public RESULT createSound(string name, MODE mode, ref CREATESOUNDEXINFO exinfo, out Sound sound)
		{
			sound = default(Sound);
			if (!AudioTable.TryGet(name, out uint ms))
				return RESULT.ERR_FILE_NOTFOUND;
			sound = AudioTable.New(ms);
			return RESULT.OK;
		}
	}
}
