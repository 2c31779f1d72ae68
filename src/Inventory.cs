using System;
using System.Collections.Generic;

using Oxide.Core;

using UnityEngine;

using uLink;

using Random = UnityEngine.Random;
using Network = uLink.Network;
using NetworkPlayer = uLink.NetworkPlayer;
using BitStream = uLink.BitStream;
using NetworkMessageInfo = uLink.NetworkMessageInfo;
using RPCMode = uLink.RPCMode;

/// <summary>
/// Handles serialising inventory positions for an array of items.
/// </summary>
[SDKScript]
public class Inventory : SlowUpdater, IComponentSerializable, IClientSpawnCallback, ILateUpdateCallback
{
    public delegate void InvalidatedEventHandler(Inventory i);

    public const int MAX_ITEMS = 500;

    public event InvalidatedEventHandler Invalidated;

    public int UISlotOffset;

    public List<LootConfigSimple> StartingLoot;

    public int SyncSuspendStackIndex { get; private set; }

    public bool ProxiesRequireSync;
    public float ItemTickDelay = 3.0f;

    public int ColumnCount = 5;
    public int DefaultCapacity = 1;
    protected Dictionary<int, Coord> SlotOffsets = new Dictionary<int, Coord>();

    public StorageConfig StorageConfig;
    public LootTree StartingItemLootConfig;

    public Vector3 DropOffset;

    private byte[] _spawnItemsBuffer = null;
    private bool _hasItem;
    private readonly HashSet<WorldItemInteractServer> _cleanUsers;
    private bool _forceInvalidate;
    private VehiclePassenger _driverToBeNotifiedOnPickup;

    public virtual bool Enabled
    {
        get { return __enabled; }
        set
        {
            // Setting the same value does nothing and does not invalidate.
            if (__enabled != value)
            {
                if (Network.isClient && !value)
                {
                    Debug.LogWarning("Generally not meant to disable a storage client side.");
                }

                __enabled = value;
                Invalidate();
            }
        }
    }

    private bool __enabled = true;

    public Coord AutomoveRestriction { get; set; }

    public int Capacity
    {
        get { return __capacity; }
        private set
        {
            // An unchanged capacity is ignored, so no invalidation is triggered.
            if (value == __capacity)
            {
                return;
            }

            __capacity = value;
            Invalidate();
        }
    }

    private int __capacity;
    private BaseUsableDevice __usableBase;
    private EntityStats __stats;

    private BaseUsableDevice UsableBase
    {
        get
        {
            if (__usableBase == null)
            {
                __usableBase = GetComponent<BaseUsableDevice>();
            }

            return __usableBase;
        }
    }

    public EntityStats Stats
    {
        get
        {
            if (__stats == null)
            {
                __stats = GetComponent<EntityStats>();
            }

            return __stats;
        }
    }

    protected ItemObject[] Items { get; set; }

    public Inventory()
    {
        _cleanUsers = new HashSet<WorldItemInteractServer>();
        // The backing array always has MAX_ITEMS cells. Capacity only limits how many are in use.
        Items = new ItemObject[MAX_ITEMS];
    }

    public virtual void Awake()
    {
        _spawnItemsBuffer = null;
        if (UsableBase != null)
        {
            // Both touching and using the device trigger the same handler.
            UsableBase.OnStartTouch += OnStartTouch;
            UsableBase.OnBeginUseEvent += OnBeginUseEvent;
        }

        if (StorageConfig == null)
        {
            var refList = Singleton<RuntimeAssetManager>.Instance.RefList;
            if (refList != null)
            {
                // The default storage config is only used when none is assigned.
                StorageConfig = refList.DefaultStorageConfig;
            }
        }
    }

    public void NotifyDriverOnPickup(VehiclePassenger passenger)
    {
        _driverToBeNotifiedOnPickup = passenger;
    }

    public override void NetworkStart()
    {
        // Reset order matters. Capacity must be set before starting loot is given, because
        // GiveItemServer only fills slots below Capacity.
        Enabled = true;
        InventoryUtilities.ClearItems(this);
        SetCapacity(DefaultCapacity);
        GiveStartingLoot();

        SyncSuspendStackIndex = 0;
        _cleanUsers.Clear();
        _spawnItemsBuffer = null;
        Singleton<HNetworkManager>.Instance.RegisterSpawnCallback(this, networkView, true);
    }

    /// <summary>
    /// HNetwork Spawn callback, called when a client is receieving this object
    /// </summary>
    public void ClientSpawningObject(NetworkPlayer player)
    {
        // We know we need to sync any visible items, which can kick off good sized sync messages for vehicles etc
        // so trigger those methods now to make sure we're synced before gameplay starts
        for (int l_slot = 0; l_slot < Items.Length; l_slot++)
        {
            // Only equipped items are announced to the joining player.
            ItemObject l_item = Items[l_slot];
            if (l_item == null || l_item.IsEquipped == false)
            {
                continue;
            }
            Singleton<GlobalItemManager>.Instance.ItemBecameVisibleToPlayer(l_item, player);
        }
    }

    public void SuspendSync()
    {
        // Suspensions nest. Sync only resumes after a matching number of ResumeSync calls.
        SyncSuspendStackIndex += 1;
    }

    public void ResumeSync()
    {
        // Clamped so that an extra ResumeSync never drives the counter below zero.
        SyncSuspendStackIndex = Mathf.Max(SyncSuspendStackIndex - 1, 0);
    }

    public void GiveAllTo(Inventory storable, bool forceFirstRowVal = false)
    {
        if (Network.isServer)
        {
            for (int i = 0; i < Capacity; i++)
            {
                var item = GetSlot(i);
                if (item != null)
                {
                    // Items that do not fit are spawned as world items at the destination. Either
                    // way they are then removed from this inventory.
                    if (!storable.GiveItemServer(item, 0, Int32.MaxValue, false, forceFirstRowVal))
                    {
                        // We were unable to fit it into the destination, spill it out on the floor
                        GlobalItemManager.SpawnWorldItem(item, storable);
                    }
                    InventoryUtilities.RemoveItem(this, item);
                }
            }

            Invalidate();
            storable.Invalidate();
        }
        else
        {
            object[] args = new object[]
                {
                    storable.networkView.viewID
                };
            RPC("RPCGiveAllTo", RPCMode.Server, args);
        }
    }

    [uLink.RPC]
    private void RPCGiveAllTo(BitStream stream, NetworkMessageInfo info)
    {
        if (!HasAuthority(info.sender))
        {
            Debug.Log("Client trying to do something its not allowed. 15");
            return;
        }
        // read data
        HNetworkViewID sourceNetworkID = stream.ReadHNetworkViewID();
        HNetworkView sourceNetworkView = Singleton<HNetworkManager>.Instance.FindView(sourceNetworkID);
        if (sourceNetworkView == null)
        {
            Debug.Log("Client trying to move item in unknown storage: " + sourceNetworkID);
            return;
        }
        Inventory sourceInventory = sourceNetworkView.gameObject.GetComponent<Inventory>();
        if (sourceInventory == null)
        {
            Debug.Log("Client trying to move item gameobject that has no storage: " + sourceNetworkID);
            return;
        }
        // The sender needs authority over both this inventory and the one named in the message.
        if (!HasAuthority(info.sender) || !sourceInventory.HasAuthority(info.sender))
        {
            // If this is triggering, perhaps the reference thats causing the authority change should be swapped out
            Debug.Log("Client trying to do something its not allowed");
            return;
        }

        // The RPC is received by the inventory being emptied. The view ID names the destination.
        // forceFirstRowVal is not sent, so the server always uses false.
        GiveAllTo(sourceInventory);
    }

