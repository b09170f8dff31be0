// Stand-in for UnityEngine.Random: a seedable xorshift128 generator, seeded from the clock at each launch (Engine.Reset) as Unity's; InitState sets a seed.
using System;

namespace UnityEngine
{
	public static class Random
	{
		static uint s0, s1, s2, s3;

		static Random() { InitFromClock(); }

		internal static void InitFromClock() { InitState((int)DateTime.UtcNow.Ticks); }

		public static void InitState(int seed)
		{
			s0 = (uint)seed;
			s1 = s0 * 1812433253u + 1;
			s2 = s1 * 1812433253u + 1;
			s3 = s2 * 1812433253u + 1;
		}

		static uint Next()
		{
			uint t = s0 ^ (s0 << 11);
			s0 = s1; s1 = s2; s2 = s3;
			s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
			return s3;
		}

		// [0, 1] inclusive, as Unity's.
		public static float value => (Next() & 0x7FFFFF) / (float)0x7FFFFF;

		// Inclusive of both ends.
		public static float Range(float min, float max) => min + (max - min) * value;

		// Exclusive of max; min when they are equal; (max, min] when max < min.
		public static int Range(int min, int max)
		{
			if (min < max)
				return (int)(min + Next() % (uint)((long)max - min));
			if (min > max)
				return (int)(min - Next() % (uint)((long)min - max));
			return min;
		}

		public static Vector3 insideUnitSphere
		{
			get
			{
				Vector3 d = onUnitSphere;
				return d * (float)Math.Pow(value, 1.0 / 3.0);
			}
		}

		public static Vector3 onUnitSphere
		{
			get
			{
				float z = Range(-1f, 1f);
				float a = Range(0f, 2 * Mathf.PI);
				float r = (float)Math.Sqrt(1 - z * z);
				return new Vector3(r * (float)Math.Cos(a), r * (float)Math.Sin(a), z);
			}
		}
	}
}
