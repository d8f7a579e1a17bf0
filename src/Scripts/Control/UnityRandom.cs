using UnityEngine;

// UnityEngine.Random for the game's effects and data rolls; Seed starts a match's sequence.
public class UnityRandom
{
	public static float Range(float min, float max)
	{
		return Random.Range(min, max);
	}

	public static int Range(int min, int max)
	{
		return Random.Range(min, max);
	}

	public static void Seed(int seed)
	{
		Random.InitState(seed);
	}
}