    private void OnBeginUseEvent(WorldItemInteractServer interact)
    {
        OnStartTouch(interact);
    }

    private void OnStartTouch(WorldItemInteractServer player)
    {
        // Authorisation is fired before the sync so the containers exist when the items arrive.
        // The user is then tracked in _cleanUsers.
        if (ProxiesRequireSync)
        {
            // Will fire the invalidate event on the InventoryMarker, causing the containers to be spawned on the inventory
            Singleton<GlobalItemManager>.Instance.OnPlayerAuthedToStorage(player.Owner, this);

            SyncPlayer(player.Owner);

            _cleanUsers.Add(player);
        }
    }

    public void GiveStartingLoot()
    {
        // No loot is rolled on clients or while a save is loading, because loaded data supplies
        // the contents.
        if (!Network.isServer || Singleton<GameSerializer>.Instance.IsLoading)
        {
            return;
        }
        //Make sure there is no IDs from the previous loot spawn
        if (_spawnItemsBuffer != null)
        {
            BitStream stream = new BitStream(_spawnItemsBuffer, false);
            ReadItemsFromStream(stream);
            Invalidate();
        }
        else
        {
            // Without a loot tree the StartingLoot list is not given either.
            if (StartingItemLootConfig == null)
            {
                return;
            }
            var count = 0;
            var items = LootCalculator.Instance.RollConfig(StartingItemLootConfig);

            count = items.Count;

            for (int i = 0; i < count; i++)
            {
                GiveItemServer(items[i], 0, Int32.MaxValue, true);
            }
            for (int i = 0; i < StartingLoot.Count; i++)
            {
                var item = Singleton<GlobalItemManager>.Instance.CreateItem(StartingLoot[i].Item, StartingLoot[i].Count);
                GiveItemServer(item, 0, Int32.MaxValue, true);
            }
        }
    }

    public override float SlowUpdate(float tickSizes)
    {
        // SlowUpdate reports no cost while the last late update found no items.
        if (!_hasItem)
        {
            return 0f;
        }

        var cost = 0f;
        if (Network.isServer && Stats != null)
        {
            for (int i = 0; i <= Capacity; i++)
            {
                var item = GetSlot(i);
                if (item != null)
                {
                    var transition = item.GetComponent<ItemComponentTransition>();
                    if (transition != null)
                    {
                        // Each item with a transition costs 0.005 plus its own tick cost. The sum
                        // is rounded to a whole number, so totals under 0.5 report 0.
                        cost += 0.005f;
                        cost += transition.ApplyEffectTick(item, this, tickSizes);
                    }
                }
            }
        }
        else
        {
            // Clients and inventories without stats stop slow updates entirely.
            StopSlowUpdate();
        }

        return Mathf.Round(cost);
    }

    protected void SyncItems()
    {
        // Sync is skipped while suspended. Callers rely on Invalidate to trigger it again once
        // resumed.
        if (SyncSuspendStackIndex > 0)
        {
            return;
        }

        if (!Network.isServer)
        {
            throw new Exception("Can't sync items from client to server");
        }
        bool isMine = this.networkView.isMine;
        if (!ProxiesRequireSync)
        {
            if (isMine)
            {
                return;
            }
        }
        // An inventory owned by a client is synced to that owner. One owned by the server is
        // synced to everyone currently interacting with it, and only when ProxiesRequireSync is
        // set.
        if (isMine == false)
        {
            SyncPlayer(this.networkView.owner);
        }
        else
        {
            foreach (var user in UsableBase.GetCurrentlyInteracting())
            {
                if (user != null)
                {
                    SyncPlayer(user.Owner);
                }
            }
        }
    }

    public virtual HashSet<WorldItemInteractServer> GetAuthorizedPlayers()
    {
        if (!networkView.isMine || UsableBase == null)
        {
            return Singleton<GlobalItemManager>.Instance.EmptyAuthList;
        }

        return UsableBase.GetCurrentlyInteracting();
    }

    protected void SyncPlayer(NetworkPlayer player)
    {
        Singleton<GlobalItemManager>.Instance.SyncDirty();
        var stream = Singleton<HNetworkManager>.Instance.BitStreamPool.GetNonBufferedRPCLease();
        WriteItemsToStream(stream.Stream);
        RPCS("RPCSyncItems", player, true, stream);
    }

    public void WriteItemsToStream(BitStream stream)
    {
        // Wire layout, which ReadItemsFromStream reads back in the same order: enabled flag,
        // capacity (UInt16), column count (one byte, so it must stay within 0..255), entry count
        // (UInt16), then one Int16 slot index plus item reference per entry.
        stream.WriteBoolean(Enabled);
        stream.WriteUInt16((UInt16)Capacity);
        stream.WriteByte((Byte)ColumnCount);
        // The reader loops exactly this many times, so this count must equal the number of entries
        // the loop below writes.
        stream.WriteUInt16((UInt16)this.GetTotalItemCount());

        // Only slots below Capacity are written. Items held in higher array cells are not sent or
        // saved.
        for (int i = 0; i < Capacity; i++)
        {
            var item = GetSlot(i);
            if (item != null)
            {
                stream.WriteInt16((Int16)i);
                ItemSerializer.WriteBaseItemObjectRef(stream, item);
            }
        }
    }

    [uLink.RPC]
    public void RPCSyncItems(BitStream stream, NetworkMessageInfo info)
    {
        // Item syncs arriving on the server are ignored. The server's own state is authoritative.
        if (Network.isServer)
        {
            return;
        }
        ReadItemsFromStream(stream);
        Invalidate();
    }

    public void ReadItemsFromStream(BitStream stream)
    {
        // Suspending sync makes the many Invalidate calls made while rebuilding only defer the
        // late update. FireLateUpdate keeps re-registering until ResumeSync brings the counter
        // back to zero.
        SuspendSync();

        var isEnabled = stream.ReadBoolean();
        if (__enabled != isEnabled)
        {
            __enabled = isEnabled;
            Invalidate();
        }

        var capacity = stream.ReadUInt16();
        ColumnCount = stream.ReadByte();

        // Use the setter to invalidate
        SetCapacity(capacity);
        var count = stream.ReadUInt16();

        InventoryUtilities.ClearItems(this);
        // Offsets must be cleared before items are placed, because ExpandSlot skips any slot whose
        // offset is already non-zero.
        SlotOffsets.Clear();

        for (int i = 0; i < count; i++)
        {
            // The index comes straight from the stream and is used as an array index. It must lie
            // within 0..MAX_ITEMS-1.
            short index = stream.ReadInt16();
            ItemObject item = ItemSerializer.ReadBaseItemObjectRef(stream);

            // Only the root cell is filled from the stream. ExpandSlot fills the remaining cells
            // of multi-cell items.
            Items[index] = item;

            //Make sure any spatial generated stuff is verified
            if (item.Generator != null)
            {
                ExpandSlot(index);
            }

            TakeOwnershipOfItem(Items[index]);
        }

        CheckSlotValidity();
        ResumeSync();
    }

