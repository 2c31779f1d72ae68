using UnityEngine;

/// <summary>
/// A scene-wide behaviour with one instance per T. Instance returns the registered instance, else
/// one found in the scene, else a new GameObject named after T carrying it; once the application is
/// quitting none is found or made, so teardown code cannot bring a destroyed singleton back.
/// </summary>
[SDKScript(NoMethods = true)]
public class Singleton<T> : HurtMonoBehavior where T : MonoBehaviour
{
	private static T _instance;

	public static T Instance
	{
		get
		{
			// A destroyed instance compares equal to null, so it is looked up again.
			if (_instance == null)
			{
				if (IsQuitting())
				{
					return null;
				}
				_instance = FindObjectOfType<T>();
				if (_instance == null)
				{
					// AddComponent runs Awake, which registers the new instance as well.
					_instance = new GameObject(typeof(T).Name).AddComponent<T>();
				}
			}
			return _instance;
		}
	}

	/// <summary>
	/// True when an instance exists; never makes one.
	/// </summary>
	public static bool HasInstance()
	{
		if (_instance == null && !IsQuitting())
		{
			_instance = FindObjectOfType<T>();
		}
		return _instance != null;
	}

	/// <summary>
	/// Quitting is one state of the whole application, so it is kept once for all singleton types.
	/// </summary>
	public static bool IsQuitting()
	{
		return SingletonQuitState.Quitting;
	}

	public virtual void Awake()
	{
		// The newest instance wins; a live singleton being awake means the application runs.
		_instance = this as T;
		SingletonQuitState.Quitting = false;
	}

	public virtual void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	private void OnApplicationQuit()
	{
		SingletonQuitState.Quitting = true;
	}
}

internal static class SingletonQuitState
{
	internal static bool Quitting;
}
