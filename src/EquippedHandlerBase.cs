/*
 * Manages the item an entity holds in its main equip slot and the gear items in its gear slots,
 * each wrapped in a pooled session object. EquipItem and EquipGear create a session and try to
 * initialise it at once; if the item is not ready, the session stays PendingInit and
 * CheckPendingInits retries it later. TryUnEquipItem and UnEquipGear tear down initialised
 * sessions, then reset them and return them to ClassInstancePool. ExecuteThink runs one simulation
 * step of the main session in three phases. A per-item blackboard cache, capped at ten entries, is
 * kept across equips so state can be reused when an item is equipped again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using uLink;

[SDKScript]
public abstract class EquippedHandlerBase : NetworkEntityComponentBase
{
    /// <summary>
    /// Shared by every instance, so the callback is created once and not once per constructed
    /// handler.
    /// </summary>
    private static LimitedDictionary<int, BlackboardCache>.RemoveItemDelegate _bbCacheDelegate = null;

    /// <summary>
    /// Does this gear item consume an active equip slot
    /// </summary>
    public bool UsesEquippedItem = true;

    /// <summary>
    /// The current session of the active item in the primary slot
    /// </summary>
    [NonSerialized]
    public EquipSession EquipSession;

    /// <summary>
    /// Currently active gear sessions
    /// </summary>
    public Dictionary<int, GearSession> EquippedGearSessions = new Dictionary<int, GearSession>();

    protected const byte EVENT_TRIGGER_FIRST = 127;
    protected const byte EVENT_TRIGGER_SECOND = 126;

    /// <summary>
    /// Authoritative server component, should only be written by the server
    /// </summary>
    [NonSerialized]
    public EquiptmentServerOwnedState ServerState = new EquiptmentServerOwnedState();

    /// <summary>
    /// This state gets overwritten any tick for that tick management, entity not owned therefor it will always be correct on the server
    /// </summary>
    public EquiptmentRewindDependantState RewindState = new EquiptmentRewindDependantState();

    /// <summary>
    /// Keyed by item id; filled through GetBlackboardCache.
    /// </summary>
    public LimitedDictionary<int, BlackboardCache> _blackboardCache;

    protected bool _equipOverride = false;
    protected bool _gearOverride = false;

    [NonSerialized]
    public EntityReferenceCache RefCache;

    /// <summary>
    /// Entity time of the last EquipItem call. OnNetInstantiate sets it to Int32.MaxValue, so
    /// checks of the form messageTime &gt;= _lastWeaponSwitchTime fail until an item has been
    /// equipped.
    /// </summary>
    protected int _lastWeaponSwitchTime = 0;

    /// <summary>
    /// Set at the start of OnNetDestroy and cleared on instantiate, so code running during teardown
    /// can tell that the entity is going away.
    /// </summary>
    protected bool _destroying = false;

    /// <summary>
    /// Set if returned from init and we should attempt to re-init this tick
    /// </summary>
    protected bool _hasPendingInit = false;

    /// <summary>
    /// Used to store dismount requests queued for when we're ready to change states without popping the session
    /// </summary>
    protected int _pendingInitialState = -1;
    protected float _pendingInitialTime = 0;

    /// <summary>
    /// While true, TryUnEquipItem only records the request in _pendingUnequip;
    /// ResumeEquipSessionMods carries it out.
    /// </summary>
    protected bool _sessionModsSuspended = false;

    protected bool _pendingUnequip = false;

    protected EquippedHandlerBase()
    {
        if (_bbCacheDelegate == null)
        {
            _bbCacheDelegate = BlackboardCacheExpired;
        }
        // Each handler gets its own cache, capped at 10 entries, with the shared callback for
        // entries that leave it.
        _blackboardCache = new LimitedDictionary<int, BlackboardCache>(10, _bbCacheDelegate);
    }

    /// <summary>
    /// Runs for a cache entry that is dropped. It empties the list before pooling the instance, so
    /// the next user of the pooled object does not see stale blackboard data.
    /// </summary>
    private static void BlackboardCacheExpired(int key, BlackboardCache value)
    {
        value.Data.Clear();
        Singleton<ClassInstancePool>.Instance.ReleaseInstanceExplicit(value);
    }

    public virtual void Awake()
    {
        RefCache = GetComponent<EntityReferenceCache>();
    }

    public abstract StorageConfig GetStorageConfig();

    public override void OnNetInstantiate ()
    {
        base.OnNetInstantiate ();
        EquipSession = null;
        Singleton<ClassInstancePool>.Instance.ReleaseInstanceExplicit(EquipSession);
        EquipSession = null;
        _equipOverride = false;
        _pendingInitialState = -1;
        _pendingInitialTime = 0;
        _gearOverride = false;
        EquippedGearSessions.Clear();
        // Rebuilds the gear slot keys from the current storage config, so each gear-capable slot
        // starts out empty.
        CreateGearDictionary(EquippedGearSessions);
        _destroying = false;
        _lastWeaponSwitchTime = Int32.MaxValue;
        _sessionModsSuspended = false;
        _pendingUnequip = false;
    }

    /// <summary>
    /// With forRead true, a missing entry gives null and nothing is created. With forRead false, a
    /// missing entry is taken from the pool, cleared and stored. Only write access calls KeepAlive
    /// on an existing entry.
    /// </summary>
    public BlackboardCache GetBlackboardCache(int itemId, bool forRead)
    {
        BlackboardCache bbCache;
        if (!_blackboardCache.TryGetValue(itemId, out bbCache))
        {
            if (forRead) return null;

            bbCache = Singleton<ClassInstancePool>.Instance.GetNewInstance<BlackboardCache>();
            bbCache.Data.Clear();
            _blackboardCache.AddOrSet(itemId, bbCache);
            return bbCache;
        }
        else
        {
            if (!forRead) _blackboardCache.KeepAlive(itemId);
            return bbCache;
        }


    }

    /// <summary>
    /// Clears the dictionary, then adds a default (null) value for each config slot whose
    /// EquipGearInSlot is set. With no storage or no config, the dictionary stays empty. The same
    /// instance is returned so calls can be chained.
    /// </summary>
    protected Dictionary<int, T> CreateGearDictionary<T> (Dictionary<int, T> gear)
    {
        gear.Clear();
        if(RefCache.Storage == null)
        {
            return gear;
        }

        var storageConfig = RefCache.Storage.StorageConfig;
        if(storageConfig != null)
        {
            for(int i = 0; i < storageConfig.Slots.Length; ++i)
            {
                var slot = storageConfig.GetSlot(storageConfig.Slots[i].SlotNumber);
                if(slot.EquipGearInSlot)
                {
                    gear[slot.SlotNumber] = default(T);
                }
            }
        }
        return gear;
    }

    public ItemObject GetEquippedItem()
    {
        return EquipSession == null ? null : EquipSession.RootItem;
    }

    public virtual void SetEquipOverride(bool isOverriden, bool weaponOnly = true)
    {
        SetEquipOverrideInternal(isOverriden, weaponOnly);
    }

    /// <summary>
    /// Weapon-only overrides leave _gearOverride unchanged; only a full override sets or clears
    /// both flags before subclasses are notified.
    /// </summary>
    protected void SetEquipOverrideInternal(bool isOverriden, bool weaponOnly = true)
    {
        _equipOverride = isOverriden;
        if(!weaponOnly)
        {
            _gearOverride = isOverriden;
        }
        OnOverrideEquip(isOverriden, weaponOnly);
    }

    /// <summary>
    /// A slot key that is absent and a slot that is present but empty both give null.
    /// </summary>
    public ItemObject GetGearInSlot(int slotIndex)
    {
        if(!EquippedGearSessions.ContainsKey(slotIndex))
        {
            return null;
        }
        GearSession gearSession = EquippedGearSessions[slotIndex];
        if(gearSession == null)
        {
            return null;
        }
        return gearSession.RootItem;
    }

    protected virtual void OnOverrideEquip(bool value, bool weaponOnly)
    {}

    public virtual void OnTransition(byte newState, float backDelta)
    {}

    public virtual void SerializeEvent(EquipEventData _eventData, int i)
    {}

    /// <summary>
    /// Needs a non-null EquipSession, because the first line reads its StateMachine. Each call
    /// increments SessionAge, then runs pre-sim components, the state machine and post-sim
    /// components in that order. Any exception in a phase logs it, unequips the item and skips the
    /// remaining phases, so the session only returns to RunningIdle after all three phases succeed.
    /// </summary>
    protected void ExecuteThink(float delta, InputControls input)
    {
        if (EquipSession.StateMachine == null)
        {
            return;
        }

        EquipSession.SessionAge++;

        EquipSession.State = EEquipSessionState.InUpdate;

        try
        {
            for (int i = 0; i < EquipSession.PreSimulatedComponents.Count; ++i)
            {
                EquipSession.PreSimulatedComponents[i].PreSimulateEquip(delta, ref input, EquipSession);
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Exception in equip pre sim " + e.Message + " " + e.StackTrace, EquipSession.Handler);
            TryUnEquipItem();
            return;
        }

        try
        {
            // The state machine reads entity time from the session, so this is refreshed before
            // every Think.
            EquipSession.EntityTime = RefCache.EntityManager.EntityTime;
            EquipSession.StateMachine.Think(delta, EquipSession);
        }
        catch (Exception e)
        {
            Debug.LogError("Exception state machine sim " + e.Message + " " + e.StackTrace, EquipSession.Handler);
            TryUnEquipItem();
            return;
        }

        try
        {
            for (int i = 0; i < EquipSession.PostSimulatedComponents.Count; ++i)
            {
                EquipSession.PostSimulatedComponents[i].PostSimulateEquip(delta, ref input, EquipSession);
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Exception in equip post sim " + e.Message + " " + e.StackTrace, EquipSession.Handler);
            TryUnEquipItem();
            return;
        }

        EquipSession.State = EEquipSessionState.RunningIdle;
    }

    /// <summary>
    /// Can equip an item
    /// </summary>
    /// <param name="instance">The ItemObject instance to equip, serverside should be logical item</param>
    public virtual void EquipItem(ItemObject instance)
    {
        // The previous item is always released first, even when the new instance is null; passing
        // null therefore just unequips.
        TryUnEquipItem();
        if (instance == null)
        {
            return;
        }

        // Pooled instances may hold values from earlier use, so the session is reset before its
        // fields are filled.
        EquipSession = Singleton<ClassInstancePool>.Instance.GetNewInstance<EquipSession>();
        EquipSession.Reset();
        EquipSession.ExecutionSource = GetExecutionSource();
        EquipSession.Handler = this;
        EquipSession.RootItem = instance;
        EquipSession.ServerOwnedState = ServerState;
        EquipSession.RewindState = RewindState;
        EquipSession.State = EEquipSessionState.PendingInit;

        _pendingInitialState = -1;
        _pendingInitialTime = 0;

        // Initialisation may end early and leave the session PendingInit, with _hasPendingInit set
        // so CheckPendingInits tries again.
        TryFinishEquipItem(EquipSession);

        _lastWeaponSwitchTime = RefCache.EntityManager.EntityTime;
        Oxide.Core.Interface.CallHook("OnItemSelected", instance, this);
    }

    /// <summary>
    /// Waits, with PendingInit kept and a retry flagged, while the item has no Generator or while
    /// its storage component reports that child items still need to be made non-proxy. It unequips
    /// when there is no equip provider, or when the source is not the server tick and CanEquip
    /// fails. InitEquip runs only if the state machine setup reports success.
    /// </summary>
    private void TryFinishEquipItem(EquipSession session)
    {
        if(session.RootItem.Generator == null)
        {
            // The missing id is reported so the item manager can supply it before the next retry.
            Singleton<GlobalItemManager>.Instance.RegisterMissingItem(session.RootItem.ItemId);
            _hasPendingInit = true;
            return;
        }

        if (session.RootItem.GetComponent<ItemComponentItemStorage>()?.EnsureChildrenNonProxyItems() == true)
        {
            _hasPendingInit = true;
            return;
        }

        session.State = EEquipSessionState.Initializing;
        var provider = session.RootItem.GetComponent<ItemComponentEquipProvider>();
        if (provider == null || (GetExecutionSource() != EEventExecutionSource.StandardTickServer && !session.RootItem.CanEquip()))
        {
            TryUnEquipItem();
            return;
        }

        session.EquipProvider = provider;
        if (session.EquipProvider.SetupStateMachine(EquipSession))
        {
            session.RootItem.InitEquip(EquipSession);
        }

        session.State = EEquipSessionState.RunningIdle;

        // A state queued while the session waited is applied, and OnCorrection is called, only now
        // that the state machine exists. The queue is then cleared so it is applied once.
        if (_pendingInitialState != -1)
        {
            session.StateMachine.SetStateData((byte)_pendingInitialState, _pendingInitialTime, false);
            session.StateMachine.OnCorrection();
            _pendingInitialState = -1;
        }
    }

    /// <summary>
    /// Can unequip an item
    /// If item is proxy/client, tell server and expect a deinit message later
    /// Can be forced by other methods
    /// </summary>
    public virtual void TryUnEquipItem()
    {
        if (EquipSession == null)
        {
            return;
        }
        if(_sessionModsSuspended)
        {
            _pendingUnequip = true;
            return;
        }

        // Teardown runs only for sessions that got past PendingInit and received a provider. A
        // session stopped during initialisation for lack of a provider is only reset and pooled.
        if (EquipSession.State != EEquipSessionState.PendingInit && EquipSession.EquipProvider != null)
        {
            EquipSession.State = EEquipSessionState.Teardown;
            OnUnequip(ServerState.SlotNumber);
        }

        // The reference is cleared after release so nothing touches the pooled instance through
        // this handler.
        EquipSession.Reset();
        Singleton<ClassInstancePool>.Instance.ReleaseInstanceExplicit(EquipSession);
        EquipSession = null;
    }

    protected virtual void OnUnequip(int slotNumber)
    {
        EquipSession.RootItem.TeardownEquip(EquipSession);
        EquipSession.EquipProvider.TeardownStatemachine(EquipSession);
    }

    /// <summary>
    /// Optional, can equip items in the paranoid slots
    /// </summary>
    /// <param name="slotNumber">Slot number.</param>
    /// <param name="instance">Instance.</param>
    public virtual void EquipGear(int slotNumber, ItemObject instance)
    {
        // Any existing gear in the slot is torn down first. The slot key is added even if
        // CreateGearDictionary did not list it.
        UnEquipGear(slotNumber);

        var gearSession = Singleton<ClassInstancePool>.Instance.GetNewInstance<GearSession>();
        gearSession.State = EEquipSessionState.PendingInit;
        gearSession.SlotNumber = slotNumber;
        gearSession.ExecutionSource = GetExecutionSource();
        gearSession.Handler = this;
        gearSession.RootItem = instance;
        EquippedGearSessions[slotNumber] = gearSession;

        TryFinishInitGear(gearSession);
        Oxide.Core.Interface.CallHook("OnItemEquipped", slotNumber, this, instance);
    }

    private void TryFinishInitGear(GearSession session)
    {
        // Without a Generator the session stays PendingInit and CheckPendingInits retries it.
        if (session.RootItem.Generator == null)
        {
            _hasPendingInit = true;
            return;
        }
        session.State = EEquipSessionState.Initializing;
        session.RootItem.InitGear(session);
        session.State = EEquipSessionState.RunningIdle;
    }

    public virtual void UnEquipGear(int slotNumber)
    {
        if (!EquippedGearSessions.ContainsKey(slotNumber))
        {
            return;
        }
        var gearSession = EquippedGearSessions[slotNumber];
        if (gearSession == null)
        {
            return;
        }
        if (gearSession.State != EEquipSessionState.PendingInit)
        {
            gearSession.State = EEquipSessionState.Teardown;
            gearSession.RootItem.TeardownGear(gearSession);
        }
        gearSession.Reset();
        Singleton<ClassInstancePool>.Instance.ReleaseInstanceExplicit(gearSession);
        // The key is kept with a null value, so the slot still counts as an empty gear slot.
        EquippedGearSessions[slotNumber] = null;
    }

    public void CheckPendingInits()
    {
        if (!_hasPendingInit)
        {
            return;
        }
        // The flag is cleared before retrying and set again only if the main session or any gear
        // session is still PendingInit. The retry methods also set it when they return early.
        _hasPendingInit = false;

        //Try to do the inits
        if(EquipSession != null && EquipSession.State == EEquipSessionState.PendingInit)
        {
            TryFinishEquipItem(EquipSession);
            if(EquipSession != null && EquipSession.State == EEquipSessionState.PendingInit)
            {
                _hasPendingInit = true;
            }
        }
        var gear = EquippedGearSessions.GetEnumerator();
        while(gear.MoveNext())
        {
            var gearSession = gear.Current.Value;
            if(gearSession != null && gearSession.State == EEquipSessionState.PendingInit)
            {
                TryFinishInitGear(gearSession);
                if(gearSession.State == EEquipSessionState.PendingInit)
                {
                    _hasPendingInit = true;
                }
            }
        }
    }

    /// <summary>
    /// The server tick by default; TryFinishEquipItem checks CanEquip only for other sources.
    /// </summary>
    protected virtual EEventExecutionSource GetExecutionSource()
    {
        return EEventExecutionSource.StandardTickServer;
    }

    public virtual void OnNetDestroy()
    {
        _destroying = true;
        TryUnEquipItem();
        StorageConfig storageConfig = GetStorageConfig();

        if(storageConfig == null)
        {
            return;
        }

        // Gear is released for the slots listed in EquipSlots of the config returned by
        // GetStorageConfig.
        for(int i = 0 ; i < storageConfig.EquipSlots.Count; ++i)
        {
            UnEquipGear(storageConfig.EquipSlots[i]);
        }
    }

    public virtual void ForceUnEquip(ItemObject itemObject)
    {}

    /// <summary>
    /// With no session or no state machine, ironsights are allowed. Otherwise the answer comes from
    /// the current state, which must be an EquipTickedState.
    /// </summary>
    public bool CanIronsight()
    {
        if(EquipSession == null)
        {
            return true;
        }

        if(EquipSession.StateMachine == null)
        {
            return true;
        }

        return ((EquipTickedState)EquipSession.StateMachine.currentState).CanIronsight;
    }

    [ContextMenu("Dump gear sessions")]
    public void DumpGearSessions()
    {
        string dump = "Gear session dump";
        foreach (var pair in EquippedGearSessions)
        {
            string nameKey = (pair.Value != null && pair.Value.RootItem != null) ? ItemExtensions.GetNameKey(pair.Value.RootItem) : "NULL";
            dump += string.Format("\n{0} : {1}", pair.Key, nameKey);
        }
        Debug.Log(dump);
    }

    /// <summary>
    /// Pairs with ResumeEquipSessionMods; while suspended, TryUnEquipItem calls are deferred.
    /// </summary>
    public void SuspendEquipSessionMods()
    {
        _sessionModsSuspended = true;
    }

    public void ResumeEquipSessionMods()
    {
        _sessionModsSuspended = false;
        // Several unequip requests made while suspended collapse into one call here.
        if(_pendingUnequip)
        {
            _pendingUnequip = false;
            TryUnEquipItem();
        }
    }
}

public class BlackboardCache
{
    public List<object> Data = new List<object>();
}