    private void ExpandSlot(int slotNum)
    {
        var item = Items[slotNum];

        // Expansion only applies to a root cell that is not yet expanded, that sits in a spatial
        // slot, and that holds an item larger than 1x1.
        if (item == null || item.Generator == null || GetSlotOffset(slotNum) != Coord.Zero || !StorageConfig.GetSlot(slotNum).Spatial || item.Generator.GetIconSize() == Coord.One)
        {
            return;
        }

        var topLeft = this.GetCoordFromIndex(slotNum);
        var size = item.Generator.GetIconSize();
        for (int xp = 0; xp < size.X; xp++)
        {
            for (int yp = 0; yp < size.Y; yp++)
            {
                Coord offset = new Coord(topLeft.X + xp, topLeft.Y + yp);
                int index = this.GetIndexFromCoord(offset);
                var occupant = Items[index];
                // A cell held by a different item is left alone with a warning. That part of the
                // footprint stays unclaimed rather than overwriting the other item.
                if (occupant != null && !ReferenceEquals(occupant, item))
                {
                    Debug.LogWarning(
                        string.Format("Slot offset conflicting with item, something wrong {0} - was {1}", slotNum,
                                      Items[slotNum]), this);
                    continue;
                }

                Items[index] = item;
                // Each covered cell holds the same item reference, plus its offset from the
                // top-left. For example, cell (2,3) of a 2x3 item placed at (1,1) gets offset
                // (1,2).
                SlotOffsets[index] = new Coord(xp, yp);
            }
        }
    }

    public void TakeOwnershipOfItem(ItemObject item)
    {
        if (item == null)
        {
            Debug.Log("Can't take ownership of null item");
            return;
        }
        // null is a valid value here, if we have data from old versions
        var oldContainer = item.GetContainer();

        // Take ownership of any editables
        if (oldContainer != null && !ReferenceEquals(oldContainer, this))
        {
            InventoryUtilities.RemoveItem(oldContainer, item);
        }

        item.ChangeContainer(this);
    }

    public IEnumerable<int> SlotIterator(bool rowFirst)
    {
        if (rowFirst)
        {
            for (int i = 0; i < Capacity; i++)
            {
                yield return i;
            }
        }
        else
        {
            // Column-first order still yields the first UISlotOffset indices in plain order before
            // walking columns. Each column is walked downward until its index reaches Capacity.
            for (int i = 0; i < UISlotOffset; i++)
            {
                yield return i;
            }

            // Column first iteration
            for (int x = 0; x < ColumnCount; x++)
            {
                for (int y = 0;; y++)
                {
                    Coord coord = new Coord(x, y);
                    var index = this.GetIndexFromCoord(coord);
                    if (index >= this.Capacity)
                    {
                        break;
                    }

                    yield return index;
                }
            }
        }
    }

    public bool GiveItemServer(ItemObject newItem, int minSlot = 0, int maxSlot = Int32.MaxValue, bool canFillReadonly = false, bool forceRowFirstSort = false)
    {
        if (!Network.isServer)
        {
            throw new Exception("Can't give items from client to server");
        }
        // A null item counts as successfully given.
        if (newItem == null)
        {
            Debug.Log("Item Null");
            return true;
        }
        // Two options for stackable items
        // Look for slots with the same items and stack it into that first
        // If that fails then search for compatible slots in row first order and find a place everything will fit in
        if (newItem.GetMaxStackSize() > 1)
        {
            for (int i = 0; i < Capacity; i++)
            {
                // maxSlot is inclusive. The default Int32.MaxValue covers every slot below
                // Capacity.
                if (i < minSlot || i > maxSlot)
                {
                    continue;
                }
                var item = GetSlot(i);
                if (item != null && item.StacksWith(newItem))
                {
                    int restriction = this.GetSlotConf(i).GetStackRestriction();
                    int startStack = newItem.StackSize;
                    item.AddToStack(ref newItem, restriction);
                    // AddToStack nulls newItem when it absorbs all of it. In that case the whole
                    // starting stack counts as moved.
                    int moved = (newItem != null) ? startStack - newItem.StackSize : startStack;

                    if (moved != 0)
                    {
                        ItemReceivedNotification(item, moved);
                    }

                    if (newItem == null)
                    {
                        Invalidate();
                        return true;
                    }
                }
            }
        }
        //~Stackable items

        bool rowFirstSort;
        // Things that are taller than wide are to be placed row first (eg inventory), things wider than tall are to be placed column first (known as New Vegas)
        // So this is a hack, considering not updating the database with that result. if (the slots has more rows than columns (row first), or if the item is taller than wide) and the item is square or taller than wide
        rowFirstSort = forceRowFirstSort || newItem.GetIconSize().Y > 1;

        // DUPLICATED CODE! Because I can't figure out how to make iterators skip ahead and a null enumerable crashes.
        // 3rd Layer, look for compatible slots with nothing in them and put it there
        foreach (var i in this.SlotIterator(rowFirstSort))
        {
            if (i < minSlot || i > maxSlot)
            {
                continue;
            }
            StorageSlotConfig config = this.GetSlotConf(i);
            if (!config.CheckCompatability(newItem))
            {
                continue;
            }

            if (!this.CanPut(i) && !canFillReadonly)
            {
                continue;
            }

            if (!this.HasSpace(i, newItem.GetIconSize(), newItem))
            {
                continue;
            }

            var defaultStackSize = config.GetStackRestriction();
            // On the first pass, an empty restricted slot is skipped for a full-range give into an
            // inventory not owned by the server. Such gives prefer general slots, and the pass
            // below is the fallback.
            if ((minSlot == 0 && config.SlotRestrictions.Count != 0) &&
                GetSlot(i) == null &&
                networkView.isMine == false)
            {
                continue;
            }

            // if minSlot isn't 0 we're in a secondary storage
            // if we can modify this storage locally and it has a restriction, allow it - its needed for crafting and drinking
            // lastly, ensure we're not storing something with size restrictions in a storable that isn't private/currency


            if (GetSlot(i) == null)
            {
                // The receipt notification is sent for the whole incoming stack before any part of
                // it is cut down to the slot restriction.
                ItemReceivedNotification(newItem, newItem.StackSize);
                // When the stack exceeds the slot restriction, the item is handed to
                // GiveItemWithSpill and false is returned, even though the item has been passed
                // on.
                if (newItem.StackSize > defaultStackSize)
                {
                    newItem.ReduceStackSize(defaultStackSize);
                    Singleton<GlobalItemManager>.Instance.GiveItemWithSpill(newItem, this);
                    return false;
                }
                else
                {
                    SetSlot(i, newItem);
                    return true;
                }
            }
        }

        // 4th Layer, look for compatible slots with the wrong items and put it there
        foreach (var i in this.SlotIterator(rowFirstSort))
        {
            if (i < minSlot || i > maxSlot)
            {
                continue;
            }
            StorageSlotConfig config = this.GetSlotConf(i);
            if (!config.CheckCompatability(newItem))
            {
                continue;
            }

            if (!this.CanPut(i) && !canFillReadonly)
            {
                continue;
            }

            if (!this.HasSpace(i, newItem.GetIconSize(), newItem))
            {
                continue;
            }

            var defaultStackSize = config.GetStackRestriction();
            // The second pass only considers empty slots that carry restrictions. It picks up what
            // the first pass skipped.
            if (config.SlotRestrictions.Count != 0 && GetSlot(i) == null)
            {
                ItemReceivedNotification(newItem, newItem.StackSize);
                if (newItem.StackSize > defaultStackSize)
                {
                    newItem.ReduceStackSize(defaultStackSize);
                    Singleton<GlobalItemManager>.Instance.GiveItemWithSpill(newItem, this);
                    return false;
                }
                else
                {
                    SetSlot(i, newItem);
                    return true;
                }
            }
        }

        Singleton<AlertManager>.Instance.GenericTextNotificationServer("Alerts/Storage Full", networkView.owner);

        return false;
    }

