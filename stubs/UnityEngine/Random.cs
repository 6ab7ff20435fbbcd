// Stand-in for the Unity engine (UnityEngine): Random, the engine's seeded random numbers.
namespace UnityEngine
{
	public sealed class Random
	{
		static System.Random s_Rng = new System.Random(System.Environment.TickCount);

		public static int seed
		{
			// Here the seed can only be set; Unity's Random.seed can also be read.
			set
			{
				s_Rng = new System.Random(value);
			}
		}

		// In [0, 1], both ends included.
		public static float value
		{
			get { return (float)(s_Rng.Next(0, 16777217) / 16777216.0); }
		}

		// In [min, max].
		public static float Range(float min, float max)
		{
			return min + (max - min) * value;
		}

		// In [min, max); min when max <= min.
		public static int Range(int min, int max)
		{
			if (max <= min)
			{
				return min;
			}
			return s_Rng.Next(min, max);
		}

		public static Vector2 insideUnitCircle
		{
			get
			{
				double angle = s_Rng.NextDouble() * System.Math.PI * 2.0;
				double r = System.Math.Sqrt(s_Rng.NextDouble());
				return new Vector2((float)(System.Math.Cos(angle) * r), (float)(System.Math.Sin(angle) * r));
			}
		}

		public static Vector3 onUnitSphere
		{
			get
			{
				double z = s_Rng.NextDouble() * 2.0 - 1.0;
				double angle = s_Rng.NextDouble() * System.Math.PI * 2.0;
				double r = System.Math.Sqrt(1.0 - z * z);
				return new Vector3((float)(System.Math.Cos(angle) * r), (float)(System.Math.Sin(angle) * r), (float)z);
			}
		}

		public static Vector3 insideUnitSphere
		{
			get { return onUnitSphere * (float)System.Math.Pow(s_Rng.NextDouble(), 1.0 / 3.0); }
		}

		public static Quaternion rotation
		{
			get
			{
				// uniform over rotations (Shoemake)
				double u1 = s_Rng.NextDouble(), u2 = s_Rng.NextDouble() * System.Math.PI * 2.0, u3 = s_Rng.NextDouble() * System.Math.PI * 2.0;
				double a = System.Math.Sqrt(1.0 - u1), b = System.Math.Sqrt(u1);
				return new Quaternion((float)(a * System.Math.Sin(u2)), (float)(a * System.Math.Cos(u2)), (float)(b * System.Math.Sin(u3)), (float)(b * System.Math.Cos(u3)));
			}
		}
	}
}
