/*
 * NetworkInstantiateConfig holds a networked prefab with optional owner and proxy variants, plus
 * pooling, grouping and spawn-priority settings. It reports whether each prefab that is present
 * carries an HNetworkView and no uLink.NetworkView. NetworkInstantiateConfigInternal links its
 * server, owner and proxy pooled configs back to itself. It then numbers their RPC bindings so
 * that a method name shared across the three lists gets one ID.
 */
using System;
using System.Collections.Generic;
using Rewired;
using uLink;
using UnityEngine;

    [HurtDBPublish]
    [SDKScript(Full=true)]
    public class NetworkInstantiateConfig : HurtMonoBehavior, IPreBuildStep {
        public GameObject OwnerObject;
        public GameObject ProxyObject;
        public bool PoolServer;
        public bool PoolProxy;
        public bool AddToDefaultGroup = true;
        public bool RequiresInstantSpawn = true;
        public int InitialPoolServer = 10;
        public int InitialPoolClient = 10;
        [Range(0, 255)]
        public int SpawnPriority = 128;

        public void OnPrebuild() {

            SetupPrefab(gameObject);
            SetupPrefab(OwnerObject);
            SetupPrefab(ProxyObject);

        }

        private void SetupPrefab(GameObject target)
        {
            if (target == null) return;
        }
        
        public void OnPostPrebuild() {

            
        }

        public bool SetupNetworkViewForPrefab()
        {
            bool result = true;
            // The non-short-circuit &= validates all three prefabs, so each one logs its own
            // warning even after an earlier one has failed.
            result &= ValidatePrefab(gameObject);
            result &= ValidatePrefab(OwnerObject);
            result &= ValidatePrefab(ProxyObject);
            return result;
        }
        
        private bool ValidatePrefab(GameObject target)
        {
            // A missing owner or proxy prefab counts as valid, so only the prefabs that are
            // present can fail.
            if (target == null) return true;
            var oldView = target.GetComponent<uLink.NetworkView>();
            if (oldView != null)
            {
                Debug.LogWarning("Object still has old network view, please remove it. " + target.name);
                // The old view is checked first, so an object that has both view types fails here.
                return false;
            }
            var newView = target.GetComponent<HNetworkView>();
            if (newView == null)
            {
                Debug.LogWarning("Networked Object doesnt have HNetworkView, please add it. " + target.name);
            }
            return newView != null;
        }
    }
    
    public class NetworkInstantiateConfigInternal {
        public ushort Identifier;
        public PooledNetworkObjectConfig Server;
        public PooledNetworkObjectConfig Owner;
        public PooledNetworkObjectConfig Proxy;
        public bool AddToDefaultGroup;
        public bool     RequiresInstantSpawn;
        public int      SpawnPriority;
        
        
        /// <summary>
        /// Server, Owner and Proxy must all be non-null. Nested lists are paired by index using the
        /// server's count, so any non-null owner or proxy nested list must be at least that long.
        /// </summary>
        public void AssignRPCIDs()
        {        
            Server.GroupConfig = this;
            Owner.GroupConfig = this;
            Proxy.GroupConfig = this;

            AssignRPCIDs(Server.RPCBindingCache, Owner.RPCBindingCache, Proxy.RPCBindingCache);
            if (Server.NestedRPCBindingCache != null)
            {
                for (int i = 0; i < Server.NestedRPCBindingCache.Count; i++)
                {
                    AssignRPCIDs(Server.NestedRPCBindingCache[i], Owner.NestedRPCBindingCache == null ? null : Owner.NestedRPCBindingCache[i], Proxy.NestedRPCBindingCache == null ? null : Proxy.NestedRPCBindingCache[i]);
                }
            }
        }

        /// <summary>
        /// IDs start at 1, so 0 means unassigned. Each server binding takes the next ID in order.
        /// Owner and proxy bindings reuse the ID of a method name already seen, or else take the
        /// next free one. Example: server [Fire, Move] gives 1 and 2, owner [Move, Jump] gives 2
        /// and 3, proxy [Jump, Die] gives 3 and 4.
        /// </summary>
        public static void AssignRPCIDs(List<PooledNetworkObjectConfig.RPCBinding> serverBindings, List<PooledNetworkObjectConfig.RPCBinding> ownerBindings, List<PooledNetworkObjectConfig.RPCBinding> proxyBindings)
        {
            var newID = 1;
            var curBindings = new Dictionary<string, int>();
            if (serverBindings != null)
            {
                
                foreach (var binding in serverBindings)
                {
                    // A repeated server method name still takes a new ID, and the dictionary keeps
                    // the latest one for later lookups.
                    curBindings[binding.MethodName] = newID;
                    binding.RPCID = newID++;
                }
            }   

            

            if (ownerBindings != null)
            {
                foreach (var binding in ownerBindings)
                {
                    //Server and proxy will share RPC ID's if they're in serverbindings
                    if (binding.RPCID > 0) continue;

                    int rpcID;
                    if (curBindings.TryGetValue(binding.MethodName, out rpcID))
                    {
                        binding.RPCID = rpcID;
                    }
                    else
                    {
                        curBindings[binding.MethodName] = newID;
                        binding.RPCID = newID++;
                    }
                }
            }   
            
            if (proxyBindings != null)
            {
                foreach (var binding in proxyBindings)
                {
                    //Proxy will share RPC ID's if they're in serverbindings
                    if (binding.RPCID > 0) continue;

                    int rpcID;
                    if (curBindings.TryGetValue(binding.MethodName, out rpcID))
                    {
                        binding.RPCID = rpcID;
                    }
                    else
                    {
                        curBindings[binding.MethodName] = newID;
                        binding.RPCID = newID++;
                    }
                }
            } 
             
        }

    }
