// Stands in for Unity's UnityEngine audio (AudioSource, AudioClip): settings and play state held; no sound is made.
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		AudioClip() { }

		// Set by the asset data: the clip's sample count and samples per second.
		[SerializeField] int m_Samples;
		[SerializeField] int m_Frequency = 44100;

		/// <summary>Seconds: samples over frequency.</summary>
		public float length { get { return m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0f; } }
	}

	/// <summary>Plays a clip in game time: a non-looping clip ends by itself after its length.</summary>
	public sealed class AudioSource : Behaviour
	{
		bool m_Playing;
		bool m_Paused;
		float m_StartTime;
		float m_StartOffset;
		float m_OneShotEnd = float.NegativeInfinity;
		[SerializeField] bool m_Loop;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool mute { get; set; }
		public float spatialBlend { get; set; }
		public float maxDistance { get; set; } = 500f;

		static float Now { get { return Time.unscaledTime; } }

		float ClipLength { get { return clip != null ? clip.length : 0f; } }

		float Elapsed { get { return m_Paused ? m_StartOffset : (Now - m_StartTime) * System.Math.Abs(pitch) + m_StartOffset; } }

		void UpdateState()
		{
			if (m_Playing && !m_Paused && !m_Loop && Elapsed >= ClipLength)
				m_Playing = false;
		}

		public bool isPlaying
		{
			get
			{
				UpdateState();
				return (m_Playing && !m_Paused) || Now < m_OneShotEnd;
			}
		}

		/// <summary>The playback position in the clip, in seconds.</summary>
		public float time
		{
			get
			{
				UpdateState();
				if (!m_Playing) return 0f;
				float len = ClipLength;
				float t = Elapsed;
				return len > 0f ? (m_Loop ? t % len : System.Math.Min(t, len)) : 0f;
			}
			set
			{
				m_StartOffset = value;
				m_StartTime = Now;
			}
		}

		public void Play()
		{
			if (clip == null) return;
			m_Playing = true;
			m_Paused = false;
			m_StartTime = Now;
			m_StartOffset = 0f;
		}

		public void Stop()
		{
			m_Playing = false;
			m_Paused = false;
			m_OneShotEnd = float.NegativeInfinity;
		}

		public void Pause()
		{
			if (!m_Playing || m_Paused) return;
			m_StartOffset = Elapsed;
			m_Paused = true;
		}

		public void UnPause()
		{
			if (!m_Paused) return;
			m_Paused = false;
			m_StartTime = Now;
		}

		/// <summary>Plays the clip once alongside the current one: isPlaying holds until it would have ended.</summary>
		public void PlayOneShot(AudioClip clip)
		{
			if (clip == null) return;
			m_OneShotEnd = System.Math.Max(m_OneShotEnd, Now + clip.length / System.Math.Max(1e-6f, System.Math.Abs(pitch)));
		}

		/// <summary>Unity makes a temporary object that plays the clip once; there is no sound to make.</summary>
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
	}
}
