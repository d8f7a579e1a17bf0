// Stand-in for Unity's AssetBundleManager sample: the game's "boards" bundle is read from Resources/Data/Boards.
using System;
using System.Collections;
using UnityEngine;

namespace AssetBundles
{
	public class AssetBundleManager
	{
		public static AssetBundleLoadAssetOperation LoadAssetAsync(string assetBundleName, string assetName, Type type)
		{
			// Ignores assetBundleName and loads at once; the sample loads asynchronously from that
			// bundle.
			return new AssetBundleLoadAssetOperation(Resources.Load("Data/Boards/" + assetName, type));
		}
	}

	public class AssetBundleLoadAssetOperation : IEnumerator
	{
		readonly UnityEngine.Object asset;

		public AssetBundleLoadAssetOperation(UnityEngine.Object asset)
		{
			this.asset = asset;
		}

		public object Current { get { return null; } }

		public bool MoveNext()
		{
			return false;
		}

		public void Reset()
		{
		}

		public T GetAsset<T>() where T : UnityEngine.Object
		{
			return asset as T;
		}
	}
}
