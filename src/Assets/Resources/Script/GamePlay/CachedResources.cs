using System.Collections.Generic;
using UnityEngine;

// Resources.Load that keeps what it loaded, by type and path.
public class CachedResources
{
	static Dictionary<string, Object> _cache = new Dictionary<string, Object>();

	public static T Load<T>(string path) where T : Object
	{
		string key = typeof(T) + ":" + path;
		Object loaded;
		if (!_cache.TryGetValue(key, out loaded) || loaded == null)
		{
			loaded = Resources.Load<T>(path);
			_cache[key] = loaded;
		}
		return (T)loaded;
	}
}
