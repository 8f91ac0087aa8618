// Stands in for Unity's UnityEngine.AnimationCurve (keys evaluated with cubic Hermite interpolation, clamped outside the keys).
using System;

namespace UnityEngine
{
	[Serializable]
	public partial class AnimationCurve
	{
		[SerializeField] Keyframe[] m_Curve;

		public AnimationCurve() { m_Curve = new Keyframe[0]; }
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		// Returns a copy; setting keeps them sorted by time.
		public Keyframe[] keys
		{
			get { return m_Curve == null ? new Keyframe[0] : (Keyframe[])m_Curve.Clone(); }
			set
			{
				m_Curve = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
				Array.Sort(m_Curve, (a, b) => a.time.CompareTo(b.time));
			}
		}

		/// <summary>
		/// Always clamps outside the keys, unlike Unity, which applies preWrapMode and postWrapMode
		/// there.
		/// </summary>
		public float Evaluate(float time)
		{
			if (m_Curve == null || m_Curve.Length == 0) return 0f;
			if (m_Curve.Length == 1 || time <= m_Curve[0].time) return m_Curve[0].value;
			Keyframe last = m_Curve[m_Curve.Length - 1];
			if (time >= last.time) return last.value;
			int i = 0;
			while (i < m_Curve.Length - 2 && time >= m_Curve[i + 1].time) i++;
			Keyframe k0 = m_Curve[i], k1 = m_Curve[i + 1];
			float dt = k1.time - k0.time;
			if (dt <= 0f) return k1.value;
			if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
			float s = (time - k0.time) / dt;
			float s2 = s * s, s3 = s2 * s;
			float h00 = 2f * s3 - 3f * s2 + 1f;
			float h10 = s3 - 2f * s2 + s;
			float h01 = -2f * s3 + 3f * s2;
			float h11 = s3 - s2;
			return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
		}

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
			float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
		}
	}
}
