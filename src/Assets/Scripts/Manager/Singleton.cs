/*
 * Instance finds or creates the object and runs Setup; Awake of a second object destroys that
 * object. Setup's _started flag makes DontDestroyOnLoad and OnInit run once per object.
 */
using UnityEngine;

// A manager that lives across scenes: the scene's object if one exists, else created on first use; OnInit runs once.
public class Singleton<T> : MonoBehaviour where T : Singleton<T>
{
	protected static T _instance;

	protected bool _initialized;

	private bool _started;

	public static T Instance
	{
		get
		{
			if (_instance == null)
			{
				T found = FindObjectOfType<T>();
				if (found == null)
				{
					found = new GameObject(typeof(T).Name).AddComponent<T>();
				}
				_instance = found;
				// AddComponent above has already run Awake and Setup, so this call returns at once
				// through _started.
				found.Setup();
			}
			return _instance;
		}
	}

	public static bool Initialized
	{
		get { return _instance != null && _instance._initialized; }
	}

	void Awake()
	{
		if (_instance != null && _instance != this)
		{
			Destroy(gameObject);
			return;
		}
		_instance = (T)this;
		Setup();
	}

	void Setup()
	{
		if (_started)
		{
			return;
		}
		_started = true;
		DontDestroyOnLoad(gameObject);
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
		// Only the registered object clears the handle and runs OnClose; a destroyed duplicate
		// does neither.
		if (ReferenceEquals(_instance, this))
		{
			_instance = null;
			OnClose();
		}
	}
}
