/*
 * Keeps a registry of live network views keyed by view id, a set of numbered groups that each hold
 * views and their fully or partially subscribed players, and per-player data with a priority queue
 * of deferred spawns. NetInstantiate takes a view id, builds the instance through
 * NetworkObjectPool, registers it and puts it in a group. SetObjectGroup, AddPlayerToGroup and
 * RemovePlayerFromGroup then decide who receives it. Spawning sends the view's creation and
 * buffered RPCs, and despawning sends its destruction RPC. Update drains each player's deferred
 * queue within a per-frame budget and promotes the player to full subscriber once that queue is
 * empty. NetDestroy unwinds in reverse order: despawn, drop queued spawns, pool or destroy the
 * object, unregister, return the id.
 */
using System;
using System.Collections.Generic;
using System.Text;
using uLink;
using UnityEngine;
using BitStream = uLink.BitStream;
using Network = uLink.Network;
using NetworkPlayer = uLink.NetworkPlayer;
using NetworkMessageInfo = uLink.NetworkMessageInfo;

/// <summary>
/// The game's layer over uLink: view ids, networked instantiation and destruction, network groups
/// and their subscribed players, buffered RPCs and RPC delivery.
/// RPCs addressed to this process are invoked at once on the [RPC] methods bound to the target
/// view; messages for remote players are framed and handed to uLink.
/// </summary>
public class HNetworkManager : Singleton<HNetworkManager>
{
    /// <summary>
    /// Group every connected player is subscribed to; default group of new objects.
    /// </summary>
    public const int GLOBAL_GROUP = 2;

    /// <summary>
    /// Ids below this are left for views set up by hand with fixed ids (AssignManualView).
    /// </summary>
    public const int FIRST_DYNAMIC_VIEW_ID = 1024;

    /// <summary>
    /// Records per-view events (setup, instantiate, group changes, spawns, despawns, destroys);
    /// Reset clears its ViewLogs.
    /// </summary>
    public readonly ViewLogger Logger = new ViewLogger();

    /// <summary>
    /// Created on first use by the BitStreamPool property. ReleaseBufferedRPC returns streams to it
    /// once no buffered RPC references them.
    /// </summary>
    private BitStreamPool _bitStreamPool;

    /// <summary>
    /// A view counts as live only while this map holds it under its own id; WasDestroyed and
    /// ValidateView both test that.
    /// </summary>
    private readonly Dictionary<HNetworkViewID, HNetworkView> _views = new Dictionary<HNetworkViewID, HNetworkView>(HNetworkViewID.comparer);
    /// <summary>
    /// Groups are created on first use by GetOrCreateGroup and removed only by DestroyNetworkGroup
    /// or a full clear.
    /// </summary>
    private readonly Dictionary<int, NetworkGroupData> _groups = new Dictionary<int, NetworkGroupData>();
    private readonly Dictionary<NetworkPlayer, NetworkPlayerData> _players = new Dictionary<NetworkPlayer, NetworkPlayerData>();
    /// <summary>
    /// Holds a departing player's views between BeginDestroyPlayerObjects and their NetDestroy.
    /// ValidateView treats them as invalid even though they are still registered.
    /// </summary>
    private readonly HashSet<HNetworkView> _pendingDestroy = new HashSet<HNetworkView>();
    /// <summary>
    /// Returned dynamic ids are reused first-in first-out before any new id is taken.
    /// </summary>
    private readonly Queue<int> _returnedViewIds = new Queue<int>();
    /// <summary>
    /// Holds the same ids as the queue, so a second return of an id already waiting can be rejected
    /// without scanning the queue.
    /// </summary>
    private readonly HashSet<int> _freeViewIds = new HashSet<int>();
    /// <summary>
    /// Fresh ids run from 1024 up to ushort.MaxValue (65535), so at most 64512 dynamic ids can be
    /// in use at once.
    /// </summary>
    private int _nextViewId = FIRST_DYNAMIC_VIEW_ID;
    /// <summary>
    /// Filled by LogRPC when the ClientRPCLog setting is on and by RPCDump markers; emptied by
    /// FlushRPCDump.
    /// </summary>
    private readonly StringBuilder _rpcDump = new StringBuilder();
    /// <summary>
    /// Scratch snapshot reused by DestroyAll and FinalDestroyPlayerObjects, because NetDestroy
    /// removes entries from _views while they loop.
    /// </summary>
    private readonly List<HNetworkView> _viewBuffer = new List<HNetworkView>();

    public BitStreamPool BitStreamPool
    {
        get
        {
            if (_bitStreamPool == null)
            {
                _bitStreamPool = new BitStreamPool();
            }
            return _bitStreamPool;
        }
    }

    #region View ids

    /// <summary>
    /// Hands out a returned id when one is waiting, otherwise the next fresh one. Example: a new
    /// manager gives 1024, then 1025; after 1024 is returned, the next call gives 1024 again. When
    /// both sources are exhausted, it returns unassigned, and NetInstantiate treats that as
    /// failure.
    /// </summary>
    public HNetworkViewID AllocateNetworkViewId()
    {
        int id;
        if (_returnedViewIds.Count > 0)
        {
            id = _returnedViewIds.Dequeue();
            // Keeps the set matching the queue, so the id can be returned again after it is freed
            // later.
            _freeViewIds.Remove(id);
        }
        else if (_nextViewId <= ushort.MaxValue)
        {
            id = _nextViewId++;
        }
        else
        {
            Debug.LogError("Out of network view ids");
            return HNetworkViewID.unassigned;
        }
        return new HNetworkViewID(id);
    }

    /// <summary>
    /// Ids at or above _nextViewId were never handed out, so they are ignored. HashSet.Add
    /// returning false means the id is already waiting. Example: with _nextViewId at 1030,
    /// returning 1027 queues it, while returning 1027 again, or returning 1031 or 1000, does
    /// nothing.
    /// </summary>
    public void ReturnViewId(HNetworkViewID viewId)
    {
        // Fixed manual ids and double returns never enter the free list.
        if (viewId.Id < FIRST_DYNAMIC_VIEW_ID || viewId.Id >= _nextViewId || !_freeViewIds.Add(viewId.Id))
        {
            return;
        }
        _returnedViewIds.Enqueue(viewId.Id);
    }

