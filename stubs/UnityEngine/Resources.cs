// Stand-in for Unity's Resources and TextAsset: text assets read from the Resources folder, prefabs from the scene table; anything else is blank art.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] m_Bytes;

		public TextAsset() : this("") { }
		public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text); }
		internal TextAsset(byte[] bytes) { m_Bytes = bytes; }

		public string text { get { return Encoding.UTF8.GetString(m_Bytes); } }
		public byte[] bytes { get { return m_Bytes; } }
		public override string ToString() { return text; }
	}

	public sealed class Resources
	{
		internal static string s_Folder = "Resources";
		internal static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();

		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static Object Load(string path, Type systemTypeInstance)
		{
			Type type = systemTypeInstance;
			if (type == typeof(Object) || type == typeof(TextAsset))
			{
				TextAsset text = LoadText(path);
				if (text is not null || type == typeof(TextAsset))
					return text;
			}
			if (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
			{
				GameObject prefab = (GameObject)Cached(path, typeof(GameObject), () =>
				{
					// Unity's Resources.Load gives null for a path with no asset, but here an
					// unknown prefab path gives a new empty GameObject, and other asset types get
					// a fresh instance below.
					GameObject go = SceneManagement.SceneTable.Prefab(path) ?? new GameObject(Path.GetFileName(path), null, false, true);
					go.m_BlankArt = true;
					return go;
				});
				return typeof(Component).IsAssignableFrom(type) ? prefab.GetComponent(type) : prefab;
			}
			return Cached(path, type, () =>
			{
				Object asset = (Object)Activator.CreateInstance(type, true);
				asset.name = Path.GetFileName(path);
				return asset;
			});
		}

		static TextAsset LoadText(string path)
		{
			return (TextAsset)Cached(path, typeof(TextAsset), () =>
			{
				foreach (string ext in new[] { ".json", ".txt", ".bytes" })
				{
					string file = Path.Combine(s_Folder, path + ext);
					if (File.Exists(file))
						return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
				}
				return null;
			});
		}

		static Object Cached(string path, Type type, Func<Object> make)
		{
			string key = type.FullName + ":" + path;
			Object o;
			if (!s_Cache.TryGetValue(key, out o))
				s_Cache[key] = o = make();
			return o;
		}

		/// <summary>
		/// Frees nothing and keeps the load cache, unlike Unity, which unloads unreferenced assets;
		/// the operation comes back already done.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets()
		{
			AsyncOperation op = new AsyncOperation();
			op.progress = 1f;
			op.isDone = true;
			return op;
		}
	}
}
