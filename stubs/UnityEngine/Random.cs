// Stand-in for Unity's UnityEngine.Random: Range (int: max exclusive, float: max inclusive), value and InitState.
namespace UnityEngine
{
	public sealed class Random
	{
		static System.Random rng = new System.Random();

		public static void InitState(int seed) { rng = new System.Random(seed); }

		// In [0, 1], both ends included.
		public static float value { get { return (float)(rng.Next(0x1000000 + 1) / (double)0x1000000); } }

		public static float Range(float min, float max) { return min + (max - min) * value; }

		public static int Range(int min, int max)
		{
			if (min == max)
				return min;
			return min < max ? rng.Next(min, max) : max + 1 + rng.Next(0, min - max);
		}
	}
}