    public HNetworkView FindView(HNetworkViewID viewId)
    {
        HNetworkView view;
        // The null test also catches a Unity object destroyed while its entry stayed in the map;
        // such a view is reported as missing.
        if (_views.TryGetValue(viewId, out view) && view != null)
        {
            return view;
        }
        return null;
    }

    public bool ValidateView(HNetworkView view)
    {
        // True only for a view that is registered under its own id and is not awaiting destruction
        // after its owner left.
        return view != null && !view.ViewID.isUnassigned && FindView(view.ViewID) == view && !_pendingDestroy.Contains(view);
    }

    public bool WasDestroyed(HNetworkView view)
    {
        // Unlike ValidateView, this ignores _pendingDestroy. It also returns true when another
        // view has taken over the same id.
        return view == null || view.ViewID.isUnassigned || FindView(view.ViewID) != view;
    }

    public bool HasPendingDestroy(HNetworkView view)
    {
        return _pendingDestroy.Contains(view);
    }

    public bool HasPendingDeferredSpawn(NetworkPlayer player, HNetworkView view)
    {
        // True while the view sits in the player's queue: the player is subscribed to its group
        // but has not been sent the object yet.
        NetworkPlayerData data = GetPlayerData(player);
        return data != null && data.DeferredSpawns.Contains(view);
    }

    /// <summary>
    /// Registers a view whose id was set by hand (fixed ids, nested views, structure cells).
    /// </summary>
    public void SetupManualView(HNetworkView view, int group, bool requiresInstantSpawn)
    {
        // A manual view must carry its id before this call; otherwise it is logged and left
        // unregistered.
        if (view.ViewID.isUnassigned)
        {
            Debug.LogError("Manual view without a view id " + view.name);
            return;
        }
        // ManuallyManaged keeps NetDestroy from routing the view to the pool. It also makes
        // DestroyAll and player cleanup leave the object in the scene.
        view.ManuallyManaged = true;
        view.RequiresInstantSpawn = requiresInstantSpawn;
        if (view.Owner == NetworkPlayer.unassigned)
        {
            view.Owner = NetworkPlayer.server;
        }
        // Registered before the group change, so deferred spawns queued by SetObjectGroup find the
        // view live when Update sends them.
        RegisterView(view);
        SetObjectGroup(view, group);
        if (HNetworkProfiler.HasInstance())
        {
            HNetworkProfiler.Instance.RegisterManualView(view);
        }
        Logger.AddLogRow(view.ViewID, "SetupManualView", view.gameObject);
    }

    /// <summary>
    /// Unregisters the view without destroying its object or returning its id. Subscribers of its
    /// group get the destruction RPC through RemoveFromGroup.
    /// </summary>
    public void RemoveManualView(HNetworkViewID viewId, GameObject owner)
    {
        HNetworkView view = FindView(viewId);
        Logger.AddLogRow(viewId, "RemoveManualView", owner);
        _views.Remove(viewId);
        if (view != null)
        {
            RemoveFromGroup(view);
            _pendingDestroy.Remove(view);
        }
    }

    private void RegisterView(HNetworkView view)
    {
        HNetworkView existing;
        // Last registration wins: a different live view under the same id is replaced with a
        // warning, and WasDestroyed then reports the old view as destroyed.
        if (_views.TryGetValue(view.ViewID, out existing) && existing != null && existing != view)
        {
            Debug.LogWarning("View id " + view.ViewID.Id + " already used by " + existing.name + ", replaced by " + view.name);
        }
        _views[view.ViewID] = view;
    }

    #endregion

    #region Instantiate / destroy

    public GameObject NetInstantiate(NetworkInstantiateConfig config, Vector3 position, Quaternion rotation)
    {
        // These three overloads create server-owned, non-private objects; all of them end in the
        // seven-argument form.
        return NetInstantiate(NetworkPlayer.server, config, position, rotation, 0, 0, false);
    }

    public GameObject NetInstantiate(NetworkInstantiateConfig config, Vector3 position, Quaternion rotation, int initialData)
    {
        return NetInstantiate(NetworkPlayer.server, config, position, rotation, initialData, 0, false);
    }

    public GameObject NetInstantiate(NetworkInstantiateConfig config, Vector3 position, Quaternion rotation, int initialData, ushort initialDataPlus)
    {
        return NetInstantiate(NetworkPlayer.server, config, position, rotation, initialData, initialDataPlus, false);
    }

    public GameObject NetInstantiate(NetworkPlayer owner, NetworkInstantiateConfig config, Vector3 position, Quaternion rotation, int initialData, ushort initialDataPlus = 0)
    {
        return NetInstantiate(owner, config, position, rotation, initialData, initialDataPlus, false);
    }

