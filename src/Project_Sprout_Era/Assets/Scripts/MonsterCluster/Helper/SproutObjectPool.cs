/*
 * Scene singleton over UnityPooler's GameObjectPool. Init prewarms a pool for each prefab in
 * objectsToPreload, and the static Get and Release forward to the instance, returning null or
 * doing nothing when no instance exists.
 */
using UnityEngine;
using UnityPooler;

public class SproutObjectPool : SceneSingleton<SproutObjectPool>
{
	/// <summary>
	/// These are indexes into objectsToPreload, so the matching prefabs must sit at positions 0 and
	/// 1 in that array.
	/// </summary>
	public const int FLYING_GEM = 0;
	public const int FLYING_HP = 1;
        
    public GameObject[] objectsToPreload = new GameObject[] { };
    /// <summary>
    /// Init reads this in parallel with objectsToPreload, so it needs an entry for every prefab.
    /// </summary>
    public int[] objectsToPreloadTimes = new int[] { };

    public bool hideObjectsInHierarchy = false;

    public static GameObject Get(int type)
    {
        if (_instance == null)
        {
            return null;
        }

        return _instance.GetObj(type);
    }
    public static GameObject Get(string resourcePath)
    {
        if (_instance == null)
        {
            return null;
        }

        return _instance.GetObj(resourcePath);
    }

    public static void Release(GameObject pooledObj)
    {
        if (_instance == null)
        {
            return;
        }

        if (pooledObj != null)
        {
            _instance.ReleaseObj(pooledObj);
        }
    }

    public void Init()
    {
        for (int i = 0; i < objectsToPreload.Length; i++)
        {
            GameObjectPool.PopulatePool(objectsToPreload[i], objectsToPreloadTimes[i]);
        }
    }      

    GameObject GetObj(int type)
    {
        return GameObjectPool.Get(objectsToPreload[type]);
    }    

    GameObject GetObj(string resourcePath)
    {
        // Loads the prefab from Resources on every call before asking the pool for an instance.
        return GameObjectPool.Get(Resources.Load<GameObject>(resourcePath));
    }

    void ReleaseObj(GameObject pooledObj)
    {
        GameObjectPool.Release(pooledObj);
    }
}