    public void ItemReceivedNotification(ItemObject item, int count)
    {
        // The pickup driver is notified only while its passenger is still present.
        if (_driverToBeNotifiedOnPickup != null && _driverToBeNotifiedOnPickup.Passenger != null)
        {
            // Stop notifying if our driver goes away
            var nv = _driverToBeNotifiedOnPickup.Passenger.HNetworkView();
            if (nv != null)
            {
                Singleton<AlertManager>.Instance.ItemReceivedServer(item, count, nv.owner);
            }
        }

        // The owner is notified unless the inventory belongs to the server.
        if (networkView.owner != NetworkPlayer.server)
        {
            Singleton<AlertManager>.Instance.ItemReceivedServer(item, count, networkView.owner);
        }
    }

    public void Invalidate(bool force = false)
    {
        Singleton<LoadBalancer>.Instance.RegisterForLateUpdate(this);
        // Force is OR-ed in, so a forced request survives later unforced ones until FireLateUpdate
        // consumes it.
        _forceInvalidate |= force;
    }

    public void PurgeEmptyItems()
    {
        if (!Network.isServer)
        {
            return;
        }
        for (int i = 0; i < Capacity; ++i)
        {
            ItemObject item = GetSlot(i);
            if (item != null)
            {
                if (item.StackSize <= 0)
                {
                    SetSlot(i, null);
                }
            }
        }
    }