    /// <summary>
    /// Makes the instance for this side (server, owner or proxy pool), gives it a fresh view id and
    /// runs OnNetInstantiate. A private object gets no group; others go to the global group when
    /// their config asks for it and OnNetInstantiate did not group them already.
    /// </summary>
    public GameObject NetInstantiate(NetworkPlayer owner, NetworkInstantiateConfig config, Vector3 position, Quaternion rotation, int initialData, ushort initialDataPlus, bool isPrivate)
    {
        // An unknown config returns null before any view id is taken, so no id is consumed.
        NetworkInstantiateConfigInternal configInternal = Singleton<NetworkObjectPool>.Instance.GetPrefabConfig(config);
        if (configInternal == null)
        {
            return null;
        }

        PooledNetworkObjectConfig poolConfig;
        // Server and offline processes use the server variant. A client uses the owner variant for
        // its own objects and the proxy variant for everyone else's.
        if (Network.isServer || !Network.isClient)
        {
            poolConfig = configInternal.Server;
        }
        else
        {
            poolConfig = owner == Network.player ? configInternal.Owner : configInternal.Proxy;
        }

        HNetworkViewID viewId = AllocateNetworkViewId();
        if (viewId.isUnassigned)
        {
            return null;
        }

        InstanceInitialData data = new InstanceInitialData(0);
        data.Owner = owner;
        data.InitialPosition = position;
        data.InitialRotation = rotation;
        data.InitialData = initialData;
        data.InitialDataPlus = initialDataPlus;
        data.ViewID = viewId;
        data.SourceConfig = poolConfig;

        // The pool builds or reuses the instance from poolConfig, seeded with the id, owner and
        // initial transform above.
        HNetworkView view = Singleton<NetworkObjectPool>.Instance.CreateInstance(poolConfig, data);
        view.PrefabId = configInternal.Identifier;
        view.RequiresInstantSpawn = configInternal.RequiresInstantSpawn;
        view.InitialPosition = position;
        view.InitialRotation = rotation;
        // Registered before OnNetInstantiate, so handlers can find the view, set its group or
        // destroy it.
        RegisterView(view);
        Logger.AddLogRow(viewId, "NetInstantiate", view.gameObject);

        // A handler may NetDestroy the object, so the group work below runs only if the view is
        // still live.
        view.SendMessage("OnNetInstantiate", SendMessageOptions.DontRequireReceiver);

        if (!WasDestroyed(view))
        {
            // GroupId -1 means no group. A group chosen by a handler is kept rather than
            // overwritten by the global group.
            if (view.GroupId == -1 && !isPrivate && configInternal.AddToDefaultGroup)
            {
                SetObjectGroup(view, GLOBAL_GROUP);
            }
            // The owner always receives its own objects, whatever their group.
            if (owner != NetworkPlayer.server && owner != Network.player && !IsInGroup(view, owner))
            {
                // Sent directly, since no group membership will deliver it. The server and this
                // process need no spawn message for their own objects.
                SpawnForPlayer(view, owner);
            }
        }
        return view.gameObject;
    }

    public void NetDestroy(HNetworkView view)
    {
        // A null view, an unassigned id or a replaced registry entry makes this a no-op with a
        // warning, so a second NetDestroy on the same view does nothing.
        if (WasDestroyed(view))
        {
            if (view != null)
            {
                Debug.LogWarning("NetDestroy on a view that is not live: " + view.name + " " + view.ViewID);
            }
            return;
        }

        // Kept in a local, because view.Reset runs before the id is logged out of use and
        // returned.
        HNetworkViewID viewId = view.ViewID;
        Logger.AddLogRow(viewId, "NetDestroy", view.gameObject);

        // Subscribers drop the object before the id can be handed out again.
        RemoveFromGroup(view);
        // Players still waiting for the object lose their queue entry, so Update never sends them
        // a destroyed view.
        RemoveDeferredSpawns(view);

        if (view.SourceConfig != null && !view.ManuallyManaged)
        {
            // Sends OnNetDestroy while the view is still registered, then pools or destroys it.
            Singleton<NetworkObjectPool>.Instance.DestroyInstance(view);
        }
        else
        {
            // Manual views and views with no pool config are destroyed outright after their
            // OnNetDestroy handlers run.
            view.SendMessage("OnNetDestroy", SendMessageOptions.DontRequireReceiver);
            Destroy(view.gameObject);
        }

        // Unregistered only after OnNetDestroy has run. The id then goes back to the free queue,
        // unless it is below 1024.
        _views.Remove(viewId);
        _pendingDestroy.Remove(view);
        view.Reset();
        ReturnViewId(viewId);
    }

