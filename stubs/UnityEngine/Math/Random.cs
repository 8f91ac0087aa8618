// Stands in for Unity's UnityEngine.Random (seeded pseudo-random numbers, xorshift128).
using System;

namespace UnityEngine
{
	public static partial class Random
	{
		static uint s0, s1, s2, s3;
		static readonly object s_Lock = new object();

		static Random() { InitState(Environment.TickCount); }

		public static void InitState(int seed)
		{
			lock (s_Lock)
			{
				// seed the four words from the seed with a simple LCG, as xorshift needs a non-zero state
				uint s = (uint)seed;
				s0 = s;
				s1 = s0 * 1812433253u + 1u;
				s2 = s1 * 1812433253u + 1u;
				s3 = s2 * 1812433253u + 1u;
				if ((s0 | s1 | s2 | s3) == 0u) s3 = 1u;
			}
		}

		static uint NextUInt()
		{
			lock (s_Lock)
			{
				uint t = s0 ^ (s0 << 11);
				s0 = s1; s1 = s2; s2 = s3;
				s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
				return s3;
			}
		}

		// Uniform in [0, 1] inclusive.
		public static float value { get { return (NextUInt() & 0x7FFFFFu) / 8388607f; } }

		// min and max inclusive.
		public static float Range(float minInclusive, float maxInclusive)
		{
			float t = value;
			return minInclusive + (maxInclusive - minInclusive) * t;
		}

		// max exclusive (returns min when the range is empty).
		public static int Range(int minInclusive, int maxExclusive)
		{
			if (minInclusive == maxExclusive) return minInclusive;
			if (minInclusive > maxExclusive)
			{
				long spanDown = (long)minInclusive - maxExclusive;
				return (int)(minInclusive - (long)(NextUInt() % (ulong)spanDown));
			}
			long span = (long)maxExclusive - minInclusive;
			return (int)(minInclusive + (long)(NextUInt() % (ulong)span));
		}

		public static Vector3 insideUnitSphere
		{
			get
			{
				while (true)
				{
					Vector3 v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
					if (v.sqrMagnitude <= 1f) return v;
				}
			}
		}
	}
}
