/*
 * Passes each call straight to PlayerPrefs under the same key, so values are stored as given and
 * the default comes back when a key is absent.
 */
using UnityEngine;

// The game's saved settings, kept through PlayerPrefs.
public class SecurityPlayerPrefs
{
	public static void SetInt(string key, int value)
	{
		PlayerPrefs.SetInt(key, value);
	}

	public static int GetInt(string key, int defaultValue)
	{
		return PlayerPrefs.GetInt(key, defaultValue);
	}

	public static void SetString(string key, string value)
	{
		PlayerPrefs.SetString(key, value);
	}

	public static string GetString(string key, string defaultValue)
	{
		return PlayerPrefs.GetString(key, defaultValue);
	}

	public static void DeleteKey(string key)
	{
		PlayerPrefs.DeleteKey(key);
	}
}
