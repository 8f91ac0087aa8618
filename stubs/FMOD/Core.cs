// Stands in for FMOD's core API (FMOD): results, sounds, channel groups, DSPs; no audio device, so nothing loads or plays.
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

	/// <summary>A loaded sound. Nothing loads here, so every handle is empty.</summary>
	public struct Sound
	{
		public IntPtr handle;

		public RESULT getSubSound(int index, out Sound subsound)
		{
			subsound = default(Sound);
			return RESULT.ERR_INVALID_HANDLE;
		}

		public RESULT getLength(out uint length, TIMEUNIT lengthtype)
		{
			length = 0;
			return RESULT.ERR_INVALID_HANDLE;
		}

		public RESULT release()
		{
			handle = IntPtr.Zero;
			return RESULT.OK;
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

	/// <summary>The core system. There are no sound files, so creating a sound finds nothing.</summary>
	public struct System
	{
		public IntPtr handle;

		public RESULT createSound(string name, MODE mode, ref CREATESOUNDEXINFO exinfo, out Sound sound)
		{
			sound = default(Sound);
			return RESULT.ERR_FILE_NOTFOUND;
		}
	}
}
