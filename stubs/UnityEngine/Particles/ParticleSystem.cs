// Stands in for Unity's UnityEngine.ParticleSystem (play state and module settings held; no particle is simulated or drawn).
namespace UnityEngine
{
	public partial class ParticleSystem : Component
	{
		// Main module
		internal float m_Duration = 5f;
		internal bool m_Loop = true;
		internal MinMaxCurve m_StartSize = new MinMaxCurve(1f);
		internal MinMaxGradient m_StartColor = new MinMaxGradient(new Color(1f, 1f, 1f, 1f));
		internal ParticleSystemScalingMode m_ScalingMode = ParticleSystemScalingMode.Local;

		// Emission module
		internal MinMaxCurve m_RateOverTime = new MinMaxCurve(10f);
		internal Burst[] m_Bursts = new Burst[0];

		// Shape module
		internal ParticleSystemShapeType m_ShapeType = ParticleSystemShapeType.Cone;
		internal Vector3 m_ShapePosition;
		internal Vector3 m_ShapeScale = new Vector3(1f, 1f, 1f);
		internal Texture2D m_ShapeTexture;

		// Collision module
		internal Transform[] m_CollisionPlanes = new Transform[0];

		// Play state
		bool m_Playing;
		float m_PlayTime;

		public uint randomSeed { get; set; }

		float Elapsed { get { return Time.time - m_PlayTime; } }

		/// <summary>A non-looping system stops by itself once its duration has run out.</summary>
		void UpdateState()
		{
			if (m_Playing && !m_Loop && Elapsed >= m_Duration)
			{
				m_Playing = false;
			}
		}

		public bool isPlaying { get { UpdateState(); return m_Playing; } }

		ParticleSystem[] Systems(bool withChildren)
		{
			return withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };
		}

		public void Play() { Play(true); }

		public void Play(bool withChildren)
		{
			foreach (var ps in Systems(withChildren))
				ps.PlaySelf();
		}

		void PlaySelf()
		{
			UpdateState();
			if (m_Playing) return;
			m_Playing = true;
			m_PlayTime = Time.time;
		}

		public void Stop() { Stop(true, ParticleSystemStopBehavior.StopEmitting); }

		/// <summary>Either way no particle is left alive (none was ever made), so the system is stopped at once.</summary>
		public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
		{
			foreach (var ps in Systems(withChildren))
			{
				ps.m_Playing = false;
			}
		}

		public bool IsAlive() { return IsAlive(true); }

		public bool IsAlive(bool withChildren)
		{
			foreach (var ps in Systems(withChildren))
			{
				ps.UpdateState();
				if (ps.m_Playing) return true;
			}
			return false;
		}

		public MainModule main { get { return new MainModule(this); } }
		public EmissionModule emission { get { return new EmissionModule(this); } }
		public ShapeModule shape { get { return new ShapeModule(this); } }
		public CollisionModule collision { get { return new CollisionModule(this); } }

		/// <summary>A view onto the system's main settings: setting a property on a copy changes the system.</summary>
		public struct MainModule
		{
			readonly ParticleSystem ps;
			internal MainModule(ParticleSystem ps) { this.ps = ps; }

			public MinMaxCurve startSize { get { return ps.m_StartSize; } set { ps.m_StartSize = value; } }
			public MinMaxGradient startColor { get { return ps.m_StartColor; } set { ps.m_StartColor = value; } }
			public ParticleSystemScalingMode scalingMode { get { return ps.m_ScalingMode; } set { ps.m_ScalingMode = value; } }
		}

		/// <summary>A view onto the system's emission settings.</summary>
		public struct EmissionModule
		{
			readonly ParticleSystem ps;
			internal EmissionModule(ParticleSystem ps) { this.ps = ps; }

			public MinMaxCurve rateOverTime { get { return ps.m_RateOverTime; } set { ps.m_RateOverTime = value; } }
			public int burstCount { get { return ps.m_Bursts.Length; } set { var b = (Burst[])ps.m_Bursts.Clone(); System.Array.Resize(ref b, System.Math.Max(0, value)); ps.m_Bursts = b; } }

			public int GetBursts(Burst[] bursts)
			{
				int n = System.Math.Min(bursts.Length, ps.m_Bursts.Length);
				System.Array.Copy(ps.m_Bursts, bursts, n);
				return n;
			}

			public void SetBursts(Burst[] bursts) { ps.m_Bursts = bursts != null ? (Burst[])bursts.Clone() : new Burst[0]; }
		}

		/// <summary>A view onto the system's emitter shape.</summary>
		public struct ShapeModule
		{
			readonly ParticleSystem ps;
			internal ShapeModule(ParticleSystem ps) { this.ps = ps; }

			public ParticleSystemShapeType shapeType { get { return ps.m_ShapeType; } set { ps.m_ShapeType = value; } }
			public Vector3 position { get { return ps.m_ShapePosition; } set { ps.m_ShapePosition = value; } }
			public Vector3 scale { get { return ps.m_ShapeScale; } set { ps.m_ShapeScale = value; } }
			public Texture2D texture { get { return ps.m_ShapeTexture; } set { ps.m_ShapeTexture = value; } }
		}
	
		/// <summary>A view onto the system's collision settings: the planes particles would bounce off.</summary>
		public struct CollisionModule
		{
			readonly ParticleSystem ps;
			internal CollisionModule(ParticleSystem ps) { this.ps = ps; }

			public int planeCount { get { return ps.m_CollisionPlanes.Length; } }

			public void SetPlane(int index, Transform transform)
			{
				var p = (Transform[])ps.m_CollisionPlanes.Clone();
				p[index] = transform;
				ps.m_CollisionPlanes = p;
			}

			public void AddPlane(Transform transform)
			{
				var p = ps.m_CollisionPlanes;
				System.Array.Resize(ref p, p.Length + 1);
				p[p.Length - 1] = transform;
				ps.m_CollisionPlanes = p;
			}

			public void RemovePlane(int index)
			{
				var list = new System.Collections.Generic.List<Transform>(ps.m_CollisionPlanes);
				list.RemoveAt(index);
				ps.m_CollisionPlanes = list.ToArray();
			}
		}
	}
}
