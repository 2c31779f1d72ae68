/*
 * Builds and owns the lookup tables and object pools for networked prefabs. InitializePools walks
 * NetworkPrefabObjects and gives each entry a 1-based identifier and a
 * NetworkInstantiateConfigInternal holding Server, Owner and Proxy pool configs. It then pre-fills
 * either the server or the proxy pools. CreateInstance and DestroyInstance move HNetworkView
 * instances in and out of a pool's stack, or instantiate and destroy them outright when the config
 * isn't pooled. InstantiateObject passes spawn data through the static
 * _pendingInstantiateInitialData so that ViewAwakeHook can apply it while Object.Instantiate is
 * still running.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Contains a list of instantiate configs, which provide data for each network prefab: 
/// some data relevant to the server side, like whether it should be in the client's initial state, and the network group, 
/// and some relevant to the client, like whether the prefab should be pooled or not, and if it should be in the default 
/// group
/// </summary>
public class NetworkObjectPool : Singleton<NetworkObjectPool>
{
    /// <summary>
    /// Index i of this list becomes identifier i + 1 in InitializePools. Null entries are skipped
    /// but still use up their index, so later identifiers don't shift.
    /// </summary>
    public List<NetworkInstantiateConfig> NetworkPrefabObjects = new List<NetworkInstantiateConfig>();

    /// <summary>
    /// When true, GetPrefabPoolConfig treats every request as unpooled, so instances are always
    /// created and destroyed outright.
    /// </summary>
    public bool DisablePooling = false;

    /// <summary>
    /// Special override to pass the data required for a creation through from CreateInstance to SetData
    /// Don't think this can ever be called in a nested way
    /// If this value is set, HNetworkView will take control of SetData being called
    /// </summary>
    private static InstanceInitialData? _pendingInstantiateInitialData;

    #region Private fields
    /// <summary>
    /// Keyed by the 1-based identifier from InitializePools; 0 is never a key.
    /// </summary>
    private readonly Dictionary<ushort, NetworkInstantiateConfigInternal> _identifierLookup =
        new Dictionary<ushort, NetworkInstantiateConfigInternal>();

    /// <summary>
    /// Keyed by the lower-cased prefab name, so lookups ignore case. If two prefabs lower-case to
    /// the same name, the later one overwrites the earlier.
    /// </summary>
    private readonly Dictionary<string, NetworkInstantiateConfigInternal> _configCache =
        new Dictionary<string, NetworkInstantiateConfigInternal>();

    /// <summary>
    /// Keyed by the config asset itself, for callers that hold the NetworkInstantiateConfig
    /// reference.
    /// </summary>
    private readonly Dictionary<NetworkInstantiateConfig, NetworkInstantiateConfigInternal> _concreteLookup =
        new Dictionary<NetworkInstantiateConfig, NetworkInstantiateConfigInternal>();

    /// <summary>
    /// Keyed by HNetworkView prefab, so several instantiate configs that resolve to the same view
    /// share one pool.
    /// </summary>
    private readonly Dictionary<HNetworkView, PooledNetworkObjectConfig> _objectPools =
        new Dictionary<HNetworkView, PooledNetworkObjectConfig>();

    /// <summary>
    /// Memo for ToLower so that repeated name lookups don't allocate a new lower-cased string each
    /// time.
    /// </summary>
    private readonly Dictionary<string, string> _lowerCaseMap = new Dictionary<string, string>();

    #endregion

    #region Public methods
    /// <summary>
    /// Logs an error and returns null for an id that InitializePools didn't register, including 0.
    /// </summary>
    public NetworkInstantiateConfigInternal GetPrefabConfig(ushort id)
    {
        NetworkInstantiateConfigInternal value;
        if (!_identifierLookup.TryGetValue(id, out value))
        {
            Debug.LogError("Unknown object ID specified " + id);
            return null;
        }

        return value;
    }

    public NetworkInstantiateConfigInternal GetPrefabConfig(NetworkInstantiateConfig serverPrefab)
    {
        if (serverPrefab == null)
        {
            Debug.LogError("ServerPrefab was null!");
            return null;
        }

        NetworkInstantiateConfigInternal value;
        if (!_concreteLookup.TryGetValue(serverPrefab, out value))
        {
            Debug.LogError("Unknown object name specified " + serverPrefab.name);
            return null;
        }

        return value;
    }

    /// <summary>
    /// Unlike the other overloads, a miss here returns null silently without logging.
    /// </summary>
    public NetworkInstantiateConfigInternal GetPrefabConfig(string prefabName)
    {
        NetworkInstantiateConfigInternal value;
        if (!_configCache.TryGetValue(ToLower(prefabName), out value))
        {
            return null;
        }

        return value;
    }

    /// <summary>
    /// Sends OnNetDestroy before the view is pooled or destroyed. Receivers still see it active and
    /// in place.
    /// </summary>
    public void DestroyInstance(HNetworkView view)
    {
        view.SendMessage("OnNetDestroy", SendMessageOptions.DontRequireReceiver);
        DestroyInstance(view.SourceConfig, view);
    }

    public void InitializePools(bool forServer)
    {
        // Every table is cleared first, so calling this again rebuilds from the current list
        // rather than adding to it.
        _configCache.Clear();
        _identifierLookup.Clear();
        _concreteLookup.Clear();
        _objectPools.Clear();
        _lowerCaseMap.Clear();

        ushort identifier = 0;
        for (identifier = 0; identifier < NetworkPrefabObjects.Count; identifier++)
        {
            var prefab = NetworkPrefabObjects[identifier];
            if (prefab == null)
            {
                Debug.LogWarning("Null network prefab in list");
                continue;
            }

            // Ids start at 1: the entry at index 0 gets identifier 1. A null return from
            // BuildConfig simply leaves that id unregistered.
            BuildConfig(prefab.name, prefab, (ushort)(identifier + 1));
        }

        // Only one side is pre-filled. The server fills Server pools and clients fill Proxy pools;
        // Owner pools are never expanded here, and ExpandPool ignores unpooled configs.
        foreach (var pair in _configCache)
        {
            if (forServer)
            {
                ExpandPool(pair.Value.Server);
            }
            else
            {
                ExpandPool(pair.Value.Proxy);
            }
        }
    }

    /// <summary>
    /// Clears each pool's stack and container; entries in _objectPools are kept.
    /// </summary>
    public void DestroyAllPools()
    {
        foreach (var item in _objectPools)
        {
            DestroyPool(item.Value);
        }
    }
    #endregion

    #region Private methods
    private NetworkInstantiateConfigInternal BuildConfig(string prefabName, NetworkInstantiateConfig newConfig,
        ushort identifier)
    {
        if (newConfig == null)
        {
            Debug.LogError("This shouldn't happen...");
            return null;
        }

        // This does editor checks that need to run server side, so don't skip it on the server if something went wrong.
        if (!newConfig.SetupNetworkViewForPrefab())
        {
            Debug.LogWarning("Excluding prefab " + prefabName +
                " for lack of HNetworkView script attached or old uLinkNetworkView script");
            return null;
        }

        var hnView = newConfig.GetComponent<HNetworkView>();

        // The name is lower-cased before being used as the _configCache key, matching the lookup
        // in GetPrefabConfig(string).
        prefabName = ToLower(prefabName);
        var newInstantiateConfigInternal = new NetworkInstantiateConfigInternal();
        newInstantiateConfigInternal.Server = GetPrefabPoolConfig(hnView, 
            newConfig.PoolServer, newConfig.InitialPoolServer, prefabName);

        // Owner pools are requested with pooling off and size 0. They only share or create a pool
        // config, and never turn pooling on or raise its size.
        newInstantiateConfigInternal.Owner = GetPrefabPoolConfig(
            newConfig.OwnerObject == null ? hnView : newConfig.OwnerObject.GetComponent<HNetworkView>(), false, 0, prefabName);
        
        // With no separate ProxyObject, the proxy falls back to the main view. It then shares the
        // server's PooledNetworkObjectConfig and takes the larger of the two initial sizes.
        newInstantiateConfigInternal.Proxy = GetPrefabPoolConfig(
            newConfig.ProxyObject == null ? hnView : newConfig.ProxyObject.GetComponent<HNetworkView>(), 
            newConfig.PoolProxy, newConfig.InitialPoolClient, prefabName);
        newInstantiateConfigInternal.AddToDefaultGroup = newConfig.AddToDefaultGroup;
        newInstantiateConfigInternal.RequiresInstantSpawn = newConfig.RequiresInstantSpawn;
        newInstantiateConfigInternal.Identifier = identifier;
        newInstantiateConfigInternal.SpawnPriority = newConfig.SpawnPriority;

        // RPC IDs need to be calculated after we make sure we have all the HNetworkViews defined
        newInstantiateConfigInternal.AssignRPCIDs();

        // All three lookups point at the same NetworkInstantiateConfigInternal, so a change
        // through one is seen through the others.
        _concreteLookup[newConfig] = newInstantiateConfigInternal;
        _identifierLookup[identifier] = newInstantiateConfigInternal;
        _configCache[prefabName] = newInstantiateConfigInternal;
        return newInstantiateConfigInternal;
    }


    /// <summary>
    /// Returns the shared pool config for a view, creating it on first request. Later requests can
    /// only widen it: pooling is turned on if any request pools, and InitialPool takes the maximum.
    /// </summary>
    private PooledNetworkObjectConfig GetPrefabPoolConfig(HNetworkView prefab, bool isPooled, int initialPool,
        string original = "")
    {
        if (prefab == null)
        {
            Debug.LogError("No HNetworkView on prefab in networkConfig " + original);
            return null;
        }

        isPooled = isPooled && !DisablePooling;

        PooledNetworkObjectConfig prefabPool;
        // Creation happens once per view. FillRPCCache runs by reflection only on that first
        // request, and its result is reused for every config that shares the view.
        if (!_objectPools.TryGetValue(prefab, out prefabPool))
        {
            prefabPool = new PooledNetworkObjectConfig
            {
                Prefab = prefab,
                IsPooled = isPooled,
                InitialPool = initialPool,
            };
            prefabPool.FillRPCCache();
            _objectPools[prefab] = prefabPool;

            // This is used on the client to look up the correct pool for a prefab
            prefab.SourceConfig = prefabPool;
        }

        // Pooling is never switched back off. A later unpooled request for the same view leaves
        // IsPooled true.
        if (isPooled)
        {
            prefabPool.IsPooled = true;
        }

        // Example: requests with initial sizes 2, then 5, then 0 leave InitialPool at 5.
        prefabPool.InitialPool = Mathf.Max(prefabPool.InitialPool, initialPool);

        return prefabPool;
    }

    /// <summary>
    /// Returns an instance, either from the pool or otherwise.
    /// Handles instantiation when the pool is empty
    /// </summary>
    /// <returns>Instance from pool</returns>
    public HNetworkView CreateInstance(PooledNetworkObjectConfig config, InstanceInitialData initialData)
    {
        HNetworkView instance;

        // Never going to be pooled
        if (!config.IsPooled)
        {
            // Unpooled instances are returned straight from Instantiate without the
            // SetActive(true) call used on the pooled path.
            instance = InstantiateObject(config, true, initialData);
            return instance;
        }

        // Pool.Count being 0 means every pre-made instance is in use, so a fresh one is built
        // instead of failing.
        if (config.Pool.Count > 0)
        {
            instance = config.Pool.Pop();
            // Takes the instance out of the pool's GroupContainer so it sits at the scene root
            // like a freshly instantiated object.
            instance.transform.SetParent(null);
            instance.SetData(initialData);
        }
        else
        {
            instance = InstantiateObject(config, true, initialData);
        }

        SetActive(instance, true);
        return instance;
    }

    /// <summary>
    /// Fills the instance's outgoing RPC tables from the other roles in its group and its incoming
    /// tables from its own config. A server-side instance sends to owners and proxies; a
    /// client-side instance sends to the server.
    /// </summary>
    private static void InitRPCCache(PooledNetworkObjectConfig config, HNetworkView instance)
    {
        // This compares references: the config counts as server only if it is the very object
        // stored as GroupConfig.Server.
        if (config.GroupConfig.Server == config)
        {
            // We are server
            config.GroupConfig.Owner.InitializeRPCCacheForInstance(instance, true);
            config.GroupConfig.Proxy.InitializeRPCCacheForInstance(instance, true);
        }
        else
        {
            config.GroupConfig.Server.InitializeRPCCacheForInstance(instance, true);
        }

        config.InitializeRPCCacheForInstance(instance, false);
    }

    /// <summary>
    /// Pooled instances are deactivated and parented under the pool's container before being
    /// pushed, so CreateInstance can pop them again. Unpooled ones are destroyed.
    /// </summary>
    private void DestroyInstance(PooledNetworkObjectConfig config, HNetworkView instance)
    {
        if (!config.IsPooled)
        {
            Destroy(instance.gameObject);
            return;
        }

        SetActive(instance, false);
        instance.transform.SetParent(config.GroupContainer);
        config.Pool.Push(instance);
    }

    /// <summary>
    /// Tops the pool up to count; the default of -1 means InitialPool. Example: with 3 instances
    /// already in the pool and InitialPool 5, only 2 new ones are made. A pool that already holds
    /// more than count is left alone.
    /// </summary>
    public void ExpandPool(PooledNetworkObjectConfig config, int count = -1)
    {
        if (config == null || !config.IsPooled)
        {
            return;
        }

        // The container is created lazily under this object, named after the prefab, to parent
        // idle instances.
        if (config.GroupContainer == null)
        {
            config.GroupContainer = new GameObject(config.Prefab.name + " Pool").transform;
            config.GroupContainer.transform.parent = transform;
        }


        if (count == -1)
        {
            count = config.InitialPool;
        }

        // The prefab is deactivated before cloning, so each clone starts inactive. The prefab
        // itself stays inactive after the loop.
        config.Prefab.gameObject.SetActive(false);
        for (var i = config.Pool.Count; i < count; i++)
        {
            var instance = InstantiateObject(config, false, new InstanceInitialData(0));
            config.Pool.Push(instance);
        }
    }

    /// <summary>
    /// forUseNow false marks the instance as pool stock: it is deactivated and parented to the pool
    /// container. Either way, RPC tables are filled before it is returned.
    /// </summary>
    private static HNetworkView InstantiateObject(PooledNetworkObjectConfig config, bool forUseNow,
        InstanceInitialData initialData)
    {
        // While this static is set, ViewAwakeHook applies the spawn data to any view that calls it
        // during Instantiate. It is cleared right afterwards so that later views aren't affected.
        _pendingInstantiateInitialData = initialData;
        var instance = (HNetworkView)Object.Instantiate(config.Prefab, initialData.InitialPosition,
            initialData.InitialRotation);

        _pendingInstantiateInitialData = null;
        // SetData runs again after Instantiate, so the data is applied even when no hook ran
        // during instantiation.
        instance.SetData(initialData);

        if (!forUseNow)
        {
            SetActive(instance, false);

            instance.transform.SetParent(config.GroupContainer);
        }

        InitRPCCache(config, instance);

        return instance;
    }

    public void DestroyPool(PooledNetworkObjectConfig config)
    {
        // Without an HNetworkManager instance, nothing is cleared.
        if (!HNetworkManager.HasInstance())
        {
            return;
        }

        // Only stack references are dropped here. Idle instances are removed by destroying the
        // container they are parented to, while instances handed out by CreateInstance were
        // unparented and survive.
        config.Pool.Clear();
        if (config.GroupContainer != null)
        {
            Destroy(config.GroupContainer.gameObject);
            config.GroupContainer = null;
        }
    }

    /// <summary>
    /// Caches each input's lower-case form in _lowerCaseMap, so repeated names cost one dictionary
    /// lookup.
    /// </summary>
    private string ToLower(string value)
    {
        string lower;
        if (!_lowerCaseMap.TryGetValue(value, out lower))
        {
            lower = value.ToLower();
            _lowerCaseMap[value] = lower;
        }

        return lower;
    }

    /// <seealso cref="GameObject.SetActive" />
    private static void SetActive(HNetworkView instance, bool value)
    {
        instance.gameObject.SetActive(value);
    }

    public void VerifyIntegrity()
    {
        // Iterates from the end so that RemoveAt doesn't shift entries not yet visited.
        for (var i = NetworkPrefabObjects.Count - 1; i >= 0; i--)
        {
            if (NetworkPrefabObjects[i] == null || NetworkPrefabObjects[i].Equals(null))
            {
                NetworkPrefabObjects.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Calls StripPrefabForServer on each config's main object and on its proxy and owner objects
    /// when they are set. Null list entries are logged and skipped.
    /// </summary>
    public void StripProxies()
    {
        for (int i = 0; i < NetworkPrefabObjects.Count; i++)
        {
            if (NetworkPrefabObjects[i] == null)
            {
                Debug.LogWarningFormat("Network prefab object @ index {0} was null during StripProxies(), skipping...", i.ToString());
                continue;
            }
            NetworkPrefabObjects[i].gameObject.StripPrefabForServer(false);
            if (NetworkPrefabObjects[i].ProxyObject)
            {
                NetworkPrefabObjects[i].ProxyObject.StripPrefabForServer(false);
            }
            if (NetworkPrefabObjects[i].OwnerObject)
            {
                NetworkPrefabObjects[i].OwnerObject.StripPrefabForServer(false);
            }

        }
    }

    /// <summary>
    /// Only has an effect while InstantiateObject has _pendingInstantiateInitialData set; at other
    /// times it does nothing.
    /// </summary>
    public void ViewAwakeHook(HNetworkView view)
    {
        if (_pendingInstantiateInitialData != null)
        {
            view.SetData(_pendingInstantiateInitialData.Value);
        }
    }
    #endregion

    /// <summary>
    /// Returns the live dictionary, so changes made by the caller affect the pool manager.
    /// </summary>
    internal Dictionary<HNetworkView, PooledNetworkObjectConfig> GetPools()
    {
        return _objectPools;
    }

    /// <summary>
    /// Gives a view created outside the pool the SourceConfig and RPC tables of its prefab's pool.
    /// The prefab must already be in _objectPools from InitializePools.
    /// </summary>
    internal void SetupManualInstanceWithRPCCache(HNetworkView newView, HNetworkView prefab)
    {
        PooledNetworkObjectConfig sourceConfig;
        if (!_objectPools.TryGetValue(prefab, out sourceConfig))
        {
            Debug.LogError("Couldn't find pool config for manual view, must have instantiate config on it so it gets picked up by pool manager");
            return;
        }

        newView.SourceConfig = sourceConfig;
        
        InitRPCCache(sourceConfig, newView);
    }

    /// <summary>
    /// Logs each identifier with its server prefab name, then the RPCID and method name of each
    /// proxy-side binding.
    /// </summary>
    public void DumpData()
    {
        foreach (var pair in _identifierLookup)
        {
            var config = pair.Value;
            Debug.Log(config.Identifier + ": " + config.Server.Prefab.name);

            foreach (var rpc in config.Proxy.RPCBindingCache)
            {
                Debug.Log("  " + rpc.RPCID + " : " + rpc.MethodName);
            }
        }
    }
}
