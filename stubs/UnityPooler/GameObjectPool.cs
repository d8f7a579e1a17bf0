// Stand-in for UnityPooler's GameObjectPool: a pool of inactive instances per prefab.
using System.Collections.Generic;
using UnityEngine;

namespace UnityPooler
{
	public static class GameObjectPool
	{
		static readonly Dictionary<GameObject, Stack<GameObject>> pools = new Dictionary<GameObject, Stack<GameObject>>();

		public static GameObject Get(this GameObject prefab, bool gameObjectActiveState = true)
		{
			Stack<GameObject> pool = Pool(prefab);
			GameObject obj = null;
			while (obj == null && pool.Count > 0)
				obj = pool.Pop();
			if (obj == null)
				obj = Create(prefab);
			obj.GetComponent<PoolableGameObject>().inPool = false;
			obj.SetActive(gameObjectActiveState);
			return obj;
		}

		public static void Release(this GameObject obj)
		{
			PoolableGameObject poolable = obj.GetComponent<PoolableGameObject>();
			if (poolable == null)
			{
				Object.Destroy(obj);
				return;
			}
			if (poolable.inPool)
				return;
			poolable.inPool = true;
			obj.SetActive(false);
			Pool(poolable.prefab).Push(obj);
		}

		public static void PopulatePool(this GameObject prefab, int amount)
		{
			for (int i = 0; i < amount; i++)
				Release(Create(prefab));
		}

		static GameObject Create(GameObject prefab)
		{
			GameObject obj = Object.Instantiate(prefab);
			PoolableGameObject poolable = obj.GetComponent<PoolableGameObject>();
			if (poolable == null)
				poolable = obj.AddComponent<PoolableGameObject>();
			poolable.prefab = prefab;
			poolable.inPool = false;
			PoolableGameObject.all.Add(poolable);
			return obj;
		}

		static Stack<GameObject> Pool(GameObject prefab)
		{
			Stack<GameObject> pool;
			if (!pools.TryGetValue(prefab, out pool))
				pools[prefab] = pool = new Stack<GameObject>();
			return pool;
		}
	}
}
