/*
 * Items live in _items under integer ids: CreateItem and CloneItem take the next id from a
 * counter, while LoadItem takes a known id and raises the counter past it. Changes are queued with
 * RegisterComponentUpdate and flushed once per frame by SyncDirty from LateUpdate. On the server,
 * SyncDirty sends full item data to each session whose baseline cache accepts the id, and it
 * raises OnItemUpdated on every peer. On a client, asking for an unknown id adds it to a missing
 * set, and all such ids go to the server in one RPCRequestItems call per frame, answered through
 * RPCItemData. Subscriber sets are pooled objects, taken when an item gets its first subscriber
 * and handed back when it loses its last one or is destroyed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Items.ItemGenerationTypes.Loot;
using Items.ItemGenerationTypes.Manager;
using uLink;
using UnityEngine;
using BitStream = uLink.BitStream;
using Network = uLink.Network;
using NetworkPlayer = uLink.NetworkPlayer;
using NetworkMessageInfo = uLink.NetworkMessageInfo;
using Random = UnityEngine.Random;

/// <summary>
/// The item registry: makes, loads, clones and destroys items under unique ids, keeps the
/// generator and modifier tables, tracks who subscribes to which item, and sends item data to the
/// players that can see it. A client holds placeholder ("dummy") items for ids it has not received
/// yet and asks the server for them.
/// </summary>
public class GlobalItemManager : Singleton<GlobalItemManager>
{
    /// <summary>
    /// Keyed by the GeneratorId that Initialize assigns. RPCGiveItem looks up an id sent by a
    /// client, so both peers must have run Initialize over the same ordered assets.
    /// </summary>
    public Dictionary<int, ItemGeneratorAsset> ItemGenerators = new Dictionary<int, ItemGeneratorAsset>();
    public Dictionary<ushort, ItemObjectMutatorStack> ItemModifiers = new Dictionary<ushort, ItemObjectMutatorStack>();
    public AnimationCurve AmberProtectionCostCurve = new AnimationCurve();
    public readonly HashSet<WorldItemInteractServer> EmptyAuthList = new HashSet<WorldItemInteractServer>();

    /// <summary>
    /// Raised for each item flushed by SyncDirty, for each item read in RPCItemData, and for an
    /// item after DestroyItem has run OnDestroy on it. Handlers must therefore cope with items that
    /// are already destroyed.
    /// </summary>
    public event Action<ItemObject> OnItemUpdated;

    /// <summary>
    /// Holds every live item, placeholders included. There is at most one object per id, and
    /// NewItem overwrites whatever entry its id already had.
    /// </summary>
    private readonly Dictionary<int, ItemObject> _items = new Dictionary<int, ItemObject>();
    /// <summary>
    /// An entry exists only while its set is non-empty. UnSubscribeToItem and DestroyItem remove
    /// the entry and hand the set back to the pool, and CheckItemSubPooling checks this rule.
    /// </summary>
    private readonly Dictionary<int, HashSet<object>> _subscribers = new Dictionary<int, HashSet<object>>();
    /// <summary>
    /// Because this is a set, several registrations of one item within a frame lead to a single
    /// send.
    /// </summary>
    private readonly HashSet<ItemObject> _dirtyItems = new HashSet<ItemObject>();
    /// <summary>
    /// SyncDirty iterates this copy. OnItemUpdated handlers can then register new updates into the
    /// cleared _dirtyItems without changing the collection being walked, and those updates go out
    /// on the next flush.
    /// </summary>
    private readonly List<ItemObject> _dirtyBuffer = new List<ItemObject>();
    /// <summary>
    /// Used only on clients. LoadItem and DestroyItem take ids out, and LateUpdate sends the rest
    /// as one batch.
    /// </summary>
    private readonly HashSet<int> _missingItems = new HashSet<int>();
    /// <summary>
    /// The highest id issued or loaded. Creation pre-increments it, so after Reset the first new id
    /// is 1 and id 0 is never issued.
    /// </summary>
    private int _maxItemId;

    #region Setup

    /// <summary>
    /// Generator and modifier ids are the assets' positions in guid order, the same on every peer.
    /// </summary>
    public void Initialize()
    {
        // Clearing first means a second run of Initialize leaves no entries from an earlier asset
        // list.
        ItemGenerators.Clear();
        List<ItemGeneratorAsset> generators = Singleton<RuntimeHurtDB>.Instance.GetOrderedAssetsAssignableToType<ItemGeneratorAsset>();
        for (int i = 0; i < generators.Count; i++)
        {
            // The id is written back onto the asset, so GiveItemClient can send
            // generator.GeneratorId and the server finds the same asset. For example, the third
            // asset in order gets id 2.
            generators[i].GeneratorId = i;
            ItemGenerators[i] = generators[i];
        }

        ItemModifiers.Clear();
        List<ItemObjectMutatorStack> modifiers = Singleton<RuntimeHurtDB>.Instance.GetOrderedAssetsAssignableToType<ItemObjectMutatorStack>();
        for (int i = 0; i < modifiers.Count; i++)
        {
            modifiers[i].ModifierId = i;
            // The keys are the positions cast to ushort, matching the dictionary's key type.
            ItemModifiers[(ushort)i] = modifiers[i];
        }
    }

    /// <summary>
    /// Clears item, subscription, dirty and missing state, and the next created id is 1 again. The
    /// generator and modifier tables are left as they are.
    /// </summary>
    public void Reset()
    {
        _items.Clear();
        _subscribers.Clear();
        _dirtyItems.Clear();
        _missingItems.Clear();
        _maxItemId = 0;
    }

    public Dictionary<int, ItemGeneratorAsset> GetGenerators()
    {
        return ItemGenerators;
    }

    #endregion

    #region Creation

    public ItemObject CreateItem(ItemGeneratorAsset generator, int stackSize = 1)
    {
        // A missing generator returns null before the counter moves, so no id is used up.
        if (generator == null)
        {
            Debug.LogError("CreateItem without a generator");
            return null;
        }
        // The item is registered under its id first. The stack size is then set before
        // GenerateItem runs, so the generator sees the requested size, and Awake(true) comes last.
        ItemObject item = NewItem(generator, ++_maxItemId);
        item.StackSize = stackSize;
        generator.GenerateItem(item);
        item.Awake(true);
        return item;
    }

    /// <summary>
    /// Splits count into full stacks of the generator's maximum stack size.
    /// </summary>
    public void CreateItemWithStackOverflow(ItemGeneratorAsset generator, List<ItemObject> output, int count)
    {
        // The floor of 1 keeps the loop finishing when MaxStackSize is 0 or negative. For example,
        // a count of 250 with a maximum of 100 yields stacks of 100, 100 and 50, and a count of 0
        // or less adds nothing.
        int maxStack = Mathf.Max(1, generator.DataProvider.MaxStackSize);
        while (count > 0)
        {
            int size = Mathf.Min(count, maxStack);
            output.Add(CreateItem(generator, size));
            count -= size;
        }
    }

    /// <summary>
    /// A new item under a new id with copies of the original's components and generation history.
    /// </summary>
    public ItemObject CloneItem(ItemObject original)
    {
        // The clone shares the generator but is not generated again: its history and components
        // are copied through TryClone into the fresh list that NewItem provides.
        ItemObject clone = NewItem(original.Generator, ++_maxItemId);
        clone.StackSize = original.StackSize;
        if (original.HasGenerationHistory())
        {
            clone.GenerationHistory = original.GenerationHistory.TryClone();
        }
        if (original.UniqueComponents != null)
        {
            for (int i = 0; i < original.UniqueComponents.Count; i++)
            {
                clone.UniqueComponents.Add(original.UniqueComponents[i].TryClone());
            }
        }
        return clone;
    }

    /// <summary>
    /// Makes (or remakes in place, keeping references valid) the item with a known id, ready for
    /// its serialized data; nothing is generated.
    /// </summary>
    public ItemObject LoadItem(ItemGeneratorAsset generator, int itemId, ItemObject existing)
    {
        ItemObject item;
        // Reusing the existing object keeps references held elsewhere pointing at the loaded item.
        // This is how a placeholder from GetItem becomes the real item under the same id.
        if (existing != null)
        {
            existing.Reset();
            item = existing;
            item.UniqueComponents = Singleton<ClassInstancePool>.Instance.GetNewInstance<List<ItemComponentBase>>();
            item.Generator = generator;
            item.ItemId = itemId;
            _items[itemId] = item;
        }
        else
        {
            item = NewItem(generator, itemId);
        }
        // Taking the maximum keeps CreateItem from reissuing a loaded id. For example, loading id
        // 500 while the counter is at 120 makes the next created id 501.
        _maxItemId = Math.Max(_maxItemId, itemId);
        // Once loaded, the id is no longer requested from the server.
        _missingItems.Remove(itemId);
        // Awake gets false here and true in CreateItem, which tells the load path apart from
        // creation.
        item.Awake(false);
        return item;
    }

    private ItemObject NewItem(ItemGeneratorAsset generator, int itemId)
    {
        ItemObject item = new ItemObject();
        // The list comes from the pool and is cleared, because a pooled instance may come back
        // still holding entries.
        item.UniqueComponents = Singleton<ClassInstancePool>.Instance.GetNewInstance<List<ItemComponentBase>>();
        item.UniqueComponents.Clear();
        item.Generator = generator;
        item.ItemId = itemId;
        // Starts at 1, and the creating callers then overwrite it with their own size.
        item.StackSize = 1;
        _items[itemId] = item;
        return item;
    }

    #endregion

    #region Lookup

    /// <summary>
    /// With createDummy an unknown id gets a placeholder item without generator, filled in when its
    /// data arrives.
    /// </summary>
    public ItemObject GetItem(int itemId, bool createDummy = true)
    {
        ItemObject item;
        if (_items.TryGetValue(itemId, out item))
        {
            return item;
        }
        // Id 0 is never issued, so it gets null rather than a placeholder, just as when
        // createDummy is false.
        if (!createDummy || itemId == 0)
        {
            return null;
        }
        // A placeholder has an id but no Generator. GetItemWithoutDummy, SyncDirty,
        // ItemBecameVisibleToPlayer and DestroyItem use the missing Generator to tell placeholders
        // apart.
        item = new ItemObject();
        item.ItemId = itemId;
        _items[itemId] = item;
        RegisterMissingItem(itemId);
        return item;
    }

    /// <summary>
    /// Returns null for placeholders as well as unknown ids, and unlike GetItem it never adds an
    /// entry. Server RPC handlers pass false so that ids sent by a client are not registered.
    /// </summary>
    public ItemObject GetItemWithoutDummy(int itemId, bool registerMissing = true)
    {
        ItemObject item;
        if (_items.TryGetValue(itemId, out item) && item.Generator != null)
        {
            return item;
        }
        if (registerMissing)
        {
            RegisterMissingItem(itemId);
        }
        return null;
    }

    /// <summary>
    /// This enumerates the live dictionary, so creating or destroying items during the enumeration
    /// makes it throw InvalidOperationException.
    /// </summary>
    public Dictionary<int, ItemObject>.Enumerator GetItemEnumeration()
    {
        return _items.GetEnumerator();
    }

    /// <summary>
    /// Client: the id is requested from the server with the next batch.
    /// </summary>
    public void RegisterMissingItem(int itemId)
    {
        // A server has no one to ask, so a missing id is only logged there.
        if (Network.isServer)
        {
            Debug.LogWarning("Item missing on server " + itemId);
            return;
        }
        _missingItems.Add(itemId);
    }

    /// <summary>
    /// Unlike RegisterMissingItem, this is also called for ids that are already loaded, to queue a
    /// fresh copy from the server.
    /// </summary>
    public void RequestFullUpdate(int itemId)
    {
        if (!Network.isServer)
        {
            _missingItems.Add(itemId);
        }
    }

    public void SetMaxItemId(int maxItemId)
    {
        // Only ever raises the counter; a lower value is ignored.
        _maxItemId = Math.Max(_maxItemId, maxItemId);
    }

    #endregion

    #region Destruction

    public void DestroyItem(ItemObject item, bool destroyNested = true)
    {
        if (item == null)
        {
            return;
        }
        ItemObject registered;
        // An object whose id now maps to a different instance is ignored, so a stale reference
        // cannot remove the live item.
        if (!_items.TryGetValue(item.ItemId, out registered) || registered != item)
        {
            return;
        }
        // Placeholders have no Generator, so they are never searched for nested items.
        if (destroyNested && item.Generator != null)
        {
            ItemComponentItemStorage storage = item.GetComponent<ItemComponentItemStorage>();
            if (storage != null)
            {
                for (int i = 0; i < storage.NestedItems.Length; i++)
                {
                    ItemObject nested = storage.NestedItems[i];
                    // Each slot is emptied before the recursive call. The self check stops an item
                    // that is stored in itself from recursing forever.
                    storage.NestedItems[i] = null;
                    if (nested != null && nested != item)
                    {
                        DestroyItem(nested, true);
                    }
                }
            }
        }
        int itemId = item.ItemId;
        // The item is removed from every table before OnDestroy and the event run, so handlers
        // find no entry for its id.
        _items.Remove(itemId);
        _dirtyItems.Remove(item);
        _missingItems.Remove(itemId);
        HashSet<object> subscribers;
        if (_subscribers.TryGetValue(itemId, out subscribers))
        {
            _subscribers.Remove(itemId);
            // The set is emptied before it goes back to the pool, so the pooled object holds no
            // subscribers.
            subscribers.Clear();
            Singleton<ClassInstancePool>.Instance.ReleaseInstanceExplicit(subscribers);
        }
        item.OnDestroy();
        if (OnItemUpdated != null)
        {
            OnItemUpdated(item);
        }
    }

    /// <summary>
    /// After a load: items in no container, not equipped and not nested in another item go.
    /// </summary>
    public void DestroyOrphanedItems()
    {
        // The first pass collects every item that sits in some storage slot. Placeholders are
        // skipped because they have no components to search.
        var nested = new HashSet<ItemObject>();
        var orphans = new List<ItemObject>();
        foreach (var pair in _items)
        {
            if (pair.Value.Generator == null)
            {
                continue;
            }
            ItemComponentItemStorage storage = pair.Value.GetComponent<ItemComponentItemStorage>();
            if (storage != null)
            {
                for (int i = 0; i < storage.NestedItems.Length; i++)
                {
                    if (storage.NestedItems[i] != null)
                    {
                        nested.Add(storage.NestedItems[i]);
                    }
                }
            }
        }
        foreach (var pair in _items)
        {
            ItemObject item = pair.Value;
            // Placeholders can be orphans too. An item nested in another is kept even when its
            // holder is an orphan.
            if (item.GetContainer() == null && !item.IsEquipped && !nested.Contains(item))
            {
                orphans.Add(item);
            }
        }
        for (int i = 0; i < orphans.Count; i++)
        {
            // Nested destruction is off, so the contents of a destroyed orphan stay registered.
            DestroyItem(orphans[i], false);
        }
        if (orphans.Count > 0)
        {
            Debug.Log("Destroyed " + orphans.Count + " orphaned items");
        }
    }

    #endregion

    #region Giving and world items

    public void GiveItem(ItemGeneratorAsset generator, int count, Inventory inventory)
    {
        // A null generator or a count of zero or less gives nothing.
        if (generator == null || count <= 0)
        {
            return;
        }
        var items = new List<ItemObject>();
        CreateItemWithStackOverflow(generator, items, count);
        for (int i = 0; i < items.Count; i++)
        {
            GiveItemWithSpill(items[i], inventory);
        }
    }

    /// <summary>
    /// What the inventory can't take drops next to it.
    /// </summary>
    public void GiveItemWithSpill(ItemObject item, Inventory inventory)
    {
        if (item == null)
        {
            return;
        }
        if (inventory == null)
        {
            Debug.LogWarning("No inventory to give " + item + " to");
            return;
        }
        // A spill is dropped only when GiveItemServer fails and the stack is still above zero, so
        // a failed give that leaves nothing drops nothing.
        if (!inventory.GiveItemServer(item) && item.StackSize > 0)
        {
            SpawnWorldItem(item, inventory);
        }
    }

    public static GameObject SpawnWorldItem(ItemObject item, Inventory near)
    {
        Vector3 direction = Random.insideUnitSphere;
        // Mirroring y upward means the toss never points down. Its speed is at most 2 units per
        // second, since the direction comes from inside a unit sphere.
        direction.y = Mathf.Abs(direction.y);
        return SpawnWorldItem(item, near.transform.position + Vector3.up, direction * 2f);
    }

    public static GameObject SpawnWorldItem(ItemObject item, Vector3 position, Vector3 velocity, bool forceKinematic = false)
    {
        return SpawnWorldItem(item, position, velocity, Random.rotation, forceKinematic);
    }

    public static GameObject SpawnWorldItem(ItemObject item, Vector3 position, Vector3 velocity, Quaternion rotation, bool forceKinematic)
    {
        if (item == null)
        {
            return null;
        }
        return WorldItemServer.SpawnWorldItem(item, position, velocity, rotation, forceKinematic);
    }

    /// <summary>
    /// Drops an item with a small random upward toss and rotation.
    /// </summary>
    public static GameObject SpawnWorldItemNice(ItemObject item, Vector3 position, bool interactable = true)
    {
        if (item == null)
        {
            return null;
        }
        // Horizontal speed is between -1 and 1 and upward speed between 1 and 3, starting half a
        // unit above the given point.
        Vector3 velocity = new Vector3(Random.Range(-1f, 1f), Random.Range(1f, 3f), Random.Range(-1f, 1f));
        return WorldItemServer.SpawnWorldItem(item, position + Vector3.up * 0.5f, velocity, Random.rotation, false, interactable);
    }

    #endregion

    #region Subscriptions and replication

    public void SubscribeToItem(object subscriber, ItemObject item)
    {
        if (item == null || subscriber == null)
        {
            return;
        }
        HashSet<object> subscribers;
        // A pooled set is taken and cleared on the first subscription only. Adding the same
        // subscriber twice still leaves one entry.
        if (!_subscribers.TryGetValue(item.ItemId, out subscribers))
        {
            subscribers = Singleton<ClassInstancePool>.Instance.GetNewInstance<HashSet<object>>();
            subscribers.Clear();
            _subscribers[item.ItemId] = subscribers;
        }
        subscribers.Add(subscriber);
    }

    public void UnSubscribeToItem(object subscriber, ItemObject item)
    {
        HashSet<object> subscribers;
        if (item == null || !_subscribers.TryGetValue(item.ItemId, out subscribers))
        {
            return;
        }
        subscribers.Remove(subscriber);
        // Removing the entry and handing back the emptied set keeps the rule that every stored set
        // is non-empty.
        if (subscribers.Count == 0)
        {
            _subscribers.Remove(item.ItemId);
            Singleton<ClassInstancePool>.Instance.ReleaseInstanceExplicit(subscribers);
        }
    }

    public void RegisterComponentUpdate(ItemObject item)
    {
        RegisterComponentUpdate(item, null, false);
    }

    /// <summary>
    /// Queues the item for the next SyncDirty; forceReEquip unequips an equipped item and equips it afresh.
    /// </summary>
    public void RegisterComponentUpdate(ItemObject item, ItemComponentBase component, bool forceReEquip)
    {
        if (item == null)
        {
            return;
        }
        // Placeholders are queued as well. SyncDirty raises OnItemUpdated for them but sends
        // nothing for them.
        _dirtyItems.Add(item);
        // A re-equip happens only when the item is equipped and has a container whose object
        // carries an EquippedHandlerBase.
        if (forceReEquip && item.IsEquipped && item.GetContainer() != null)
        {
            EquippedHandlerBase handler = item.GetContainer().GetComponent<EquippedHandlerBase>();
            if (handler != null)
            {
                // The handler sees the mismatch on its next notify and equips the item afresh.
                handler.ForceUnEquip(item);
                EquippedHandlerSimulated simulated = handler as EquippedHandlerSimulated;
                if (simulated != null)
                {
                    simulated.Notify();
                }
            }
        }
    }

    /// <summary>
    /// Sends every changed item to the players that know it and raises OnItemUpdated.
    /// </summary>
    public void SyncDirty()
    {
        if (_dirtyItems.Count == 0)
        {
            return;
        }
        // The snapshot is taken and the set cleared before any send or event runs.
        _dirtyBuffer.Clear();
        _dirtyBuffer.AddRange(_dirtyItems);
        _dirtyItems.Clear();
        for (int i = 0; i < _dirtyBuffer.Count; i++)
        {
            ItemObject item = _dirtyBuffer[i];
            // Only the server sends, only for real items, and only when a GameManager exists to
            // list the sessions.
            if (Network.isServer && item.Generator != null && Singleton<GameManager>.HasInstance())
            {
                foreach (var pair in Singleton<GameManager>.Instance.GetSessions())
                {
                    // Only players holding the baseline get the update; the cache entry is refreshed.
                    if (pair.Value.ItemBaselineDirtyCache.SetItemDirty(item.ItemId))
                    {
                        pair.Value.ItemBaselineDirtyCache.SetItemClean(item.ItemId);
                        SendItems(pair.Key, item);
                    }
                }
            }
            if (OnItemUpdated != null)
            {
                OnItemUpdated(item);
            }
        }
        _dirtyBuffer.Clear();
    }

    private void LateUpdate()
    {
        SyncDirty();
        // Requests go out only from a client with an assigned view, so ids stay queued until a
        // view exists. They are copied and cleared before the RPC, so ids found later wait for the
        // next frame.
        if (_missingItems.Count > 0 && !Network.isServer && HasNetworkView())
        {
            var ids = new int[_missingItems.Count];
            _missingItems.CopyTo(ids);
            _missingItems.Clear();
            RPC("RPCRequestItems", RPCMode.Server, ids);
        }
    }

    /// <summary>
    /// The item is now shown on a view (worn, held or lying in the world): everyone who sees the
    /// view gets its data.
    /// </summary>
    public void ItemEquipped(ItemObject item, HNetworkView view)
    {
        // Clients return at once, as do null items and views.
        if (item == null || view == null || !Network.isServer)
        {
            return;
        }
        NetworkGroupData group = Singleton<HNetworkManager>.Instance.GetNetworkGroupData(view);
        if (group != null)
        {
            for (int i = 0; i < group.SubscribedPlayers.Count; i++)
            {
                ItemBecameVisibleToPlayer(item, group.SubscribedPlayers[i]);
            }
        }
        // The owner may be outside the view's group, so it is handled on its own. Server-owned
        // views are skipped.
        if (view.owner != NetworkPlayer.server)
        {
            ItemBecameVisibleToPlayer(item, view.owner);
        }
    }

    /// <summary>
    /// Sends the item's data once; the player's baseline cache remembers what it holds.
    /// </summary>
    public void ItemBecameVisibleToPlayer(ItemObject item, NetworkPlayer player)
    {
        if (item == null || item.Generator == null || !Network.isServer || !Singleton<GameManager>.HasInstance())
        {
            return;
        }
        PlayerSession session = Singleton<GameManager>.Instance.GetSession(player);
        // A player without a session gets nothing. Otherwise the data goes out only when
        // SetItemClean returns true for this id.
        if (session != null && session.ItemBaselineDirtyCache.SetItemClean(item.ItemId))
        {
            SendItems(player, item);
        }
    }

    public void OnPlayerAuthedToStorage(NetworkPlayer player, Inventory inventory)
    {
        if (inventory == null)
        {
            return;
        }
        // Every slot up to Capacity is checked, and empty slots are skipped.
        for (int i = 0; i < inventory.Capacity; i++)
        {
            ItemObject item = inventory.GetSlot(i);
            if (item != null)
            {
                ItemBecameVisibleToPlayer(item, player);
            }
        }
    }

    /// <summary>
    /// Server: the item's new container shows it to its owner and everyone using it.
    /// </summary>
    public void OnItemMovedStorage(ItemObject item)
    {
        Inventory container = item.GetContainer();
        // Clients and items without a container return at once.
        if (container == null || !Network.isServer)
        {
            return;
        }
        HNetworkView view = container.networkView;
        if (view != null && view.owner != NetworkPlayer.server)
        {
            ItemBecameVisibleToPlayer(item, view.owner);
        }
        // The container's authorized users and its view owner both receive the item, and a null
        // user set is tolerated.
        HashSet<WorldItemInteractServer> users = container.GetAuthorizedPlayers();
        if (users != null)
        {
            foreach (WorldItemInteractServer user in users)
            {
                ItemBecameVisibleToPlayer(item, user.Owner);
            }
        }
    }

    private void SendItems(NetworkPlayer player, params ItemObject[] items)
    {
        // Nothing is sent without an assigned view, or when the target is the server itself.
        if (!HasNetworkView() || player == NetworkPlayer.server)
        {
            return;
        }
        BitStreamPooled stream = Singleton<HNetworkManager>.Instance.BitStreamPool.GetNonBufferedRPCLease();
        // The wire format is an Int32 count followed by each full item, and RPCItemData reads it
        // back in the same order.
        stream.Stream.WriteInt32(items.Length);
        for (int i = 0; i < items.Length; i++)
        {
            stream.Stream.WriteFullItem(items[i]);
        }
        RPCS("RPCItemData", player, true, stream);
    }

    private bool HasNetworkView()
    {
        // A view whose id is unassigned cannot carry RPCs. Sending, requesting and client calls
        // all check this first.
        return networkView != null && !networkView.viewID.isUnassigned;
    }

    [RPC]
    public void RPCItemData(BitStream stream, NetworkMessageInfo info)
    {
        if (Network.isServer)
        {
            return;
        }
        // Every item is read so the stream stays aligned. Only items that come back non-null raise
        // OnItemUpdated.
        int count = stream.ReadInt32();
        for (int i = 0; i < count; i++)
        {
            ItemObject item = stream.ReadFullItem();
            if (item != null && OnItemUpdated != null)
            {
                OnItemUpdated(item);
            }
        }
    }

    [RPC]
    public void RPCRequestItems(int[] itemIds, NetworkMessageInfo info)
    {
        // This runs only on the server, and only for a sender that has a session.
        if (!Network.isServer)
        {
            return;
        }
        PlayerSession session = Singleton<GameManager>.Instance.GetSession(info.sender);
        if (session == null)
        {
            return;
        }
        for (int i = 0; i < itemIds.Length; i++)
        {
            // Placeholders and unknown ids are skipped without being registered as missing.
            ItemObject item = GetItemWithoutDummy(itemIds[i], false);
            if (item != null)
            {
                // Marking the id clean before the send matches the state ItemBecameVisibleToPlayer
                // leaves.
                session.ItemBaselineDirtyCache.SetItemClean(item.ItemId);
                SendItems(info.sender, item);
            }
        }
    }

    #endregion

    #region Client requests

    public void NameItemClient(ItemObject target, ItemObject parent, string name)
    {
        // Only ids and plain values are sent; the server looks the items up and checks the
        // sender's authority over them. The item arguments must not be null.
        SendToServer("RPCNameItem", target.ItemId, parent.ItemId, name);
    }

    public void ColorItemClient(ItemObject target, Color color1, Color color2, Color color3, ItemObject consumable)
    {
        SendToServer("RPCColorItem", target.ItemId, color1, color2, color3, consumable.ItemId);
    }

    public void ExecuteItemContextMenuOnServer(ItemObject item, string text)
    {
        SendToServer("RPCItemContextMenu", item.ItemId, text);
    }

    public void GiveItemClient(ItemGeneratorAsset generator, int count, ushort quality, int rarity)
    {
        // GeneratorId comes from Initialize, so it matches the server's key only when both peers
        // loaded the same assets.
        SendToServer("RPCGiveItem", generator.GeneratorId, count, quality, rarity);
    }

    public void GiveLootRollClient(int lootTreeIndex, ushort quality, int rarity)
    {
        SendToServer("RPCGiveLootRoll", lootTreeIndex, quality, rarity);
    }

    private void SendToServer(string rpcName, params object[] args)
    {
        if (!HasNetworkView())
        {
            Debug.LogError("Item manager has no network view, can't send " + rpcName);
            return;
        }
        // The arguments go in the order of the parameters of the named RPC.
        RPC(rpcName, RPCMode.Server, args);
    }

    private ItemObject GetAuthorizedItem(int itemId, NetworkPlayer sender)
    {
        ItemObject item = GetItemWithoutDummy(itemId, false);
        // An item must be real, must sit in a container, and that container must report authority
        // for the sender. Otherwise the handler gets null.
        if (item == null || item.GetContainer() == null || !item.GetContainer().HasAuthority(sender))
        {
            return null;
        }
        return item;
    }

    [RPC]
    public void RPCNameItem(int targetId, int parentId, string name, NetworkMessageInfo info)
    {
        ItemObject target = GetAuthorizedItem(targetId, info.sender);
        ItemObject parent = GetAuthorizedItem(parentId, info.sender);
        // The parent must also pass the authority check and must carry a name applier before the
        // name is applied.
        ItemComponentNameApplier applier = parent == null ? null : parent.GetComponent<ItemComponentNameApplier>();
        if (target != null && applier != null)
        {
            applier.ApplyToItemServer(target, parent, name);
        }
    }

    [RPC]
    public void RPCColorItem(int targetId, Color color1, Color color2, Color color3, int consumableId, NetworkMessageInfo info)
    {
        ItemObject target = GetAuthorizedItem(targetId, info.sender);
        ItemObject consumable = GetAuthorizedItem(consumableId, info.sender);
        // The consumable needs a color applier and the target needs custom colors. Only then are
        // the three colours set, the target invalidated and one consumable used up.
        if (target == null || consumable == null || consumable.GetComponent<ItemComponentColorApplier>() == null)
        {
            return;
        }
        ItemComponentCustomColors colors = target.GetComponent<ItemComponentCustomColors>();
        if (colors == null)
        {
            return;
        }
        colors.Color1 = color1;
        colors.Color2 = color2;
        colors.Color3 = color3;
        colors.Invalidate(target);
        consumable.ReduceStackSize(1);
    }

    [RPC]
    public void RPCItemContextMenu(int itemId, string text, NetworkMessageInfo info)
    {
        ItemObject item = GetAuthorizedItem(itemId, info.sender);
        if (item == null)
        {
            return;
        }
        // Entries are matched by their displayed text. The first entry that runs on the server, is
        // enabled and has an action is executed, and the search stops there.
        IList<ItemComponentBase> components = item.GetComponents<ItemComponentBase>(new List<ItemComponentBase>());
        for (int i = 0; i < components.Count; i++)
        {
            List<ItemComponentBase.ContextMenuData> entries = components[i].GetContextMenuItems(item);
            if (entries == null)
            {
                continue;
            }
            for (int j = 0; j < entries.Count; j++)
            {
                ItemComponentBase.ContextMenuData entry = entries[j];
                if (entry.ExecuteOnServer && !entry.Disabled && entry.Text == text && entry.Action != null)
                {
                    entry.Action(item);
                    return;
                }
            }
        }
    }

    [RPC]
    public void RPCGiveItem(int generatorId, int count, ushort quality, int rarity, NetworkMessageInfo info)
    {
        // Storage is non-null only for a spawned admin, and an unknown generator id is ignored.
        Inventory storage = GetAdminStorage(info);
        ItemGeneratorAsset generator;
        if (storage == null || !ItemGenerators.TryGetValue(generatorId, out generator))
        {
            return;
        }
        // When the generator has a spawn-source block, its quality, rarity, position and a seed
        // are set before GiveItem creates the stacks. The integer Range excludes its maximum, so
        // the seed runs from 0 to 65534.
        var block = generator.GetConfigurationBlock<ItemGeneratorConfigurationBlock>() as ItemGeneratorConfigurationBlockSpawnSource;
        if (block != null)
        {
            block.SourceData = new SpawnEventSourceData(quality, (ERarity)rarity, storage.transform.position);
            block.Seed = (ushort)Random.Range(0, ushort.MaxValue);
        }
        GiveItem(generator, count, storage);
    }

    [RPC]
    public void RPCGiveLootRoll(int lootTreeIndex, ushort quality, int rarity, NetworkMessageInfo info)
    {
        Inventory storage = GetAdminStorage(info);
        List<LootTree> trees = Singleton<RuntimeHurtDB>.Instance.GetOrderedAssetsAssignableToType<LootTree>();
        // The index counts into the same ordered loot tree list on every peer, and an index
        // outside it is ignored.
        if (storage == null || lootTreeIndex < 0 || lootTreeIndex >= trees.Count || LootCalculator.Instance == null)
        {
            return;
        }
        List<ItemObject> items = LootCalculator.Instance.RollConfig(trees[lootTreeIndex], new SpawnEventSourceData(quality, (ERarity)rarity, storage.transform.position));
        for (int i = 0; i < items.Count; i++)
        {
            GiveItemWithSpill(items[i], storage);
        }
    }

    private static Inventory GetAdminStorage(NetworkMessageInfo info)
    {
        // Null when the sender is not a spawned admin.
        PlayerSession session = HNetworkManager.GetSpawnedAdmin(info);
        return session == null ? null : session.WorldPlayerEntity.Storage;
    }

    #endregion

    #region Debug dumps

    public void DumpAllItemSubscribers()
    {
        var builder = new StringBuilder("Item subscribers:\n");
        foreach (var pair in _subscribers)
        {
            AppendSubscribers(builder, pair.Key, pair.Value);
        }
        Debug.Log(builder.ToString());
    }

    public void DumpAllZeroSubs()
    {
        var builder = new StringBuilder("Items without subscribers:\n");
        int count = 0;
        foreach (var pair in _items)
        {
            HashSet<object> subscribers;
            // An item counts here when it has no subscription entry; stored sets are non-empty by
            // rule, so the count check rarely matters.
            if (!_subscribers.TryGetValue(pair.Key, out subscribers) || subscribers.Count == 0)
            {
                builder.AppendLine(pair.Key + " " + pair.Value);
                count++;
            }
        }
        builder.AppendLine("Total: " + count);
        Debug.Log(builder.ToString());
    }

    public void DumpAmberSubs()
    {
        ItemGeneratorAsset amber = Singleton<RuntimeAssetManager>.Instance.RefList.AmberItem;
        var builder = new StringBuilder("Amber item subscribers:\n");
        foreach (var pair in _subscribers)
        {
            ItemObject item;
            // Matches by generator reference against the amber item asset.
            if (_items.TryGetValue(pair.Key, out item) && item.Generator == amber)
            {
                AppendSubscribers(builder, pair.Key, pair.Value);
            }
        }
        Debug.Log(builder.ToString());
    }

    /// <summary>
    /// Subscription sets are pooled: every live set must be non-empty and belong to a live item.
    /// </summary>
    public void CheckItemSubPooling()
    {
        int errors = 0;
        var seen = new HashSet<HashSet<object>>();
        foreach (var pair in _subscribers)
        {
            if (!_items.ContainsKey(pair.Key))
            {
                Debug.LogError("Subscriptions for destroyed item " + pair.Key);
                errors++;
            }
            if (pair.Value.Count == 0)
            {
                Debug.LogError("Empty subscription set kept for item " + pair.Key);
                errors++;
            }
            // The seen set holds set instances, so one pooled set stored under two ids is
            // reported.
            if (!seen.Add(pair.Value))
            {
                Debug.LogError("Subscription set shared by several items, at " + pair.Key);
                errors++;
            }
        }
        Debug.Log("Checked " + _subscribers.Count + " subscription sets, " + errors + " errors");
    }

    private void AppendSubscribers(StringBuilder builder, int itemId, HashSet<object> subscribers)
    {
        ItemObject item;
        // The result of TryGetValue is ignored. An id with no live item prints as "(destroyed)".
        _items.TryGetValue(itemId, out item);
        builder.Append(itemId).Append(' ').Append(item != null ? item.ToString() : "(destroyed)").Append(": ").Append(subscribers.Count).Append('\n');
        foreach (object subscriber in subscribers)
        {
            builder.Append("\t").Append(subscriber).Append('\n');
        }
    }

    #endregion
}