    public void FireLateUpdate()
    {
        if (!gameObject.activeInHierarchy ||
            !Singleton<GameManager>.HasInstance() ||
            Singleton<GameManager>.Instance.IsShuttingDown())
        {
            return;
        }

        // While sync is suspended the update is deferred by re-registering for the next late
        // update. A forced invalidate runs anyway.
        if (SyncSuspendStackIndex > 0 && !_forceInvalidate)
        {
            Singleton<LoadBalancer>.Instance.RegisterForLateUpdate(this);
            return;
        }

        // The force flag is consumed here, so a force applies to one late update only.
        _forceInvalidate = false;
        _hasItem = false;

        // Pruning empties
        PurgeEmptyItems();

        for (int i = 0; i < Capacity; ++i)
        {
            ItemObject item = GetSlot(i);
            if (item != null)
            {
                _hasItem = true;
                // An item whose container link points elsewhere is dropped from this inventory's
                // slots. This keeps each item listed only by the container it names.
                if (item.GetContainer() != this)
                {
                    Debug.LogError(
                        "Mismatching storage on item: " + item.Generator.DataProvider.NameKey + " on storage " +
                        this.gameObject.name +
                        " actual: " + (item.GetContainer() == null ? "null" : item.GetContainer().gameObject.name),
                        gameObject);
                    RemoveItem(i);
                }
            }
        }

        if (Invalidated != null)
        {
            // Handler exceptions are logged and swallowed so the network sync below still runs.
            try
            {
                Invalidated(this);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        if (gameObject.activeInHierarchy && Network.isServer)
        {
            SyncItems();
        }
    }

    public void DropSlot(int slotNumber, Vector3 direction)
    {
        if (!this.CanTake(slotNumber))
        {
            return;
        }
        // A non-null hook result cancels the drop. Invalidate still resyncs so the client's view
        // is corrected.
        if (Interface.CallHook("OnItemDrop", this,slotNumber) != null) {
            Invalidate();
            return;
        }
        // The client asks the server to drop, then also removes the item locally without waiting.
        if (Network.isClient)
        {
            object[] args =
                {
                    (UInt16) slotNumber,
                    direction
                };
            RPC("RPCDropSlot", RPCMode.Server, args);
        }
        if (Network.isServer)
        {
            // For example, direction (0,0,1) spawns the item one unit up and half a unit forward,
            // with velocity (0, 1.6, 8).
            GlobalItemManager.SpawnWorldItem(
                GetSlot(slotNumber), transform.position + Vector3.up + direction / 2f,
                (direction + new Vector3(0.0f, 0.2f, 0.0f)) * 8f);
        }

        RemoveItem(slotNumber);
        Invalidate();
    }

    [uLink.RPC]
    public void RPCDropSlot(BitStream stream, NetworkMessageInfo info)
    {
        if (!HasAuthority(info.sender))
        {
            Debug.Log("Client trying to do something its not allowed. 18");
            return;
        }

        UInt16 slotNumber = stream.ReadUInt16();
        Vector3 direction = stream.ReadVector3();
        // Only the upper bound needs checking because the slot arrives as an unsigned value.
        if (slotNumber >= Capacity)
        {
            Debug.Log("Client trying to drop item from invalid slot: " + slotNumber);
            return;
        }
        DropSlot(slotNumber, direction);
    }

    [uLink.RPC]
    public void RPCSplitSlot(BitStream stream, NetworkMessageInfo info)
    {
        if (!HasAuthority(info.sender))
        {
            Debug.Log("Client trying to do something its not allowed. 14");
            return;
        }

        UInt16 slotNumber = stream.ReadUInt16();
        SplitSlot(slotNumber);
    }

    public void SplitSlot(int slotNumber)
    {
        if (Network.isClient)
        {
            var args = new object[]
                {
                    (UInt16) slotNumber
                };
            RPC("RPCSplitSlot", RPCMode.Server, args);
            return;
        }
        int newSlot = 0;
        var item = GetSlot(slotNumber);
        // A stack of one or less cannot be split.
        if (item == null || item.StackSize <= 1)
        {
            return;
        }
        // Look for space. Row first if item is tall else col first, defaulting to column first in the item is square or wide
        newSlot = InventoryExtensions.FindFreeSlot(this, slotNumber, item.GetIconSize());
        // FindFreeSlot returns -1 when there is no room for the item's size, and the split is
        // abandoned.
        if (newSlot == -1)
        {
            return;
        }

        // Validation
        int itemCountBefore = this.CountItem(item.Generator);
        var newStack = item.SplitStack();
        SetSlot(newSlot, newStack);

        Invalidate();

        // Validation
        int itemCountAfter = this.CountItem(item.Generator);
        if (itemCountBefore != itemCountAfter)
        {
            Debug.LogError(
                String.Format("Incorrect count after split! Moving to slot {0}. Before: {1}\tAfter: {2}", newSlot,
                              itemCountBefore, itemCountAfter));
        }
    }

    public bool HasAuthority(NetworkPlayer player)
    {
        // The server is always authorised. A dead player is refused even for an inventory they
        // own, because the death check comes before the ownership check.
        if (player == NetworkPlayer.server)
        {
            return true;
        }

        var playerRoot = GameManagerUtilities.GetPlayerEntity(player);
        var stats = RefTrackedBehavior<PlayerStatManager>.GetByTransform(playerRoot.transform);
        if (stats.Dead)
        {
            return false;
        }

        if (networkView.owner == player)
        {
            return true;
        }

        if (UsableBase == null)
        {
            Debug.LogError("User trying to get permissions on storage without usable");
            return false;
        }

        // Players other than the owner are authorised only through the attached usable device.
        return UsableBase.IsAllowed(stats.RefCache.InteractServer);
    }

    [uLink.RPC]
    public void RPCMoveItem(BitStream stream, NetworkMessageInfo info)
    {
        if (!HasAuthority(info.sender))
        {
            Debug.Log("Client trying to do something its not allowed. 15");
            return;
        }
        // read data
        HNetworkViewID sourceNetworkID = stream.ReadHNetworkViewID();
        int destinationSlotToSwapTo = stream.ReadInt32();
        int sourceSlotToSwapFrom = stream.ReadInt32();
        HNetworkView sourceNetworkView = Singleton<HNetworkManager>.Instance.FindView(sourceNetworkID);
        if (sourceNetworkView == null)
        {
            Debug.Log("Client trying to move item in unknown storage: " + sourceNetworkID);
            return;
        }
        Inventory sourceInventory = sourceNetworkView.gameObject.GetComponent<Inventory>();
        if (sourceInventory == null)
        {
            Debug.Log("Client trying to move item gameobject that has no storage: " + sourceNetworkID);
            return;
        }
        if (!HasAuthority(info.sender) || !sourceInventory.HasAuthority(info.sender))
        {
            // If this is triggering, perhaps the reference thats causing the authority change should be swapped out
            Debug.Log("Client trying to do something its not allowed");
            return;
        }
        // Both slots are range-checked against their own inventory's capacity before MoveItem
        // indexes into them.
        if (destinationSlotToSwapTo < 0 || destinationSlotToSwapTo >= Capacity ||
            sourceSlotToSwapFrom < 0 || sourceSlotToSwapFrom >= sourceInventory.Capacity)
        {
            Debug.Log(String.Format("Client trying to move item with invalid slots: {0} -> {1}", sourceSlotToSwapFrom, destinationSlotToSwapTo));
            return;
        }

        MoveItem(sourceInventory, destinationSlotToSwapTo, sourceSlotToSwapFrom);
    }

    [uLink.RPC]
    public void RPCInjectItem(BitStream stream, NetworkMessageInfo info)
    {
        if (!HasAuthority(info.sender))
        {
            Debug.Log("Client trying to do something its not allowed. 8008135");
            return;
        }
        HNetworkViewID sourceNetworkID = stream.ReadHNetworkViewID();
        int targetItemID = stream.ReadInt32();
        int sourceItemID = stream.ReadInt32();
        HNetworkView targetNetworkView = Singleton<HNetworkManager>.Instance.FindView(sourceNetworkID);
        if (targetNetworkView == null)
        {
            Debug.Log(String.Format("Client trying to move item into unknown network view, ID:{0}", sourceNetworkID));
            return;
        }
        Inventory targetStorage = targetNetworkView.gameObject.GetComponent<Inventory>();
        if (targetStorage == null)
        {
            Debug.Log("Client trying to inject item from GameObject with no inventory");
            return;
        }

        if (!targetStorage.HasAuthority(info.sender))
        {
            Debug.Log("Client trying to do something its not allowed. 80085");
            return;
        }

        // The client doesn't have the right value to use GetSlot directly as it doesn't know how null slots are being filled.
        // thus we retrieve the outer slot and assume its the one with the ItemStorage component.
        ItemObject sourceItem = Singleton<GlobalItemManager>.Instance.GetItem(targetItemID, true);
        // Here sourceItem is the storage item looked up by targetItemID. It must sit in this
        // inventory, while targetItem must sit in the inventory named by the view ID.
        if (sourceItem == null)
        {
            Debug.Log(String.Format("Couldn't resolve root ItemObject with id: {0}", targetItemID));
            return;
        }
        ItemComponentItemStorage storageItemComponent = sourceItem.GetComponent<ItemComponentItemStorage>();
        if (storageItemComponent == null)
        {
            Debug.Log(
                String.Format("Client trying to inject item into {0}, no ItemComponentItemStorage found", sourceItem));
            return;
        }

        if (sourceItem.GetContainer() != this)
        {
            Debug.Log(
                String.Format("RPCInjectItem called on {0} but rootItems container was {1}", base.name,
                              sourceItem.GetContainer()));
            return;
        }

        ItemObject targetItem = Singleton<GlobalItemManager>.Instance.GetItem(sourceItemID, true);
        if (targetItem == null)
        {
            Debug.Log(String.Format("Couldn't resolve ItemObject with id: {0}", sourceItemID));
            return;
        }
        if (targetItem.GetContainer() != targetStorage)
        {
            Debug.Log(String.Format("RPCInjectItem item {0} is not contained in {1}", sourceItemID, targetStorage.name));
            return;
        }
        // Only when the storage component accepts the item is it taken out of its original
        // container. A refusal leaves both untouched.
        if (storageItemComponent.GiveItem(targetItem, sourceItem))
        {
            // Remove the item from its original container.
            InventoryUtilities.RemoveItem(targetStorage, targetItem);

            // Might not be called on the same inventory, still need to full drag a quad
            if (!Equals(targetStorage))
            {
                TakeOwnershipOfItem(targetItem);
            }
        }
    }

    public void MoveItem(Inventory sourceInventory, int targetSlot, int sourceSlot, bool forceMove = false)
    {
        // No re-org!
        if (ReferenceEquals(sourceInventory, this) && targetSlot == sourceSlot)
        {
            return;
        }
        var targetItem = GetSlot(targetSlot);
        var sourceItem = sourceInventory.GetSlot(sourceSlot);

        IItemDragActionable actionable;
        Sprite actionIcon = this.CanApplyGenericAction(sourceInventory, targetSlot, sourceSlot, out actionable);
        var client = actionable as IItemDragActionableSource;
        // Client side, drag actions meant for the client run locally and stop there. Every other
        // move is sent to the server, and plain moves then also continue below so the client
        // applies them straight away.
        if (!Network.isServer)
        {
            // If we're supposed to run on the client, strip the applicator out
            if (actionIcon && !actionable.ShouldExecuteOnServer())
            {
                if (client != null)
                {
                    client.ApplyToItem(targetItem, sourceItem);
                    return;
                }

                var target = actionable as IItemDragActionableTarget;
                if (target != null)
                {
                    target.AcceptItem(sourceItem, targetItem);
                    return;
                }
            }

            // If no cigar.
            var dataBuffer = Singleton<HNetworkManager>.Instance.BitStreamPool.GetNonBufferedRPCLease();
            dataBuffer.Stream.Write(sourceInventory.networkView.viewID);
            dataBuffer.Stream.Write(targetSlot);
            dataBuffer.Stream.Write(sourceSlot);
            this.RPCS("RPCMoveItem", RPCMode.Server, true, dataBuffer);
        }

        // Server side applicators are only run on the server.
        if (actionIcon && actionable.ShouldExecuteOnServer())
        {
            // Server-side actions were already forwarded by the RPC above, so the client stops
            // here and waits for the server's sync.
            if (Network.isServer == false)
            {
                return;
            }

            if (client != null)
            {
                client.ApplyToItem(targetItem, sourceItem);
                return;
            }

            var target = actionable as IItemDragActionableTarget;
            if (target != null)
            {
                target.AcceptItem(sourceItem, targetItem);
                return;
            }
        }

        // We're moving items locally

        // Try to inject components
        if (InventoryExtensions.CanInsertItem(this, sourceInventory, targetSlot, sourceSlot))
        {
            // Once insertion is possible, the method returns whether or not GiveItem accepted the
            // item, so no stack or move is attempted afterwards.
            var itemStorage = targetItem.GetComponent<ItemComponentItemStorage>();
            if (itemStorage.GiveItem(sourceItem, targetItem))
            {
                // Remove from source inventory
                sourceInventory.RemoveItem(sourceSlot, false);

                // Don't stack it on another inventory
                TakeOwnershipOfItem(sourceItem);

                // No children quads to worry about, return.
            }
            return;
        }

        // Try to stack items
        var maxStackSizeNoOwner = this.GetSlotConf(targetSlot).GetStackRestriction();
        if (InventoryExtensions.CanStackItem(this, sourceInventory, targetSlot, sourceSlot))
        {
            targetItem.AddToStack(ref sourceItem, maxStackSizeNoOwner);
            return;
        }
        var move = this.CanMoveItem(sourceInventory, targetSlot, sourceSlot);
        if ((forceMove == false) &&
            (move != EMoveTestResult.Valid && move != EMoveTestResult.ValidSwap))
        {
            return;
        }

        // Check if the source and destination inventories are the same. If so we'll need to take care not to wipe out the quad after we've plotted our new position
        Coord dimensions = sourceItem.GetIconSize();
        StorageSlotConfig targetConfig = this.GetSlotConf(targetSlot);
        if (!targetConfig.Spatial)
        {
            dimensions = Coord.One;
        }
        Coord targetIndex = this.GetCoordFromIndex(targetSlot);
        Coord sourceQuadTopLeft = sourceInventory.GetCoordFromIndex(sourceInventory.GetRootSlotIndex(sourceSlot));
        Coord sourceSlotOffset = sourceInventory.GetSlotOffset(sourceSlot);

        // If the target slot is spatial, adjust our target to compensate for any offset in the slot we're dragging from
        // eg dragging the end of a rifle into the same place should result in no change
        if (targetConfig.Spatial)
        {
            // For example, a 3x1 item grabbed by its right cell has offset (2,0). Dropping that
            // cell on (5,1) gives a top-left of (3,1), so dropping a grabbed cell back where it
            // was changes nothing.
            targetIndex -= sourceSlotOffset; // Adjust the target to where we want to put the TOP LEFT corner of the quad from where we currently have it grabbed
            targetSlot = this.GetIndexFromCoord(targetIndex);
        }

        CoordRect sourceLocation = new CoordRect(sourceQuadTopLeft, dimensions);
        CoordRect targetLocation = new CoordRect(targetIndex, dimensions);


        // The source item is cleared before the target area is scanned. Otherwise, in a
        // same-inventory move, its own cells would be found as occupants and swapped into
        // themselves.
        sourceInventory.RemoveItem(sourceSlot, true);

        // If the two inventories are on the same "sheet" we need to track how far to offset the new slot location for items that will overlap after moving
        // By overlapping i mean item 1 is at 1,0 - moved to 0,0; all subsequent items still refer to item 1's old slot and so don't offset correctly
        // eg. 
        //    ItemA         AB
        //      B     => ABA
        // ABA            AB
        // where A = the item to drag and B is index 0;
        Coord inventoryShift = Coord.Zero;
        // When the item moves within this same inventory and its old and new rectangles overlap,
        // the displaced occupants found inside the new rectangle must be placed back shifted.
        // Otherwise they would be plotted relative to cells the moving item still partly covers.
        if (ReferenceEquals(sourceInventory, this) && targetLocation.Overlaps(sourceLocation))
        {
            // At least one dimension shifted (if not, move is to same location)
            inventoryShift = targetLocation.Position - sourceLocation.Position;
            // Where did it start, where is it going, how big is it
            // if width != 1, we know that its covering at least source and new destination slots (they can be the exact same slot)
            // which means theres no gap for the item to be putting the leading edge into, so we can shift it the quad length
            if (targetLocation.Size.X > 1)
            {
                // Along an axis where the item is wider than one cell, the shift becomes the part
                // of the item not covered by the move, in the move's direction. For example, width
                // 3 moved right by 1 gives (3 - 1) * 1 = 2.
                inventoryShift.X = (targetLocation.Size.X - Math.Abs(inventoryShift.X)) * Math.Sign(inventoryShift.X);
            }

            if (targetLocation.Size.Y > 1)
            {
                inventoryShift.Y = (targetLocation.Size.Y - Math.Abs(inventoryShift.Y)) * Math.Sign(inventoryShift.Y);
            }
        }

        var sourceConfig = sourceInventory.GetSlotConf(sourceSlot);
        // Every distinct item already in the target rectangle is swapped back into the source
        // inventory. Its position relative to the target top-left is kept, or it goes to
        // sourceSlot when the source slot is not spatial.
        for (int x = 0; x < dimensions.X; x++)
        {
            for (int y = 0; y < dimensions.Y; y++)
            {
                ItemObject quad;
                int oldIndex;
                int newIndex;
                if (sourceConfig.Spatial)
                {
                    Coord targetSearchLoc = targetIndex + new Coord(x, y);
                    // Get what will be the new slot
                    oldIndex = this.GetIndexFromCoord(targetSearchLoc);
                    // Resolving to the root slot means each occupant is handled by its top-left
                    // cell, whichever of its cells the scan hits first.
                    oldIndex = this.GetRootSlotIndex(oldIndex);
                    quad = GetSlot(oldIndex);
                    // If we found the top left corner of the thing were moving, rememeber where it was in the source (assuming the source is spatial)
                    if (quad == null)
                    {
                        continue;
                    }
                    // Where our destination holds this quad relative to the top left of the item (starting destination)
                    Coord relativeOldIndex = this.GetCoordFromIndex(oldIndex) - targetIndex - inventoryShift;
                    // Where its going in our own inventory
                    newIndex = sourceInventory.GetSlotConf(sourceSlot).Spatial
                                   ? sourceInventory.GetIndexFromCoord(sourceQuadTopLeft + relativeOldIndex)
                                   : sourceSlot;
                }
                else
                {
                    // Find the item, and the first inventory slot it can fit in
                    oldIndex = this.GetIndexFromCoord(targetIndex + new Coord(x, y));
                    quad = GetSlot(oldIndex);
                    if (quad == null)
                    {
                        continue;
                    }
                    newIndex = sourceSlot;
                }

                // Take the item out of our known inventory
                RemoveItem(oldIndex, false);

                // Put the item in the new inventory
                sourceInventory.SetSlot(newIndex, quad);
            }
        }

        //If are stack size is going to be lower than the max stack size on the slot don't split!
        if (sourceItem.StackSize <= maxStackSizeNoOwner)
        {
            SetSlot(targetSlot, sourceItem);
        }
        else
        {
            ItemObject newStack = sourceItem.SplitStack(maxStackSizeNoOwner);
            SetSlot(targetSlot, newStack);
            sourceInventory.SetSlot(sourceSlot, sourceItem);
        }
    }

    public void AutoMoveItem(Inventory targetToMoveTo, int slotNumber, int minSlot, int maxSlot)
    {
        if (Network.isClient)
        {
            BitStreamPooled dataBuffer = Singleton<HNetworkManager>.Instance.BitStreamPool.GetNonBufferedRPCLease();
            dataBuffer.Stream.Write(targetToMoveTo.networkView.viewID);
            dataBuffer.Stream.Write(slotNumber);
            dataBuffer.Stream.Write(minSlot);
            dataBuffer.Stream.Write(maxSlot);
            RPCS("RPCAutoMoveItem", RPCMode.Server, true, dataBuffer);
            return;
        }
        AutoMoveItemServer(NetworkPlayer.server, targetToMoveTo, slotNumber, minSlot, maxSlot);
    }

    [uLink.RPC]
    public void RPCAutoMoveItem(BitStream stream, NetworkMessageInfo info)
    {
        if (!HasAuthority(info.sender))
        {
            Debug.Log("Client trying to do something its not allowed. 15");
            return;
        }

        HNetworkViewID sourceNetworkID = stream.ReadHNetworkViewID();
        int sourceSlot = stream.ReadInt32();
        int minSlot = stream.ReadInt32();
        int maxSlot = stream.ReadInt32();

        HNetworkView sourceNetworkView = Singleton<HNetworkManager>.Instance.FindView(sourceNetworkID);
        if (sourceNetworkView == null)
        {
            Debug.Log("Client trying to move item in unknown storage: " + sourceNetworkID);
            return;
        }
        Inventory sourceStorage = sourceNetworkView.gameObject.GetComponent<Inventory>();
        if (sourceStorage == null)
        {
            Debug.Log("Client trying to move item gameobject that has no storage: " + sourceNetworkID);
            return;
        }

        AutoMoveItemServer(info.sender, sourceStorage, sourceSlot, minSlot, maxSlot);
    }

    public bool AutoMoveItemServer(NetworkPlayer authorisingPlayer, Inventory sourceStorage, int sourceSlot,
                                   int minTargetSlot = int.MinValue, int maxTargetSlot = int.MaxValue)
    {
        // Inventory.RPCAutoMoveItem is called on the destination storage, so we can safely test rights on it.
        // However, the user might be trying to drag from an inventory we have no control over, so we must check that too.

        if (!HasAuthority(authorisingPlayer) || !sourceStorage.HasAuthority(authorisingPlayer))
        {
            Debug.Log("Client trying to do something its not allowed");
            return false;
        }
        if (!sourceStorage.CanTake(sourceSlot))
        {
            return false;
        }
        var stack = sourceStorage.GetSlot(sourceSlot);
        if (stack == null)
        {
            return false;
        }

        // Keep hold of whatever item we're moving, in case we fail to add it we can drop it as it is right now
        var clone = sourceStorage.GetSlot(sourceSlot);
        // Prevent stack issues
        sourceStorage.RemoveItem(sourceSlot, false);

        bool fittingSuccess = true;
        if (!GiveItemServer(stack, minTargetSlot, maxTargetSlot))
        {
            fittingSuccess = false;
            // The return uses the source's full slot range. If even that fails, the item is
            // spawned in the world at this inventory.
            if (!sourceStorage.GiveItemServer(clone))
            {
                // We couldn't put it back, drop it as-is.
                GlobalItemManager.SpawnWorldItem(clone, this);
            }
        }

        Invalidate();
        // Invalidate is called once when source and destination are the same inventory.
        if (!ReferenceEquals(this, sourceStorage))
        {
            sourceStorage.Invalidate();
        }

        return fittingSuccess;
    }

    [RPC]
    public void RequestResync(NetworkMessageInfo info)
    {
        if (!HasAuthority(info.sender))
        {
            return;
        }
        SyncPlayer(info.sender);
    }

    public Inventory DropAll(
        Inventory toInventory = null, bool excludeEquipped = false, float failRate = -1.0f)
    {
        if (Network.isClient)
        {
            RPC("RPCDropAll", RPCMode.Server);
            return null;
        }

        // Nothing is dropped, and no drop cache is created, for an empty inventory.
        if(this.IsEmpty()) return null;

        Enabled = true;

        var newDropCache = toInventory != null
                               ? toInventory
                               : InventoryUtilities.CreateDropCache(
                                  transform.position + transform.rotation * DropOffset, transform.rotation);
        // The drop cache is opened to maximum capacity while receiving, then trimmed back to its
        // highest used slot.
        newDropCache.SetMaxCapacity();
        newDropCache.ColumnCount = ColumnCount;



        for (int i = 0; i < Capacity; i++)
        {
            var item = GetSlot(i);
            if (item == null)
            {
                continue;
            }
            if (this.IsReadOnly(i))
            {
                continue;
            }
            if (!this.CanTake(i))
            {
                continue;
            }
            if (!this.WillDrop(i))
            {
                continue;
            }

            // Move over the item to the dropcache
            if (!excludeEquipped || !item.IsEquipped)
            {
                // failRate of zero or less never loses anything. Otherwise the item survives when
                // failRate is at most Random.value, so 0.25 keeps roughly three items in four. A
                // lost item is still removed from this inventory below.
                if (failRate <= 0.0f || failRate <= Random.value) // A chance we lose it on the way
                {
                    newDropCache.GiveItemServer(item, 0, Int32.MaxValue, false, true);
                }

                RemoveItem(i);
            }
        }

        Invalidate();
        newDropCache.TrimCapacity();
        return newDropCache;
    }

    /// <summary>
    /// Performs DropAll as required, but then spawns each item in a world item form. Intentionally does only a single level spawn, assumes
    /// ItemComponentItemStorage is calling it
    /// </summary>
    /// <param name="interactable"></param>
    /// <param name="dropClones"></param>
    public void DropAllWorld(bool interactable, bool dropClones)
    {
        if (!Network.isServer)
        {
            return;
        }

        var dropOrigin = transform.position;
        bool dropped = false;
        for (int i = 0; i < Capacity; i++)
        {
            var item = GetSlot(i);
            if (item == null)
            {
                continue;
            }
            if (this.IsReadOnly(i))
            {
                continue;
            }
            if (!this.CanTake(i))
            {
                continue;
            }

            // With clones the originals stay in this inventory and copies are spawned.
            if (dropClones)
            {
                item = Singleton<GlobalItemManager>.Instance.CloneItem(item);
            }
            else
            {
                RemoveItem(i);
            }

            // Move over the item to the dropcache
            GlobalItemManager.SpawnWorldItemNice(item, dropOrigin, interactable);
            dropped = true;
        }

        if (dropped)
        {
            Invalidate();
        }
    }


    [uLink.RPC]
    public void RPCDropAll(BitStream stream, NetworkMessageInfo info)
    {
        if (!HasAuthority(info.sender))
        {
            Debug.Log("Client trying to do something its not allowed. 135");
            return;
        }

        DropAll();
    }

    public void SetCapacity(int newCapacity)
    {
        // Capacity is kept within 0..MAX_ITEMS.
        newCapacity = Mathf.Clamp(newCapacity, 0, MAX_ITEMS);
        if (newCapacity == Capacity)
        {
            return;
        }
        if (!Network.isServer)
        {
            Capacity = newCapacity;
            return;
        }
        var oldCapacity = Capacity;
        Capacity = newCapacity;
        // Capacity is already reduced, so any item that was visible above the new limit is
        // re-given into the smaller range. If that fails it is spawned in the world.
        for (int i = newCapacity; i < MAX_ITEMS; i++)
        {
            if (Items[i] == null)
            {
                continue;
            }
            // Drop items that we can't see anymore..
            if (i < oldCapacity)
            {
                var item = Items[i];
                RemoveItem(i);
                if (!GiveItemServer(item))
                {
                    GlobalItemManager.SpawnWorldItem(item, this);
                }
            }
            Items[i] = null;

            // Technically the items are inside the inventory still, but not tracked
        }

        Invalidate();
    }

    public void SetMaxCapacity()
    {
        // Capacity is one below MAX_ITEMS, not the full array size.
        Capacity = MAX_ITEMS - 1; // Stored in ushort so cant be flagged as max or it becomes 0..
        Invalidate();
    }

    public void SerializeForSave(BitStream stream)
    {
        WriteItemsToStream(stream);
    }

    public void DeSerializeForSave(BitStream stream)
    {
        ReadItemsFromStream(stream);
        // The load is forced through so the late update runs even if sync is still suspended.
        Invalidate(true);
    }

    private void CheckSlotValidity()
    {
        for (int i = 0; i < StorageConfig.Slots.Length; i++)
        {
            var config = StorageConfig.Slots[i];
            var item = GetSlot(config.SlotNumber);
            if (item != null && !config.CheckCompatability(item))
            {
                // Probably got moved between incompatable boxes (eg old quicklookup)
                Debug.Log("Item in wrong slot type giving again " + item.GetNameKey() + " offset " + GetSlotOffset(config.SlotNumber) + " slot " + config.SlotNumber);
                if (Network.isServer)
                {
                    RemoveItem(config.SlotNumber);
                    Singleton<GlobalItemManager>.Instance.GiveItemWithSpill(item, this);
                }
            }
        }

        if (Network.isServer)
        {
            for (int i = 0; i < Items.Length; i++)
            {
                var item = Items[i];
                if (item == null)
                {
                    continue;
                }

                // Items with no generator are detached and dropped from the array without being
                // re-given.
                if (item.Generator == null)
                {
                    Debug.LogWarning("Found unpopulated item inside storage after load, removing. " + gameObject.name);
                    Items[i] = null;
                    item.ChangeContainer(null);
                    continue;
                }
                var itemStorage = item.GetComponent<ItemComponentItemStorage>();
                if (itemStorage != null)
                {
                    itemStorage.PurgeUnpopulatedItems();
                }
            }
        }
    }

    public ItemObject GetSlot(int slotNumber)
    {
        // Out-of-range indices read as empty. Capacity is not checked, so cells at or above it can
        // still return items.
        if (slotNumber < 0 || slotNumber >= MAX_ITEMS)
        {
            return null;
        }
        return Items[slotNumber];
    }

    public void SetSlot(int itemIndex, ItemObject item)
    {
        // Setting null is the same as removing the item.
        if (item == null)
        {
            RemoveItem(itemIndex);
            return;
        }

        // Ownership might change from here
        TakeOwnershipOfItem(item);

        StorageSlotConfig config = this.GetSlotConf(itemIndex);
        if (!config.Spatial) // Item is super small, or no room to pack them
        {
            Items[itemIndex] = item;
            SlotOffsets[itemIndex] = default(Coord);
            Invalidate();
            return;
        }

        Coord topLeft = this.GetCoordFromIndex(itemIndex);
        Coord size = item.GetIconSize();
        Coord existingOffset;
        SlotOffsets.TryGetValue(itemIndex, out existingOffset);
        // Writing into a cell that is the interior of another item evicts that item on the server.
        // It is given again, with spill.
        if (Network.isServer && existingOffset != new Coord(0, 0))
        {
            var existingItem = GetSlot(itemIndex);
            Debug.LogWarning("Slot coord not 0,0 for setslot was " + existingOffset + ", item was " + (existingItem != null ? existingItem.ToString() : "null"));
            Items[itemIndex] = null;
            if (existingItem != null)
            {
                RemoveItem(itemIndex);
                Singleton<GlobalItemManager>.Instance.GiveItemWithSpill(existingItem, this);
            }
        }
        for (int xp = 0; xp < size.X; xp++)
        {
            for (int yp = 0; yp < size.Y; yp++)
            {
                Coord offset = new Coord(topLeft.X + xp, topLeft.Y + yp);
                int index = this.GetIndexFromCoord(offset);

                if (Items[index] != null)
                {
                    Debug.LogWarning(
                        string.Format("Overwriting index at {0} - was {1}", itemIndex, Items[itemIndex]), this);
                }

                Items[index] = item;
                SlotOffsets[index] = new Coord(xp, yp);
            }
        }

        Invalidate();
    }

    public void RemoveItem(int itemIndex, bool nullContainer = true)
    {
        if (Singleton<GameManager>.Instance.ServerConfig.ClientRPCLog) { Singleton<HNetworkManager>.Instance.RPCDump("IR#"); }
        // Any covered cell resolves to the item's root, so removing through any of its cells
        // clears the whole footprint.
        itemIndex = this.GetRootSlotIndex(itemIndex);
        StorageSlotConfig config = this.GetSlotConf(itemIndex);
        var item = GetSlot(itemIndex);
        if (item != null)
        {
            // nullContainer false keeps the item's container link for callers that are moving it
            // elsewhere.
            if (nullContainer && item.GetContainer() == this)
            {
                item.ChangeContainer(null);
            }
        }

        // For non-spatial slots, or items without a generator, only the root cell is cleared.
        if (config.Spatial == false || item == null || item.Generator == null)
        {
            Items[itemIndex] = null;
            Invalidate();
            return;
        }

        Coord topLeft = this.GetCoordFromIndex(itemIndex);
        Coord size = item.GetIconSize();
        for (int xp = 0; xp < size.X; xp++)
        {
            for (int yp = 0; yp < size.Y; yp++)
            {
                Coord offset = new Coord(topLeft.X + xp, topLeft.Y + yp);
                int index = this.GetIndexFromCoord(offset);

                Items[index] = null;
                SlotOffsets.Remove(index);
            }
        }

        Invalidate();
    }

    public Coord GetSlotOffset(int slotNumber)
    {
        if (this.GetSlotConf(slotNumber).Spatial == false)
        {
            // Non-spatial slots never carry an offset.
            return Coord.Zero;
        }
        Coord offset;
        SlotOffsets.TryGetValue(slotNumber, out offset);
        return offset;
    }

    public int GetSlotIndex(ItemObject item)
    {
        for (int i = 0; i < Items.Length; i++)
        {
            var searchItem = Items[i];
            // This wont work with equip quad items?
            if (ReferenceEquals(searchItem, item))
            {
                return i;
            }
        }
        return -1;
    }

    public int GetSlotIndex(ItemGeneratorAsset generator)
    {
        for (int i = 0; i < Items.Length; i++)
        {
            var item = Items[i];
            if (item != null && item.Generator == generator)
            {
                return i;
            }
        }
        return -1;
    }

    public void TrimCapacity()
    {
        var highest = MAX_ITEMS - 1;
        // The scan stops at index 0, so an empty inventory still ends with Capacity 1. For
        // example, a highest item at slot 7 gives Capacity 8.
        for (; highest > 0; highest--)
        {
            var item = Items[highest];
            if (item != null)
            {
                break;
            }
        }

        Capacity = highest + 1;
    }

    public override void OnNetDestroy()
    {
        base.OnNetDestroy();

        if (Network.isServer)
        {
            // Only the server clears items on destroy.
            InventoryUtilities.ClearItems(this, true);
        }
    }

    /// <summary>
    /// Drops any items in slots marked as HeavySlots
    /// </summary>
    /// <returns></returns>
    public bool DropHeavySlots()
    {
        // Legacy, contained no items to even check
        if(StorageConfig == null)
        {
            return false;
        }

        bool lostItem = false;
        for (int i = 0; i < StorageConfig.Slots.Length; i++)
        {
            StorageSlotConfig config = StorageConfig.Slots[i];
            if (config.SlotRestrictions.Contains(ESlotType.HeavySlot))
            {
                var item = GetSlot(config.SlotNumber);
                if (item != null)
                {
                    DropSlot(config.SlotNumber, Vector3.forward);
                }
            }
        }

        return lostItem;
    }

    public bool HasOccupiedHeavySlot()
    {
        // Legacy, contained no items to even check
        if (StorageConfig == null)
        {
            return false;
        }

        for (int i = 0; i < StorageConfig.Slots.Length; i++)
        {
            StorageSlotConfig config = StorageConfig.Slots[i];
            if (config.SlotRestrictions.Contains(ESlotType.HeavySlot))
            {
                var item = GetSlot(config.SlotNumber);
                if (item != null)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Override point for complex storables that should selectively display data, see PlayerClothing
    /// </summary>
    /// <param name="player"></param>
    /// <returns></returns>
    public virtual bool IsAuthorised(PlayerIdentity player)
    {
        return true;
    }

    /// <summary>
    /// Returns true only if the storable uses ItemRenderer - in that case it must be operating on the User's character for visualisation
    /// 
    /// Slots can override this value by implementing an integer filter on the ItemRenderer
    /// </summary>
    /// <returns></returns>
    public bool IsVisualOverrideSlot(int slotIndex)
    {
        if (StorageConfig == null)
        {
            return false;
        }
        StorageSlotConfig slot = StorageConfig.GetSlot(slotIndex);
        return slot.IsVisualOverride;
    }

    public void OnContainedItemBaselineRewrite(ItemObject item)
    {
        // Only clients expand here, since baselines can arrive after the slot data.
        if (Network.isServer)
        {
            return;
        }
        // Expand slot that we've grown into, needed for things like drags as it can come in the wrong order
        var index = GetSlotIndex(item);
        if (index != -1)
        {
            ExpandSlot(index);
        }
    }
}
