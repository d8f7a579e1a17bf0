// Stand-in for Unity's UnityEngine.PlayerPrefs: keys kept in a JSON file under Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	/// <summary>
	/// Keys load lazily from a JSON file of type-tagged values in the data folder and are written
	/// back only by Save, which Player.Quit calls. Unity keeps them in a platform store such as the
	/// Windows registry instead.
	/// </summary>
	public sealed class PlayerPrefs
	{
		internal static Dictionary<string, object> s_Values;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }

		static Dictionary<string, object> Values
		{
			get
			{
				if (s_Values != null)
					return s_Values;
				s_Values = new Dictionary<string, object>();
				if (File.Exists(FilePath))
					foreach (JsonProperty p in JsonDocument.Parse(File.ReadAllText(FilePath)).RootElement.EnumerateObject())
					{
						JsonElement v = p.Value.GetProperty("v");
						string type = p.Value.GetProperty("t").GetString();
						s_Values[p.Name] = type == "int" ? v.GetInt32() : type == "float" ? (object)v.GetSingle() : v.GetString();
					}
				return s_Values;
			}
		}

		static T Get<T>(string key, T defaultValue)
		{
			object v;
			return Values.TryGetValue(key, out v) && v is T ? (T)v : defaultValue;
		}

		public static int GetInt(string key) { return Get(key, 0); }
		public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
		public static float GetFloat(string key) { return Get(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
		public static string GetString(string key) { return Get(key, ""); }
		public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }
		public static void SetInt(string key, int value) { Values[key] = value; }
		public static void SetFloat(string key, float value) { Values[key] = value; }
		public static void SetString(string key, string value) { Values[key] = value; }
		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { Values.Remove(key); }
		public static void DeleteAll() { Values.Clear(); }

		public static void Save()
		{
			Dictionary<string, object> file = new Dictionary<string, object>();
			foreach (KeyValuePair<string, object> kv in Values)
				file[kv.Key] = new Dictionary<string, object> { { "t", kv.Value is int ? "int" : kv.Value is float ? "float" : "string" }, { "v", kv.Value } };
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllText(FilePath, JsonSerializer.Serialize(file));
		}
	}
}
