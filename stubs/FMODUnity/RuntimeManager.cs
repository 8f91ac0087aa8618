// Stands in for FMOD for Unity's RuntimeManager (FMODUnity): the Studio and core systems, event instances, buses and VCAs; sound plays nowhere.
using System;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
	public static class RuntimeManager
	{
		static readonly FMOD.Studio.System studioSystem = new FMOD.Studio.System { handle = new IntPtr(-1) };
		static readonly FMOD.System coreSystem = new FMOD.System { handle = new IntPtr(-2) };

		public static FMOD.Studio.System StudioSystem => studioSystem;

		public static FMOD.System CoreSystem => coreSystem;

		/// <summary>A new, stopped instance of the event; an empty reference names no event and gives an invalid instance.</summary>
		public static EventInstance CreateInstance(EventReference eventReference)
		{
			if (eventReference.IsNull)
				return default(EventInstance);
			return NewInstance(Registry.Describe(null, eventReference.Guid));
		}

		public static EventInstance CreateInstance(string path)
		{
			if (string.IsNullOrEmpty(path))
				return default(EventInstance);
			return NewInstance(Registry.Describe(path, default(FMOD.GUID)));
		}

		static EventInstance NewInstance(EventDescription description)
		{
			Registry.Sweep();
			IntPtr h = Registry.NewHandle();
			Registry.instances[h] = new InstanceData { desc = Registry.descriptions[description.handle] };
			return new EventInstance { handle = h };
		}

		/// <summary>Starts a fire-and-forget instance at the position and releases it.</summary>
		public static void PlayOneShot(EventReference eventReference, Vector3 position = default(Vector3))
		{
			EventInstance instance = CreateInstance(eventReference);
			if (!instance.isValid())
				return;
			instance.set3DAttributes(position.To3DAttributes());
			instance.start();
			instance.release();
		}

		public static Bus GetBus(string path)
		{
			return new Bus { handle = Registry.NewHandle() };
		}

		public static VCA GetVCA(string path)
		{
			return new VCA { handle = Registry.NewHandle(), path = path };
		}
	}
}
