// Stands in for Unity's particle value types (ParticleSystem.MinMaxCurve, MinMaxGradient, Burst) and the particle enums.
namespace UnityEngine
{
	public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

	public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }

	public enum ParticleSystemGradientMode { Color = 0, Gradient = 1, TwoGradients = 2, TwoColors = 3, RandomColor = 4 }

	public enum ParticleSystemScalingMode { Hierarchy = 0, Local = 1, Shape = 2 }

	public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Mesh = 6, ConeVolume = 7, Circle = 10, SingleSidedEdge = 12, MeshRenderer = 13, SkinnedMeshRenderer = 14, BoxShell = 15, BoxEdge = 16, Donut = 17, Rectangle = 18, Sprite = 19, SpriteRenderer = 20 }

	public partial class ParticleSystem
	{
		public struct MinMaxCurve
		{
			public ParticleSystemCurveMode mode;
			public float constantMin;
			public float constantMax;
			public float curveMultiplier;
			public AnimationCurve curveMin;
			public AnimationCurve curveMax;

			public MinMaxCurve(float constant)
			{
				mode = ParticleSystemCurveMode.Constant;
				constantMin = 0f;
				constantMax = constant;
				curveMultiplier = 0f;
				curveMin = null;
				curveMax = null;
			}

			public MinMaxCurve(float min, float max)
			{
				mode = ParticleSystemCurveMode.TwoConstants;
				constantMin = min;
				constantMax = max;
				curveMultiplier = 0f;
				curveMin = null;
				curveMax = null;
			}

			public MinMaxCurve(float multiplier, AnimationCurve curve)
			{
				mode = ParticleSystemCurveMode.Curve;
				constantMin = 0f;
				constantMax = 0f;
				curveMultiplier = multiplier;
				curveMin = null;
				curveMax = curve;
			}

			public float constant { get { return constantMax; } set { constantMax = value; } }
			public AnimationCurve curve { get { return curveMax; } set { curveMax = value; } }

			public float Evaluate(float time) { return Evaluate(time, 1f); }

			public float Evaluate(float time, float lerpFactor)
			{
				switch (mode)
				{
					case ParticleSystemCurveMode.Constant: return constantMax;
					case ParticleSystemCurveMode.TwoConstants: return constantMin + (constantMax - constantMin) * lerpFactor;
					case ParticleSystemCurveMode.Curve: return curveMax != null ? curveMax.Evaluate(time) * curveMultiplier : 0f;
					default:
						float a = curveMin != null ? curveMin.Evaluate(time) : 0f;
						float b = curveMax != null ? curveMax.Evaluate(time) : 0f;
						return (a + (b - a) * lerpFactor) * curveMultiplier;
				}
			}

			public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
		}

		public struct MinMaxGradient
		{
			public ParticleSystemGradientMode mode;
			public Color colorMin;
			public Color colorMax;
			public Gradient gradientMin;
			public Gradient gradientMax;

			public MinMaxGradient(Color color)
			{
				mode = ParticleSystemGradientMode.Color;
				colorMin = default;
				colorMax = color;
				gradientMin = null;
				gradientMax = null;
			}

			public MinMaxGradient(Color min, Color max)
			{
				mode = ParticleSystemGradientMode.TwoColors;
				colorMin = min;
				colorMax = max;
				gradientMin = null;
				gradientMax = null;
			}

			public MinMaxGradient(Gradient gradient)
			{
				mode = ParticleSystemGradientMode.Gradient;
				colorMin = default;
				colorMax = default;
				gradientMin = null;
				gradientMax = gradient;
			}

			public Color color { get { return colorMax; } set { colorMax = value; } }
			public Gradient gradient { get { return gradientMax; } set { gradientMax = value; } }

			public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
			public static implicit operator MinMaxGradient(Gradient gradient) { return new MinMaxGradient(gradient); }
		}

		public struct Burst
		{
			public float time;
			public MinMaxCurve count;
			public float probability;

			public Burst(float time, short count) : this(time, new MinMaxCurve(count)) { }

			public Burst(float time, MinMaxCurve count)
			{
				this.time = time;
				this.count = count;
				probability = 1f;
			}
		}
	}
}
