// Stands in for Procedural Noise's PerlinNoise (ProceduralNoiseProject): seeded 1D gradient (Perlin) noise, real math.
using System;

namespace ProceduralNoiseProject
{
	public class PerlinNoise
	{
		readonly int[] perm = new int[512];
		readonly float[] gradients = new float[256];

		public float Frequency { get; set; }
		public float Amplitude { get; set; }

		public PerlinNoise(int seed, float frequency, float amplitude = 1f)
		{
			Frequency = frequency;
			Amplitude = amplitude;
			Random rnd = new Random(seed);
			int[] p = new int[256];
			for (int i = 0; i < 256; i++)
			{
				p[i] = i;
				gradients[i] = (float)(rnd.NextDouble() * 2.0 - 1.0);
			}
			for (int i = 255; i > 0; i--)
			{
				int j = rnd.Next(i + 1);
				int t = p[i]; p[i] = p[j]; p[j] = t;
			}
			for (int i = 0; i < 512; i++)
				perm[i] = p[i & 255];
		}

		/// <summary>Noise at x (scaled by Frequency), in about -Amplitude..Amplitude; 0 at whole numbers of the scaled x.</summary>
		public float Sample1D(float x)
		{
			x *= Frequency;
			int xi = (int)Math.Floor(x);
			float xf = x - xi;
			float g0 = gradients[perm[xi & 255]];
			float g1 = gradients[perm[(xi + 1) & 255]];
			float n0 = g0 * xf;
			float n1 = g1 * (xf - 1f);
			float u = xf * xf * xf * (xf * (xf * 6f - 15f) + 10f);
			return (n0 + (n1 - n0) * u) * 2f * Amplitude;
		}
	}
}
