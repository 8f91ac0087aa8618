// Stands in for Unity's UnityEngine.Gradient (color and alpha keys, blended linearly).
using System;

namespace UnityEngine
{
	[Serializable]
	public partial class Gradient
	{
		[SerializeField] GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
		[SerializeField] GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

		public GradientColorKey[] colorKeys
		{
			get { return m_ColorKeys == null ? new GradientColorKey[0] : (GradientColorKey[])m_ColorKeys.Clone(); }
			set
			{
				m_ColorKeys = value == null ? new GradientColorKey[0] : (GradientColorKey[])value.Clone();
				Array.Sort(m_ColorKeys, (a, b) => a.time.CompareTo(b.time));
			}
		}

		public GradientAlphaKey[] alphaKeys
		{
			get { return m_AlphaKeys == null ? new GradientAlphaKey[0] : (GradientAlphaKey[])m_AlphaKeys.Clone(); }
			set
			{
				m_AlphaKeys = value == null ? new GradientAlphaKey[0] : (GradientAlphaKey[])value.Clone();
				Array.Sort(m_AlphaKeys, (a, b) => a.time.CompareTo(b.time));
			}
		}

		/// <summary>
		/// Always blends linearly, unlike Unity, whose GradientMode.Fixed steps from key to key.
		/// </summary>
		public Color Evaluate(float time)
		{
			Color c = Color.white;
			int n = m_ColorKeys == null ? 0 : m_ColorKeys.Length;
			if (n > 0)
			{
				if (time <= m_ColorKeys[0].time) c = m_ColorKeys[0].color;
				else if (time >= m_ColorKeys[n - 1].time) c = m_ColorKeys[n - 1].color;
				else
				{
					for (int i = 0; i < n - 1; i++)
					{
						GradientColorKey a = m_ColorKeys[i], b = m_ColorKeys[i + 1];
						if (time <= b.time)
						{
							float span = b.time - a.time;
							c = span <= 0f ? b.color : Color.LerpUnclamped(a.color, b.color, (time - a.time) / span);
							break;
						}
					}
				}
			}
			float alpha = 1f;
			int m = m_AlphaKeys == null ? 0 : m_AlphaKeys.Length;
			if (m > 0)
			{
				if (time <= m_AlphaKeys[0].time) alpha = m_AlphaKeys[0].alpha;
				else if (time >= m_AlphaKeys[m - 1].time) alpha = m_AlphaKeys[m - 1].alpha;
				else
				{
					for (int i = 0; i < m - 1; i++)
					{
						GradientAlphaKey a = m_AlphaKeys[i], b = m_AlphaKeys[i + 1];
						if (time <= b.time)
						{
							float span = b.time - a.time;
							alpha = span <= 0f ? b.alpha : a.alpha + (b.alpha - a.alpha) * (time - a.time) / span;
							break;
						}
					}
				}
			}
			c.a = alpha;
			return c;
		}
	}

	[Serializable]
	public struct GradientColorKey
	{
		public Color color;
		public float time;

		public GradientColorKey(Color col, float time) { color = col; this.time = time; }
	}

	[Serializable]
	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;

		public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
	}
}
