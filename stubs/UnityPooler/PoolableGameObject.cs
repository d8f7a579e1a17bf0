// Stand-in for UnityPooler's PoolableGameObject: marks a pooled instance with the prefab it came from.
using System.Collections.Generic;
using UnityEngine;

namespace UnityPooler
{
	public class PoolableGameObject : MonoBehaviour
	{
		internal static readonly List<PoolableGameObject> all = new List<PoolableGameObject>();
		internal GameObject prefab;
		internal bool inPool;

		public static void ReleaseSceneAll()
		{
			all.RemoveAll(p => p == null);
			foreach (PoolableGameObject p in all.ToArray())
				if (!p.inPool)
					GameObjectPool.Release(p.gameObject);
		}
	}
}