    /// <summary>
    /// Tears down every registered view. Pooled views go through NetDestroy; manual views are only
    /// unregistered. Each failure is logged and the loop continues. Players stay in _players with
    /// their data reset, and id numbering carries on, unlike Reset.
    /// </summary>
    public void DestroyAll()
    {
        _viewBuffer.Clear();
        // Snapshot, because NetDestroy and RemoveManualView both remove entries from _views during
        // the loop.
        _viewBuffer.AddRange(_views.Values);
        for (int i = 0; i < _viewBuffer.Count; i++)
        {
            HNetworkView view = _viewBuffer[i];
            if (view == null)
            {
                continue;
            }
            if (view.ManuallyManaged)
            {
                // Scene objects stay; only their registration goes.
                RemoveManualView(view.ViewID, view.gameObject);
            }
            else
            {
                try
                {
                    NetDestroy(view);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
        _viewBuffer.Clear();
        _views.Clear();
        _groups.Clear();
        _pendingDestroy.Clear();
        foreach (var pair in _players)
        {
            pair.Value.Reset();
        }
    }

    /// <summary>
    /// Forgets all views, groups, players and free ids without destroying objects or sending
    /// messages, and restarts id numbering at 1024.
    /// </summary>
    public void Reset()
    {
        _views.Clear();
        _groups.Clear();
        _players.Clear();
        _pendingDestroy.Clear();
        _returnedViewIds.Clear();
        _freeViewIds.Clear();
        _nextViewId = FIRST_DYNAMIC_VIEW_ID;
        _rpcDump.Length = 0;
        Logger.ViewLogs.Clear();
    }

    #endregion

    #region Groups

    public NetworkGroupData GetNetworkGroup(int group)
    {
        NetworkGroupData data;
        // Returns null for a group id that was never created, and for -1.
        _groups.TryGetValue(group, out data);
        return data;
    }

    public NetworkGroupData GetNetworkGroupData(HNetworkView view)
    {
        if (view == null)
        {
            return null;
        }
        return GetNetworkGroup(view.GroupId);
    }

    private NetworkGroupData GetOrCreateGroup(int group)
    {
        NetworkGroupData data;
        if (!_groups.TryGetValue(group, out data))
        {
            data = new NetworkGroupData { GroupId = group };
            _groups[group] = data;
        }
        return data;
    }

    /// <summary>
    /// Moves a view to another group (-1 for none). Players who only saw it through the old group
    /// lose it; players of the new group that did not have it get it spawned.
    /// </summary>
    public void SetObjectGroup(HNetworkView view, int group)
    {
        if (view == null)
        {
            return;
        }
        NetworkGroupData oldGroup = GetNetworkGroupData(view);
        // Already in that group, so there is nothing to send. A view whose GroupId matches but
        // which is missing from the group's list falls through and is added.
        if (oldGroup != null && view.GroupId == group && oldGroup.Views.Contains(view))
        {
            return;
        }

        if (oldGroup != null)
        {
            oldGroup.Views.Remove(view);
        }
        // Set before spawning, so any checks in the spawn path see the new group.
        view.GroupId = group;
        Logger.AddLogRow(view.ViewID, "SetObjectGroup", group);
        if (group == -1)
        {
            if (oldGroup != null)
            {
                // Moving to -1 despawns the view for every player of the old group except its
                // owner.
                DespawnForGroupPlayers(view, oldGroup, null);
            }
            return;
        }

        NetworkGroupData newGroup = GetOrCreateGroup(group);
        newGroup.Views.Add(view);
        if (oldGroup != null)
        {
            // Full subscribers of the new group keep the object, so they get neither a despawn
            // here nor a second spawn below.
            DespawnForGroupPlayers(view, oldGroup, newGroup);
        }
        SpawnForGroupPlayers(view, newGroup, oldGroup);
    }

    /// <summary>
    /// Drops the group and every player's subscription record for it without sending despawn RPCs.
    /// Its views keep existing with GroupId -1, unless they had already moved to another group.
    /// </summary>
    public void DestroyNetworkGroup(int group)
    {
        NetworkGroupData data = GetNetworkGroup(group);
        if (data == null)
        {
            return;
        }
        for (int i = 0; i < data.SubscribedPlayers.Count; i++)
        {
            NetworkPlayerData playerData = GetPlayerData(data.SubscribedPlayers[i]);
            if (playerData != null)
            {
                playerData.FullSubscriptions.Remove(group);
            }
        }
        for (int i = 0; i < data.PartiallySubscribedPlayers.Count; i++)
        {
            NetworkPlayerData playerData = GetPlayerData(data.PartiallySubscribedPlayers[i]);
            if (playerData != null)
            {
                playerData.PartialSubscriptions.Remove(group);
            }
        }
        for (int i = 0; i < data.Views.Count; i++)
        {
            if (data.Views[i] != null && data.Views[i].GroupId == group)
            {
                data.Views[i].GroupId = -1;
            }
        }
        _groups.Remove(group);
    }

    /// <summary>
    /// The player joins partially: instant-spawn views are sent at once, the others queue by spawn
    /// priority. Once all its queued spawns went out, the player counts as fully subscribed.
    /// </summary>
    public void AddPlayerToGroup(NetworkPlayer player, int group)
    {
        // An unknown player is created through InitPlayer, which first adds it to group 0. For
        // group 0 itself, that inner call subscribes the player, and the check below then returns.
        NetworkPlayerData playerData = GetPlayerData(player) ?? InitPlayer(player);
        NetworkGroupData data = GetOrCreateGroup(group);
        // A second call for the same player and group does nothing.
        if (data.SubscribedPlayers.Contains(player) || data.PartiallySubscribedPlayers.Contains(player))
        {
            return;
        }
        data.PartiallySubscribedPlayers.Add(player);
        playerData.PartialSubscriptions.Add(group);

        for (int i = 0; i < data.Views.Count; i++)
        {
            HNetworkView view = data.Views[i];
            // The owner is skipped; it receives its own objects outside of groups.
            if (view == null || view.owner == player)
            {
                continue;
            }
            if (view.RequiresInstantSpawn)
            {
                SpawnForPlayer(view, player);
            }
            else if (!playerData.DeferredSpawns.Contains(view))
            {
                // Queued with the group config's spawn priority, or 128 when there is none; Update
                // sends queued views a few per frame.
                playerData.DeferredSpawns.Enqueue(view, GetSpawnPriority(view));
                Logger.LogDeferredSpawn(view.ViewID, player);
            }
        }
        // Promotion is per player, not per group. It happens only when the player's whole queue is
        // empty, and then every partial subscription becomes full.
        PromoteIfSpawned(playerData);
    }

    public void RemovePlayerFromGroup(NetworkPlayer player, int group)
    {
        NetworkGroupData data = GetNetworkGroup(group);
        NetworkPlayerData playerData = GetPlayerData(player);
        if (playerData != null)
        {
            playerData.FullSubscriptions.Remove(group);
            playerData.PartialSubscriptions.Remove(group);
        }
        if (data == null)
        {
            return;
        }
        // The non-short-circuit | makes sure both lists are cleared, even when the player is found
        // in the first one.
        bool wasMember = data.SubscribedPlayers.Remove(player) | data.PartiallySubscribedPlayers.Remove(player);
        if (!wasMember)
        {
            return;
        }
        for (int i = 0; i < data.Views.Count; i++)
        {
            HNetworkView view = data.Views[i];
            if (view == null || view.owner == player)
            {
                continue;
            }
            // An object still queued was never sent, so it is just dropped from the queue. One
            // already sent gets the destruction RPC.
            if (playerData != null && playerData.DeferredSpawns.Contains(view))
            {
                playerData.DeferredSpawns.Remove(view);
            }
            else
            {
                DespawnForPlayer(view, player);
            }
        }
    }

    public bool IsPlayerSubscribedToView(HNetworkView view, NetworkPlayer player)
    {
        if (view == null)
        {
            return false;
        }
        // The owner counts as subscribed to its own views, whatever their group.
        if (view.owner == player)
        {
            return true;
        }
        NetworkGroupData data = GetNetworkGroupData(view);
        if (data == null)
        {
            return false;
        }
        if (data.SubscribedPlayers.Contains(player))
        {
            return true;
        }
        // A partial subscriber counts once this view's deferred spawn has gone out, or when the
        // view spawned instantly.
        return data.PartiallySubscribedPlayers.Contains(player) && !HasPendingDeferredSpawn(player, view);
    }

    private bool IsInGroup(HNetworkView view, NetworkPlayer player)
    {
        NetworkGroupData data = GetNetworkGroupData(view);
        // Counts partial subscribers too, whether or not the object has reached them yet.
        return data != null && (data.SubscribedPlayers.Contains(player) || data.PartiallySubscribedPlayers.Contains(player));
    }

    private void RemoveFromGroup(HNetworkView view)
    {
        NetworkGroupData data = GetNetworkGroupData(view);
        if (data != null)
        {
            data.Views.Remove(view);
            // Despawns for all subscribers except the owner, and drops the view from partial
            // subscribers' queues.
            DespawnForGroupPlayers(view, data, null);
        }
    }

    private void RemoveDeferredSpawns(HNetworkView view)
    {
        foreach (var pair in _players)
        {
            if (pair.Value.DeferredSpawns.Contains(view))
            {
                pair.Value.DeferredSpawns.Remove(view);
            }
        }
    }

    /// <summary>
    /// Used as the deferred-spawn queue priority: the group config's SpawnPriority, or 128 when the
    /// view has no config.
    /// </summary>
    private static float GetSpawnPriority(HNetworkView view)
    {
        if (view.SourceConfig != null && view.SourceConfig.GroupConfig != null)
        {
            return view.SourceConfig.GroupConfig.SpawnPriority;
        }
        return 128f;
    }

    /// <summary>
    /// Full subscribers get the object at once. Partial subscribers get it at once only when it
    /// spawns instantly or they have no player data; otherwise it is queued. Full subscribers of
    /// except already have it and are skipped.
    /// </summary>
    private void SpawnForGroupPlayers(HNetworkView view, NetworkGroupData group, NetworkGroupData except)
    {
        for (int i = 0; i < group.SubscribedPlayers.Count; i++)
        {
            NetworkPlayer player = group.SubscribedPlayers[i];
            if (player != view.owner && (except == null || !except.SubscribedPlayers.Contains(player)))
            {
                SpawnForPlayer(view, player);
            }
        }
        for (int i = 0; i < group.PartiallySubscribedPlayers.Count; i++)
        {
            NetworkPlayer player = group.PartiallySubscribedPlayers[i];
            if (player == view.owner || (except != null && except.SubscribedPlayers.Contains(player)))
            {
                continue;
            }
            NetworkPlayerData playerData = GetPlayerData(player);
            if (view.RequiresInstantSpawn || playerData == null)
            {
                SpawnForPlayer(view, player);
            }
            else if (!playerData.DeferredSpawns.Contains(view))
            {
                playerData.DeferredSpawns.Enqueue(view, GetSpawnPriority(view));
            }
        }
    }

    /// <summary>
    /// Mirror of SpawnForGroupPlayers: full subscribers of keep still see the view through the new
    /// group and are left alone.
    /// </summary>
    private void DespawnForGroupPlayers(HNetworkView view, NetworkGroupData group, NetworkGroupData keep)
    {
        for (int i = 0; i < group.SubscribedPlayers.Count; i++)
        {
            NetworkPlayer player = group.SubscribedPlayers[i];
            if (player != view.owner && (keep == null || !keep.SubscribedPlayers.Contains(player)))
            {
                DespawnForPlayer(view, player);
            }
        }
        for (int i = 0; i < group.PartiallySubscribedPlayers.Count; i++)
        {
            NetworkPlayer player = group.PartiallySubscribedPlayers[i];
            if (player == view.owner || (keep != null && keep.SubscribedPlayers.Contains(player)))
            {
                continue;
            }
            NetworkPlayerData playerData = GetPlayerData(player);
            // For a partial subscriber, the view may never have been sent; removing the queue
            // entry then replaces the despawn.
            if (playerData != null && playerData.DeferredSpawns.Contains(view))
            {
                playerData.DeferredSpawns.Remove(view);
            }
            else
            {
                DespawnForPlayer(view, player);
            }
        }
    }

    /// <summary>
    /// Sends the object to a player: spawn callbacks, then the creation and buffered calls.
    /// </summary>
    private void SpawnForPlayer(HNetworkView view, NetworkPlayer player)
    {
        Logger.AddLogRow(view.ViewID, "Spawn", player);
        // Pre-spawn callbacks run before any RPC goes to the player; post-spawn callbacks run
        // after all of them.
        for (int i = 0; i < view.PreSpawnCallbacks.Count; i++)
        {
            view.PreSpawnCallbacks[i].ClientSpawningObject(player);
        }
        // The owner gets OwnerCreationRPC when one is set, and everyone else gets CreationRPC. The
        // creation call is always sent reliably.
        BufferedRPCConfig creation = player == view.owner && view.OwnerCreationRPC != null ? view.OwnerCreationRPC : view.CreationRPC;
        if (creation != null && creation.Stream != null)
        {
            SendRPC(view, creation.RPCName, player, creation.Stream.Stream, true);
        }
        // Buffered calls are replayed in the order they were registered, each with its own
        // reliability, so a player receiving the object later gets the same calls in the same
        // order.
        for (int i = 0; i < view.BufferedRPCs.Count; i++)
        {
            BufferedRPCConfig row = view.BufferedRPCs[i];
            SendRPC(view, row.RPCName, player, row.Stream.Stream, row.IsReliable);
        }
        for (int i = 0; i < view.PostSpawnCallbacks.Count; i++)
        {
            view.PostSpawnCallbacks[i].ClientSpawningObject(player);
        }
    }

    private void DespawnForPlayer(HNetworkView view, NetworkPlayer player)
    {
        Logger.AddLogRow(view.ViewID, "Despawn", player);
        // When the view has no destruction RPC or stream, nothing is sent.
        if (view.DestructionRPC != null && view.DestructionRPC.Stream != null)
        {
            SendRPC(view, view.DestructionRPC.RPCName, player, view.DestructionRPC.Stream.Stream, true);
        }
    }

    private void PromoteIfSpawned(NetworkPlayerData playerData)
    {
        // Nothing happens while anything is still queued for this player, or when it has no
        // partial subscriptions.
        if (playerData.DeferredSpawns.Count > 0 || playerData.PartialSubscriptions.Count == 0)
        {
            return;
        }
        foreach (int group in playerData.PartialSubscriptions)
        {
            NetworkGroupData data = GetNetworkGroup(group);
            // Moves the player from the group's partial list to its full list, and records the
            // group as a full subscription.
            if (data != null && data.PartiallySubscribedPlayers.Remove(playerData.NetworkPlayer))
            {
                data.SubscribedPlayers.Add(playerData.NetworkPlayer);
            }
            playerData.FullSubscriptions.Add(group);
        }
        playerData.PartialSubscriptions.Clear();
    }

    /// <summary>
    /// Sends each player's queued spawns, a few per frame.
    /// </summary>
    private void Update()
    {
        // The deferredspawnframebudget setting: spawns sent to each player per frame.
        float budget = Singleton<GameManager>.Instance.ServerConfig.DeferredSpawnFrameBudget;
        // The inner loop runs while i < budget, so a budget of 2.5 sends three spawns per player
        // per frame and a budget of 0 sends none. A dequeued view that died meanwhile still uses
        // up a slot.
        foreach (var pair in _players)
        {
            NetworkPlayerData playerData = pair.Value;
            for (int i = 0; i < budget && playerData.DeferredSpawns.Count > 0; i++)
            {
                HNetworkView view = playerData.DeferredSpawns.Dequeue();
                if (!WasDestroyed(view))
                {
                    SpawnForPlayer(view, playerData.NetworkPlayer);
                }
            }
            // Runs every frame, so a player becomes a full subscriber on the frame its queue
            // empties.
            PromoteIfSpawned(playerData);
        }
    }

    public void RegisterSpawnCallback(IClientSpawnCallback callback, HNetworkView view, bool postSpawn = false)
    {
        // Pre-spawn callbacks run before the creation RPC, post-spawn callbacks after the buffered
        // RPCs; a callback already in the list is not added again.
        List<IClientSpawnCallback> callbacks = postSpawn ? view.PostSpawnCallbacks : view.PreSpawnCallbacks;
        if (!callbacks.Contains(callback))
        {
            callbacks.Add(callback);
        }
    }

    #endregion

    #region Players

    public NetworkPlayerData InitPlayer(NetworkPlayer player)
    {
        NetworkPlayerData data;
        // Creates the entry or reuses an existing one; either way the data is reset, and the
        // player is subscribed to group 0.
        if (!_players.TryGetValue(player, out data))
        {
            data = new NetworkPlayerData();
            _players[player] = data;
        }
        data.NetworkPlayer = player;
        data.Reset();
        // Every client holds the scene's own views (AssignManualView, group 0).
        AddPlayerToGroup(player, 0);
        return data;
    }

    public NetworkPlayerData GetPlayerData(NetworkPlayer player)
    {
        NetworkPlayerData data;
        _players.TryGetValue(player, out data);
        return data;
    }

    /// <summary>
    /// The player leaves every group at once; its own objects stay until FinalDestroyPlayerObjects
    /// but take no more calls.
    /// </summary>
    public void BeginDestroyPlayerObjects(NetworkPlayer player)
    {
        NetworkPlayerData data = GetPlayerData(player);
        if (data != null)
        {
            // Copied, because RemovePlayerFromGroup changes both subscription sets while this
            // loops.
            var groups = new List<int>(data.FullSubscriptions);
            groups.AddRange(data.PartialSubscriptions);
            for (int i = 0; i < groups.Count; i++)
            {
                RemovePlayerFromGroup(player, groups[i]);
            }
            data.Reset();
        }
        // Marks the player's non-manual views so ValidateView rejects them; WasDestroyed still
        // reports them live.
        foreach (var pair in _views)
        {
            if (pair.Value != null && pair.Value.owner == player && !pair.Value.ManuallyManaged)
            {
                _pendingDestroy.Add(pair.Value);
            }
        }
    }

    /// <summary>
    /// Destroys the player's non-manual views through NetDestroy, which also clears their
    /// pending-destroy marks, then forgets the player. Each failure is logged and the loop
    /// continues.
    /// </summary>
    public void FinalDestroyPlayerObjects(NetworkPlayer player)
    {
        _viewBuffer.Clear();
        foreach (var pair in _views)
        {
            if (pair.Value != null && pair.Value.owner == player && !pair.Value.ManuallyManaged)
            {
                _viewBuffer.Add(pair.Value);
            }
        }
        for (int i = 0; i < _viewBuffer.Count; i++)
        {
            try
            {
                NetDestroy(_viewBuffer[i]);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        _viewBuffer.Clear();
        _players.Remove(player);
    }

    #endregion

    #region RPCs

    /// <summary>
    /// Only stores the call on the view for replay by SpawnForPlayer; it sends nothing itself. The
    /// added stream reference lets several rows share one pooled stream.
    /// </summary>
    public BufferedRPCConfig RegisterBufferedRPC(HNetworkView view, string rpcName, bool isReliable, BitStreamPooled stream)
    {
        var config = Singleton<ClassInstancePool>.Instance.GetNewInstance<BufferedRPCConfig>();
        config.RPCName = rpcName;
        config.IsReliable = isReliable;
        config.Stream = stream;
        stream.AddReference();
        view.BufferedRPCs.Add(config);
        return config;
    }

    public void RemoveRPCExplicit(HNetworkView view, BufferedRPCConfig config)
    {
        if (view == null || config == null || !view.BufferedRPCs.Remove(config))
        {
            return;
        }
        ReleaseBufferedRPC(config);
    }

    public void RemoveRPCsByName(HNetworkView view, string rpcName)
    {
        if (view == null)
        {
            return;
        }
        // Walks backwards so RemoveAt does not shift rows that are still to be checked.
        for (int i = view.BufferedRPCs.Count - 1; i >= 0; i--)
        {
            BufferedRPCConfig config = view.BufferedRPCs[i];
            if (config.RPCName == rpcName)
            {
                view.BufferedRPCs.RemoveAt(i);
                ReleaseBufferedRPC(config);
            }
        }
    }

    public void RemoveAllRPCs(HNetworkView view)
    {
        if (view == null)
        {
            return;
        }
        for (int i = 0; i < view.BufferedRPCs.Count; i++)
        {
            ReleaseBufferedRPC(view.BufferedRPCs[i]);
        }
        view.BufferedRPCs.Clear();
    }

    /// <summary>
    /// A stream goes back to the pool only when its last buffered row lets go of it. The config
    /// itself returns to the class pool either way.
    /// </summary>
    private void ReleaseBufferedRPC(BufferedRPCConfig config)
    {
        if (config.Stream != null)
        {
            config.Stream.RemoveReference();
            if (!config.Stream.HasReference())
            {
                BitStreamPool.Release(config.Stream);
            }
            config.Stream = null;
        }
        Singleton<ClassInstancePool>.Instance.ReleaseInstanceExplicit(config);
    }

    /// <summary>
    /// A call for this process runs at once on the bound [RPC] method of the view's component,
    /// reading its arguments from a copy of the stream, with this process as sender. A call for a
    /// remote player is counted, framed as BypassRPCReceived reads it and handed to uLink with its
    /// reliability.
    /// </summary>
    public void SendRPC(HNetworkView view, string rpcName, NetworkPlayer target, BitStream stream, bool isReliable)
    {
        if (view == null || stream == null)
        {
            return;
        }
        LogRPC("S", view, rpcName);
        // Loopback: a call to this process, or a server's call addressed to the server, never
        // reaches the transport.
        if (target == Network.player || (Network.isServer && target == NetworkPlayer.server))
        {
            HNetworkView.RPCCacheRow row = GetLocalRow(view, rpcName);
            if (row == null)
            {
                Debug.LogError("RPC " + rpcName + " not found on " + view.name + " " + view.ViewID);
                return;
            }
            // Invoked on a copy, so reading the arguments leaves the caller's stream, often a
            // buffered stream that is replayed to other players, as it was.
            Invoke(view, row, CopyForReading(stream), Network.player);
            return;
        }

        HNetworkView.RPCCacheRow outgoing;
        // The name must be in RPCCache to get the numeric id written in the header; a missing name
        // is logged and the call dropped.
        if (!view.RPCCache.TryGetValue(rpcName, out outgoing))
        {
            Debug.LogError("Outgoing RPC " + rpcName + " not found on " + view.name + " " + view.ViewID);
            return;
        }
        if (view.SourceConfig != null)
        {
            // Per-config call statistics, recording the RPC id, name, view and argument byte
            // length.
            view.SourceConfig.LogRPCCall(outgoing.RPCID, rpcName, view.name, stream.ByteLength);
        }
        // The RPC id is cast to a byte, matching the single byte that BypassRPCReceived reads
        // back.
        BitStream frame = BitStreamPooled.WriteRPCHeader(stream, view.ViewID, (byte)outgoing.RPCID, stream.ByteLength);
        Network.SendBypassRPC(target, frame, isReliable);
    }

    /// <summary>
    /// A raw message from the transport: header (flags, view id, RPC id, length) then arguments.
    /// </summary>
    public void BypassRPCReceived(BitStream stream, NetworkPlayer sender)
    {
        // The flags byte is skipped.
        stream.ReadByte();
        HNetworkViewID viewId = new HNetworkViewID(stream);
        byte rpcId = stream.ReadByte();
        // The length is skipped too; the arguments follow directly and are read from the same
        // stream by Invoke.
        stream.ReadInt32();
        HNetworkView view = FindView(viewId);
        // Calls for views this process does not know, for example after a local destroy, are
        // dropped with a warning.
        if (view == null)
        {
            Debug.LogWarning("RPC " + rpcId + " for unknown " + viewId);
            return;
        }
        HNetworkView.RPCCacheRow row;
        if (!view.RPCCacheIdLookup.TryGetValue(rpcId, out row))
        {
            Debug.LogError("RPC id " + rpcId + " not found on " + view.name + " " + viewId);
            return;
        }
        LogRPC("R", view, row.MethodInfo.Name);
        Invoke(view, row, stream, sender);
    }

    /// <summary>
    /// Uses the cached loopback row if its target is still set. Otherwise it builds the RPC
    /// bindings for the view's GameObject, fills the view's caches and looks again, returning null
    /// if the name is still not found.
    /// </summary>
    private HNetworkView.RPCCacheRow GetLocalRow(HNetworkView view, string rpcName)
    {
        HNetworkView.RPCCacheRow row;
        if (view.RPCCacheLocalLoopback.TryGetValue(rpcName, out row) && row.Target != null)
        {
            return row;
        }
        // Views made outside the pool bind their own components on first use.
        var bindings = new List<PooledNetworkObjectConfig.RPCBinding>();
        PooledNetworkObjectConfig.GetRPCBindingCache(view.gameObject, bindings);
        NetworkInstantiateConfigInternal.AssignRPCIDs(bindings, null, null);
        PooledNetworkObjectConfig.InitializeRPCCacheForInstance(bindings, null, view, false);
        view.RPCCacheLocalLoopback.TryGetValue(rpcName, out row);
        return row;
    }

    private static BitStream CopyForReading(BitStream stream)
    {
        // Copies ByteLength bytes of the backing array into a new stream, so the original's data
        // is not shared.
        int length = stream.ByteLength;
        byte[] data = new byte[length];
        Buffer.BlockCopy(stream._data, 0, data, 0, length);
        return new BitStream(data, false);
    }

    /// <summary>
    /// Static RPC methods get a null target. An exception thrown inside the method is unwrapped and
    /// logged against the view, so the sender's loop carries on.
    /// </summary>
    private static void Invoke(HNetworkView view, HNetworkView.RPCCacheRow row, BitStream stream, NetworkPlayer sender)
    {
        object[] args = row.ParamReader.CreateParamsArray(stream, new NetworkMessageInfo(sender));
        try
        {
            row.MethodInfo.Invoke(row.MethodInfo.IsStatic ? null : row.Target, args);
        }
        catch (System.Reflection.TargetInvocationException e)
        {
            Debug.LogException(e.InnerException ?? e, view);
        }
    }

    private void LogRPC(string direction, HNetworkView view, string rpcName)
    {
        if (GameManager.HasInstance() && GameManager.Instance.ServerConfig != null && GameManager.Instance.ServerConfig.ClientRPCLog)
        {
            // Appends one line per call, for example "S 1024 RPCSpawnPrefab" for a send, or "R"
            // for a receive.
            _rpcDump.Append(direction).Append(' ').Append(view.ViewID.Id).Append(' ').Append(rpcName).Append('\n');
        }
    }

    /// <summary>
    /// Adds a marker line to the RPC dump (see the crpcl console command).
    /// </summary>
    public void RPCDump(string marker)
    {
        // A marker line carries the time with two decimals, for example "start 12.50".
        _rpcDump.Append(marker).Append(' ').Append(Time.time.ToString("F2")).Append('\n');
    }

    public void FlushRPCDump()
    {
        // An empty dump logs nothing.
        if (_rpcDump.Length == 0)
        {
            return;
        }
        Debug.Log("RPC dump:\n" + _rpcDump);
        _rpcDump.Length = 0;
    }

    #endregion

    #region Console spawning

    public void SpawnPrefabClient(string query, ushort level, ushort seed, ERarity rarity)
    {
        // The rarity enum goes over the wire as a byte, matching the byte parameter of
        // RPCSpawnPrefab.
        SendToServer("RPCSpawnPrefab", query, level, seed, (byte)rarity);
    }

    public void SpawnBuilderClient(string query, ushort level, ushort seed)
    {
        SendToServer("RPCSpawnBuilder", query, level, seed);
    }

    private void SendToServer(string rpcName, params object[] args)
    {
        // The manager's own network view must have an id before it can send to the server.
        if (networkView == null || networkView.viewID.isUnassigned)
        {
            Debug.LogError("Network manager has no network view, can't send " + rpcName);
            return;
        }
        RPC(rpcName, RPCMode.Server, args);
    }

    [RPC]
    public void RPCSpawnPrefab(string query, ushort level, ushort seed, byte rarity, NetworkMessageInfo info)
    {
        // Only an admin with a player in the world gets a spawn; any other sender and every client
        // process are ignored.
        Transform spawner = GetAdminSpawnPoint(info);
        if (spawner == null)
        {
            return;
        }
        NetworkInstantiateConfigInternal config = Singleton<NetworkObjectPool>.Instance.GetPrefabConfig(query);
        if (config == null)
        {
            Debug.Log("No network prefab named " + query);
            return;
        }
        // NetInstantiate takes the NetworkInstantiateConfig component on the server variant's
        // prefab.
        NetworkInstantiateConfig prefab = config.Server.Prefab.GetComponent<NetworkInstantiateConfig>();
        Vector3 position = spawner.position + spawner.forward * 3f;
        // Server-owned, 3 units in front of the admin and facing the same way. Level and seed are
        // packed into the initial data, and the rarity goes into the extra field.
        NetInstantiate(NetworkPlayer.server, prefab, position, spawner.rotation, SpawnUtilities.PackInitialData(level, seed), rarity, false);
    }

    [RPC]
    public void RPCSpawnBuilder(string query, ushort level, ushort seed, NetworkMessageInfo info)
    {
        Transform spawner = GetAdminSpawnPoint(info);
        if (spawner == null)
        {
            return;
        }
        List<SpawnObjectBuilder> builders = RuntimeHurtDB.Instance.GetOrderedAssetsAssignableToType<SpawnObjectBuilder>();
        SpawnObjectBuilder builder = null;
        int index;
        // A query that parses as an in-range index picks that builder. Example: with 10 builders,
        // "3" picks index 3, while "12" falls through to a case-insensitive name match and takes
        // the first builder whose name contains the query.
        if (int.TryParse(query, out index) && index >= 0 && index < builders.Count)
        {
            builder = builders[index];
        }
        else
        {
            builder = builders.Find(x => x.name.ToLower().Contains(query.ToLower()));
        }
        if (builder == null)
        {
            Debug.Log("No spawn builder named " + query);
            return;
        }
        builder.Spawn(spawner.position + spawner.forward * 3f, spawner.rotation, level, seed);
    }

    private static Transform GetAdminSpawnPoint(NetworkMessageInfo info)
    {
        PlayerSession session = GetSpawnedAdmin(info);
        return session == null ? null : session.WorldPlayerEntity.transform;
    }

    /// <summary>
    /// The sender's session on the server when the sender is an admin with a player in the world, else null.
    /// </summary>
    public static PlayerSession GetSpawnedAdmin(NetworkMessageInfo info)
    {
        // Clients never spawn from these requests, so null is returned.
        if (!Network.isServer)
        {
            return null;
        }
        PlayerSession session = Singleton<GameManager>.Instance.GetSession(info.sender);
        if (session == null || !session.IsAdmin || session.WorldPlayerEntity == null)
        {
            return null;
        }
        return session;
    }

    #endregion
}
