using System;
using System.Collections.Generic;
using UnityEngine;

// Small helpers: child instantiation, platform, guest id, shuffling, logging.
public static class Util
{
	public static GameObject AddChild(this GameObject parent, GameObject prefab)
	{
		GameObject go = UnityEngine.Object.Instantiate(prefab, parent.transform);
		go.layer = parent.layer;
		return go;
	}

	public static bool IsMobilePlatform()
	{
		return Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;
	}

	// A new guest account id: each install gets its own (the caller saves it).
	public static string GetGuestID()
	{
		return Guid.NewGuid().ToString("N");
	}

	public static void Shuffle<T>(List<T> list)
	{
		for (int i = list.Count - 1; i > 0; i--)
		{
			int j = UnityEngine.Random.Range(0, i + 1);
			T temp = list[i];
			list[i] = list[j];
			list[j] = temp;
		}
	}

	public static string Vector3ToString(Vector3[] points)
	{
		return string.Join(", ", Array.ConvertAll(points, p => p.ToString()));
	}
}
