/*
 * Holds one pool per HNetworkView prefab: a stack of idle instances, sizing flags, and
 * reflection-built RPC bindings. FillRPCCache scans the prefab's MonoBehaviours, and the children
 * listed by NestedNetworkViews, for RPC-attributed methods. InitializeRPCCacheForInstance then
 * copies those bindings into an instance's RPC tables, matching by component index. LogRPCCall
 * accumulates per-RPC call counts and sizes in NetworkProfilerData.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using uLink;

public class PooledNetworkObjectConfig
{
    #region Public Fields
    public List<RPCBinding> RPCBindingCache = new List<RPCBinding>();

    public Dictionary<int, HNetworkProfilerRow> NetworkProfilerData =
        new Dictionary<int, HNetworkProfilerRow>();

    /// <summary>
    /// Stays null unless the prefab has NestedNetworkViews. Entry i holds the bindings for
    /// ChildObjects[i].
    /// </summary>
    public List<List<RPCBinding>> NestedRPCBindingCache;
    /// <summary>
    /// Points back to the group that holds this config as its Server, Owner or Proxy. InitRPCCache
    /// in NetworkObjectPool relies on it.
    /// </summary>
    public NetworkInstantiateConfigInternal GroupConfig;
    public HNetworkView Prefab;
    public bool IsPooled;
    public int InitialPool;
    public readonly Stack<HNetworkView> Pool;
    #endregion

    public class RPCBinding
    {
        public MethodParameterReader ParamReader;
        public string MethodName;
        public MethodInfo MethodInfo;
        public int ComponentIndex;
        public int RPCID;
    }

    public class HNetworkProfilerRow
    {
        public int CallAccumulator;
        public float DataAccumulator;
        public float MaxCallSize;
        public float MinCallSize;
        public string MethodName;
        public string ObjectName;

        /// <summary>
        /// Max and min start at the opposite extremes, so the first size logged afterwards replaces
        /// both.
        /// </summary>
        internal void ResetFrame()
        {
            CallAccumulator = 0;
            DataAccumulator = 0;
            MaxCallSize = float.MinValue;
            MinCallSize = float.MaxValue;
        }
    }

    public Transform GroupContainer;

    public PooledNetworkObjectConfig()
    {
        Pool = new Stack<HNetworkView>();
    }

    #region Public methods
    public void LogRPCCall(int rpcId, string methodName, string objectName, float size)
    {
        HNetworkProfilerRow row;

        // A new row stores the method and object names passed on that first call; later calls for
        // the same rpcId don't update them.
        if (!NetworkProfilerData.TryGetValue(rpcId, out row))
        {
            row = new HNetworkProfilerRow();
            row.MethodName = methodName;
            row.ObjectName = objectName;

            NetworkProfilerData[rpcId] = row;
        }

        row.MaxCallSize = Mathf.Max(row.MaxCallSize, size);
        row.MinCallSize = Mathf.Min(row.MinCallSize, size);
        row.CallAccumulator++;
        row.DataAccumulator += size;
    }

    public void FillRPCCache()
    {
        GetRPCBindingCache(Prefab.gameObject, RPCBindingCache);
        var nestedViews = Prefab.GetComponent<NestedNetworkViews>();
        if (nestedViews == null)
        {
            return;
        }

        // Bindings are built per child in ChildObjects order. InitializeRPCCacheForInstance pairs
        // them with ChildViews by the same index.
        NestedRPCBindingCache = new List<List<RPCBinding>>(nestedViews.ChildObjects.Length);
        foreach (var child in nestedViews.ChildObjects)
        {
            var childBindings = new List<RPCBinding>();
            GetRPCBindingCache(child, childBindings);
            NestedRPCBindingCache.Add(childBindings);
        }
    }

    public void InitializeRPCCacheForInstance(HNetworkView instance, bool outgoing)
    {
        InitializeRPCCacheForInstance(RPCBindingCache, NestedRPCBindingCache, instance, outgoing);
    }

    /// <summary>
    /// Enumerates all methods that have either a uLink.RPC or RPC attribute. 
    /// Caches them against the networkConfig for performance
    /// </summary>
    public static void GetRPCBindingCache(GameObject prefab, List<RPCBinding> outputList)
    {
        outputList.Clear();
        if (prefab == null)
        {
            return;
        }

        // Names are tracked across all components, so two RPC methods with the same name on
        // different components clash, even overloads. The first one found is kept.
        var methodCache = new HashSet<string>();

        // Get RPC methods 
        var components = prefab.GetComponents<MonoBehaviour>();
        // ComponentIndex records the position in this GetComponents array, including null slots.
        // An instance must list its MonoBehaviours in the same order for incoming calls to reach
        // the right component.
        for (var i = 0; i < components.Length; i++)
        {
            var component = components[i];
            if (component == null)
            {
                continue;
            }

            var type = component.GetType();
            var methods = type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic |
                BindingFlags.Static);

            for (var j = 0; j < methods.Length; j++)
            {
                var method = methods[j];
                if (method.GetCustomAttributes(typeof(uLink.RPC), false).Length > 0 ||
                    method.GetCustomAttributes(typeof(RPC), false).Length > 0)
                {
                    // A duplicate is logged and left out rather than replacing the earlier
                    // binding.
                    if (methodCache.Contains(method.Name))
                    {
                        Debug.LogError("Duplicate RPC name on object " + prefab.name + ": " + method.Name +
                            " comp " + type.Name);
                        continue;
                    }

                    methodCache.Add(method.Name);
                    // RPCID is not set here and keeps its default until assigned elsewhere.
                    outputList.Add(new RPCBinding
                    {
                        ComponentIndex = i,
                        MethodInfo = method,
                        MethodName = method.Name,
                        ParamReader = new MethodParameterReader(method)
                    });
                }
            }
        }
    }

    /// <summary>
    /// Outgoing rows go into RPCCache by method name with no target, because the method is only
    /// named for sending. Incoming rows go into RPCCacheIdLookup by RPCID and RPCCacheLocalLoopback
    /// by name, targeting the component at the binding's index.
    /// </summary>
    public static void InitializeRPCCacheForInstance(List<RPCBinding> cache, List<List<RPCBinding>> nestedRpcBindingCache,
        HNetworkView instance, bool outgoing)
    {
        MonoBehaviour[] components = instance.GetComponents<MonoBehaviour>();
        for (var i = 0; i < cache.Count; i++)
        {
            var binding = cache[i];
            // Only incoming rows index into the instance's components, so only they need this
            // bounds check; a mismatch skips that binding.
            if (!outgoing && binding.ComponentIndex >= components.Length)
            {
                Debug.Log("Component index mismatch with networked instance " + binding.ComponentIndex + " count was " +
                    cache.Count);
                continue;
            }

            var rowValue = new HNetworkView.RPCCacheRow
            {
                MethodInfo = binding.MethodInfo,
                Target = outgoing ? null : components[binding.ComponentIndex],
                RPCID = binding.RPCID,
                ParamReader = binding.ParamReader,
            };

            if (outgoing)
            {
                instance.RPCCache[binding.MethodName] = rowValue;
            }
            else
            {
                instance.RPCCacheIdLookup[binding.RPCID] = rowValue;
                instance.RPCCacheLocalLoopback[binding.MethodName] = rowValue;
            }
        }

        // Nested views are handled one level deep: the recursive call passes null, so
        // grandchildren aren't visited.
        if (nestedRpcBindingCache != null)
        {
            var nestedViews = instance.GetComponent<NestedNetworkViews>();
            if (nestedViews == null)
            {
                Debug.LogError("Shouldnt be here 3453465");
                return;
            }

            for (var i = 0; i < nestedRpcBindingCache.Count; i++)
            {
                var nestedBindings = nestedRpcBindingCache[i];
                var nestedView = nestedViews.ChildViews[i];
                InitializeRPCCacheForInstance(nestedBindings, null, nestedView, outgoing);
            }
        }
    }
    #endregion
}
