// Stands in for FMOD for Unity's StudioEventEmitter (FMODUnity): a component that plays one event; sound plays nowhere.
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
	public class StudioEventEmitter : MonoBehaviour
	{
		public EventReference EventReference;

		protected EventInstance instance;

		public EventInstance EventInstance => instance;

		public void Play()
		{
			if (EventReference.IsNull)
				return;
			if (!instance.isValid())
				instance = RuntimeManager.CreateInstance(EventReference);
			instance.start();
		}

		public void Stop()
		{
			if (instance.isValid())
				instance.stop(STOP_MODE.ALLOWFADEOUT);
		}
	}
}
