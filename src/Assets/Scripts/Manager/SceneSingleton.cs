using UnityEngine;

// A component of one scene: Instance is that scene's object (null when the scene has none).
public class SceneSingleton<T> : MonoBehaviour where T : SceneSingleton<T>
{
	protected static T _instance;

	public static T Instance
	{
		get { return _instance; }
	}

	void Awake()
	{
		_instance = (T)this;
		OnInit();
	}

	protected virtual void OnInit()
	{
	}

	protected virtual void OnClose()
	{
	}

	protected virtual void OnDestroy()
	{
		if (ReferenceEquals(_instance, this))
		{
			_instance = null;
		}
		OnClose();
	}

	public virtual void Reload()
	{
	}
}
