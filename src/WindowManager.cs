/*
 * Tracks the UI windows through static lists and also acts as a networked singleton for opening
 * windows remotely. InitializeWindows runs on non-headless builds only. It collects window prefabs
 * from RuntimeHurtDB, instantiates each one, records the prefab-to-instance mapping and calls
 * Initialise on the instance. RegisterWindow fills _allWindows, which GetWindow and the open RPC
 * search. OpenWindows is what the focus and close helpers inspect. OnReset destroys the instances
 * made from those prefabs and clears the mappings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using uLink;

public class WindowManager : Singleton<WindowManager>
{
	/// <summary>
	/// Cleared by Initialise when the runtime loads.
	/// </summary>
	public static List<ISimpleWindow> OpenWindows = new List<ISimpleWindow>();
	/// <summary>
	/// Prefabs waiting to be instantiated; emptied at the end of InitializeWindows.
	/// </summary>
	private static List<GameObject> _queuedInstantiateWindows = new List<GameObject>();
	/// <summary>
	/// Holds prefabs, not instances. OnReset maps them through _prefabResolution to find the
	/// instances to destroy.
	/// </summary>
	private static List<GameObject> _temporaryWindows = new List<GameObject>();

	private static List<ISimpleWindow> _allWindows = new List<ISimpleWindow>();

	/// <summary>
	/// Keys are prefabs and values are their instantiated copies.
	/// </summary>
	private static Dictionary<GameObject, GameObject> _prefabResolution = new Dictionary<GameObject, GameObject>();

	public static bool AnyWindowsFocused()
	{
		foreach (ISimpleWindow openWindow in OpenWindows)
		{
			if (openWindow.HasFocus())
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// A window counts as a "left" window when its type derives from InteractionWindowBase&lt;&gt;
	/// or ModalWindowBase&lt;&gt;.
	/// </summary>
	public static bool IsLeftWindowOpen()
	{
		for (int i = 0; i < OpenWindows.Count; i++)
		{
			Type checkType = OpenWindows[i].GetType();

			if (typeof(InteractionWindowBase<>).IsSubclassOfRawGeneric(checkType) || 
			    typeof(ModalWindowBase<>).IsSubclassOfRawGeneric(checkType))
			{
				return true;
			}
		}

		return false;
	}

	public static void CloseLeftWindow()
	{
		// Iterates backwards, and the bounds check guards against Close removing entries from
		// OpenWindows, possibly more than one, during the loop.
		for (int i = OpenWindows.Count - 1; i >= 0; i--)
		{
			if (i >= OpenWindows.Count)
			{
				continue;
			}

			Type checkType = OpenWindows[i].GetType();
			
			if (typeof(InteractionWindowBase<>).IsSubclassOfRawGeneric(checkType) || 
			    typeof(ModalWindowBase<>).IsSubclassOfRawGeneric(checkType))
			{
				OpenWindows[i].Close();
			}
		}
	}
	
	
	/// <summary>
	/// Runs when the runtime loads, so the static list does not keep entries from an earlier
	/// session.
	/// </summary>
	[RuntimeInitializeOnLoadMethod]
	public static void Initialise()
	{
		OpenWindows.Clear();
	}

	public static T GetWindow<T>(bool missingIsFine = false) where T : class, ISimpleWindow
	{
		return GetWindow(typeof(T), missingIsFine) as T;
	}

    /// <summary>
    /// Returns the first registered window whose type is windowType or derives from it, so asking
    /// for a base type such as SpawnWindowBase finds its subclass. missingIsFine only suppresses
    /// the error log; null is still returned.
    /// </summary>
    public static ISimpleWindow GetWindow(Type windowType, bool missingIsFine = false)
    {
        for (int i = 0; i < _allWindows.Count; i++)
        {
            ISimpleWindow window = _allWindows[i];
            Type type = window.GetType();

            if (windowType.IsAssignableFrom(type))
            {
                return window;
            }
        }
        
        if( missingIsFine == false)
        {
            Debug.LogError($"Failed to get SimpleWindow of type {windowType}");
        }

        return null;
    }
    
    /// <summary>
    /// A window already registered is rejected with a warning, so each appears once.
    /// </summary>
    public static void RegisterWindow(ISimpleWindow window)
    {
	    if (_allWindows.Contains(window))
	    {
		    Debug.LogWarning("Attempted to double register window "+window);
		    return;
	    }
	    _allWindows.Add(window);
    }

    public static void OnReset()
    {
        for( int i = 0; i < _temporaryWindows.Count; i++)
        {
            GameObject tW = _temporaryWindows[i];
            // Unity's bool conversion skips references to destroyed objects as well as nulls.
            if( tW == false)
            {
                continue;
            }

            GameObject resolution = null;
            
            if (_prefabResolution.TryGetValue(tW, out resolution) == false)
            {
                continue;
            }
            
            // Removed from _allWindows before destruction so GetWindow cannot return the destroyed
            // instance.
            ISimpleWindow window = resolution.GetComponentByInterface<ISimpleWindow>();
            _allWindows.Remove(window);
            Destroy(resolution);
        }

        // After this, ResolveWindowFromPrefab returns null until InitializeWindows runs again.
        _prefabResolution.Clear();
        _temporaryWindows.Clear();
    }

    public static GameObject ResolveWindowFromPrefab(GameObject window)
    {
	    GameObject output;
	    if( _prefabResolution.TryGetValue(window, out output) == false)
	    {
		    return null;
	    }
	    return output;
    }

    public static void RegisterPrefabResolution(GameObject prefab, GameObject instantiatedObject)
    {
        // A second call for the same prefab overwrites the earlier instance.
        _prefabResolution[prefab] = instantiatedObject;
    }

    /// <summary>
    /// This must run on the server. The client matches windowKey against each window's
    /// identifier key.
    /// </summary>
    public void OpenWindowRemote(uLink.NetworkPlayer player, string windowKey)
    {
	    if (!uLink.Network.isServer)
	    {
		    Debug.LogError("Cannot call this on a client!");
		    return;
	    }

	    // The RPC is addressed by method name, so this string must match OpenWindowRemoteClient.
	    this.RPC("OpenWindowRemoteClient", player, windowKey);
    }

    [RPC]
    private void OpenWindowRemoteClient(string windowKey)
    {
	    foreach (ISimpleWindow window in _allWindows)
	    {
		    // Opens only the first window whose key matches exactly.
		    if (windowKey == window.GetWindowIdentifierKey())
		    {
			    window.Open();
			    return;
		    }
	    }
	    
	    Debug.LogWarning("Server attempted to open window, couldn't find it: "+windowKey);
    }

    public void InitializeWindows()
    {
	    // Headless builds create no windows at all.
	    if (Singleton<GameManager>.Instance.HeadlessBuild == false)
	    {
		    // load all windows in at once, so we can resolve cross-references
		    List<ISimpleWindow> returnList = new List<ISimpleWindow>();
		    Singleton<RuntimeHurtDB>.Instance.GetOrderedGameObjectsWithComponent(returnList);

		    for (int i = 0; i < returnList.Count; i++)
		    {
			    if (returnList[i] == null)
			    {
				    continue;
			    }

			    GameObject windowObject = returnList[i].GetGameObject();

			    var windowComponent = returnList[i];

			    if (windowComponent != null)
			    {
				    _temporaryWindows.Add(windowObject);
				    _queuedInstantiateWindows.Add(windowObject);
			    }
			    else
			    {
				    Debug.LogError("Failed to find ISimpleWindow on " + windowObject.name, windowObject);
			    }
		    }

		    // Each instance's mapping is recorded before its Initialise runs, so
		    // ResolveWindowFromPrefab already finds it and every instance created earlier in this
		    // loop.
		    for (int i = 0; i < _queuedInstantiateWindows.Count; i++)
		    {
			    GameObject instantiated = Instantiate(_queuedInstantiateWindows[i]);

			    RegisterPrefabResolution(_queuedInstantiateWindows[i], instantiated);

			    instantiated.GetComponentByInterface<ISimpleWindow>().Initialise();
		    }

		    _queuedInstantiateWindows.Clear();
	    }
    }
    
    /// <summary>
    /// Closes every open window of type T, iterating backwards with the same guard as
    /// CloseLeftWindow against the list shrinking.
    /// </summary>
    public static void TryClose<T>() where T : ISimpleWindow
    {
	    for (int i = OpenWindows.Count - 1; i >= 0; i--)
	    {
		    if (i >= OpenWindows.Count)
		    {
			    continue;
		    }

		    if (OpenWindows[i] is T)
		    {
			    OpenWindows[i].Close();
		    }
	    }
    }
}
