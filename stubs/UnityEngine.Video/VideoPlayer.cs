// Stands in for Unity's UnityEngine.Video (VideoPlayer, VideoClip): playback position advances with the game's unscaled clock; no picture is decoded.
namespace UnityEngine.Video
{
	public sealed class VideoClip : Object
	{
		// Set by the asset data; a clip has as many frames as frameCount at frameRate frames a second.
		[SerializeField] ulong m_FrameCount;
		[SerializeField] double m_FrameRate = 30.0;

		public ulong frameCount { get { return m_FrameCount; } }
		public double frameRate { get { return m_FrameRate; } }
		public double length { get { return m_FrameRate > 0 ? m_FrameCount / m_FrameRate : 0.0; } }
	}

	public sealed class VideoPlayer : Behaviour
	{
		enum State { Stopped, Playing, Finished }

		State m_State;
		double m_StartTime;
		double m_StartOffset;
		[SerializeField] bool m_IsLooping;

		public VideoClip clip { get; set; }

		public ulong frameCount { get { return clip != null ? clip.frameCount : 0; } }

		double Length { get { return clip != null ? clip.length : 0.0; } }

		static double Now { get { return Time.unscaledTime; } }

		double Elapsed { get { return m_State == State.Playing ? m_StartOffset + (Now - m_StartTime) : m_StartOffset; } }

		void UpdateState()
		{
			if (m_State == State.Playing && !m_IsLooping && Elapsed >= Length)
			{
				m_StartOffset = Length;
				m_State = State.Finished;
			}
		}

		public bool isPlaying { get { UpdateState(); return m_State == State.Playing; } }

		/// <summary>Seconds into the clip.</summary>
		public double time
		{
			get
			{
				UpdateState();
				if (m_State == State.Stopped) return 0.0;
				double t = Elapsed, len = Length;
				if (len <= 0) return 0.0;
				return m_IsLooping ? t % len : System.Math.Min(t, len);
			}
			set { m_StartOffset = value; m_StartTime = Now; }
		}

		/// <summary>The frame shown: -1 while stopped, else the frame at the current time (the last one once finished).</summary>
		public long frame
		{
			get
			{
				UpdateState();
				if (clip == null || frameCount == 0 || m_State == State.Stopped) return -1;
				long f = (long)System.Math.Floor(time * clip.frameRate);
				return System.Math.Min(f, (long)frameCount - 1);
			}
		}

		/// <summary>Starts from the beginning (a clip must be set); playing on a playing player changes nothing.</summary>
		public void Play()
		{
			if (clip == null) return;
			UpdateState();
			if (m_State == State.Playing) return;
			m_State = State.Playing;
			m_StartTime = Now;
			m_StartOffset = 0.0;
		}

		public void Stop()
		{
			m_State = State.Stopped;
			m_StartOffset = 0;
		}
	}
}
