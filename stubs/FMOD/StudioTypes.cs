// Stands in for FMOD Studio's API (FMOD.Studio): enums, ids and plain data structs.
using System;

namespace FMOD.Studio
{
	public enum STOP_MODE
	{
		ALLOWFADEOUT,
		IMMEDIATE,
	}

	public enum PLAYBACK_STATE
	{
		PLAYING,
		/// <summary>
		/// STOPPED has the value 1 here; in FMOD it is 2, coming after SUSTAINING.
		/// </summary>
		STOPPED,
	}

	[Flags]
	public enum EVENT_CALLBACK_TYPE : uint
	{
		DESTROYED = 0x00000002,
		STARTED = 0x00000008,
		RESTARTED = 0x00000010,
		STOPPED = 0x00000020,
		CREATE_PROGRAMMER_SOUND = 0x00000080,
		DESTROY_PROGRAMMER_SOUND = 0x00000100,
	}

	public delegate RESULT EVENT_CALLBACK(EVENT_CALLBACK_TYPE type, IntPtr _event, IntPtr parameters);

	public struct PARAMETER_ID : IEquatable<PARAMETER_ID>
	{
		public uint data1;
		public uint data2;

		public bool Equals(PARAMETER_ID other) => data1 == other.data1 && data2 == other.data2;
		public override bool Equals(object obj) => obj is PARAMETER_ID p && Equals(p);
		public override int GetHashCode() => HashCode.Combine(data1, data2);
	}

	public struct PARAMETER_DESCRIPTION
	{
		public PARAMETER_ID id;
	}

	public struct SOUND_INFO
	{
		public string name_or_data;
		public MODE mode;
		public CREATESOUNDEXINFO exinfo;
		public int subsoundindex;
	}

	public struct PROGRAMMER_SOUND_PROPERTIES
	{
		public IntPtr sound;
		public int subsoundIndex;
	}

	public struct MEMORY_USAGE
	{
		public int exclusive;
		public int inclusive;
		public int sampledata;
	}
}
