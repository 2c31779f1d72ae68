/*
 * Acts as server-side authority for an entity's equipment: it decides what is held and worn and
 * tells clients. Held items go out as buffered E and EU RPCs carrying the item id plus the bound
 * blackboard, each replaced on resend so clients joining later get only the latest. Worn gear goes
 * through NotifyGearSlot, which keeps one buffered RPCEquipGear per slot in _gearBufferedChannels.
 * OnTransition and SerializeEvent queue state-machine transitions and trigger events as byte
 * pairs, which WriteProxyUpdate drains, while WriteOwnerUpdate packs the owner's state. Inventory
 * invalidation drives UpdateGear, and new clients get the current state through
 * ClientSpawningObject.
 */
using System.Collections.Generic;
using UnityEngine;
using uLink;

[SDKScript]
public class EquippedHandlerServer : EquippedHandlerSimulated, IClientSpawnCallback
{
    public int NextUpdateStartTick;
    public int ProxyTicksPerUpdate = 1;
    public bool NeedsProxyUpdate;
    public bool NeedsOwnerBlackboardUpdate;

    /// <summary>
    /// Pending pairs of (state index, sub-tick fraction in 128ths) for proxies. Indices 126 and 127
    /// are reserved for trigger events.
    /// </summary>
    private readonly Queue<KeyValuePair<byte, byte>> _transitionEventByteStream = new Queue<KeyValuePair<byte, byte>>();
    /// <summary>
    /// Holds at most one buffered RPC handle per gear slot, so it can be removed when that slot
    /// changes.
    /// </summary>
    protected readonly Dictionary<int, BufferedRPCConfig> _gearBufferedChannels = new Dictionary<int, BufferedRPCConfig>();
    /// <summary>
    /// The last item announced for each gear slot, which NotifyGearSlot compares against storage.
    /// </summary>
    protected readonly Dictionary<int, ItemObject> _currentlyEquippedGear = new Dictionary<int, ItemObject>();

    // *** equip effects
    public ImpulseEffectAsset GearEquippedSound;
    public ImpulseEffectAsset GearRemovedSound;
    /// <summary>
    /// Cleared only at the start of UpdateGear, so one pass plays at most one equip or removal
    /// sound across all slots.
    /// </summary>
    private bool _effectFiredThisFrame = false;

    public override void Awake()
    {
        base.Awake();
        CreateGearDictionary<ItemObject>(_currentlyEquippedGear);
        // Any inventory change re-evaluates all gear slots.
        _storage.Invalidated += StorageOnInvalidated;
    }

    public override void OnNetInstantiate()
    {
        // Registers for client-spawn callbacks so ClientSpawningObject can send new clients the
        // current state.
        Singleton<HNetworkManager>.Instance.RegisterSpawnCallback(this, networkView);
        
        // Call base to tell the supporting components too.
        base.OnNetInstantiate();
    }

    private void StorageOnInvalidated(Inventory sender)
    {
        UpdateGear();
    }

    /// <summary>
    /// Brings one gear slot in line with storage; the slot counts as empty while gear override is
    /// on or forceEmpty is set. With notifyLinked, the slot this one overrides is emptied first and
    /// re-notified from storage after the change. On removal, the slot from GetOverriddenBy is
    /// emptied and re-read as well. An item that fails CanEquip takes the removal path but is still
    /// stored as the slot's current gear.
    /// </summary>
    protected void NotifyGearSlot(int slotNumber, bool forceEmpty = false, bool notifyLinked = false)
    {
        var newItem = _gearOverride || forceEmpty ? null : _storage.GetSlot(slotNumber);
        var oldItem = _currentlyEquippedGear[slotNumber];
        if (!ReferenceEquals(oldItem, newItem))
        {
            StorageConfig config = _storage.StorageConfig;

            if (notifyLinked && config != null)
            {
                int overSlot = config.GetTargetOverride(slotNumber);
                if (overSlot >= 0)
                {
                    NotifyGearSlot(overSlot, true);
                }
            }

            if (newItem != null && newItem.CanEquip())
            {   
                Singleton<GlobalItemManager>.Instance.ItemEquipped(newItem, networkView);
                Singleton<GlobalItemManager>.Instance.SyncDirty();
                // Buffered so clients joining later also see the gear. SetRPCChannel drops the
                // slot's previous buffered call first.
                BufferedRPCConfig bufferedCfg = RPC("RPCEquipGear", uLink.RPCMode.OthersBuffered, newItem.GetItemId(), slotNumber);
                SetRPCChannel(slotNumber, bufferedCfg);

                // *** equip effect 
                if (GearEquippedSound != null && !_effectFiredThisFrame)
                {
                    ImpulseEffectContext impulseContext = new ImpulseEffectContext
                    {
                        HitEntity = networkView,
                        Hitbox = EHitboxItem.None,
                        HitLocal = false,
                        ImpactPercent = 1.0f,
                        MaterialHit = EMaterialType.Dirt,
                        Normal = Vector3.up,
                        Position = transform.position + Vector3.up,
                        SourceLocal = false,
                        Velocity = Vector3.zero,
                    };

                    _effectFiredThisFrame = true;
                    Singleton<EffectManagerServer>.Instance.TriggerEffectAsset(GearEquippedSound, impulseContext, networkView.owner);
                }
            }
            else
            {
                // Remove the item
                RPC("RPCUnEquipGear", uLink.RPCMode.Others, slotNumber);
                // The removal RPC itself is not buffered. Removing the slot's buffered equip call
                // is what keeps later joiners from seeing the gear.
                RemoveRPCInChannel(slotNumber);
                
                // *** unequip effect 
                if (GearRemovedSound != null && !_effectFiredThisFrame)
                {
                    ImpulseEffectContext impulseContext = new ImpulseEffectContext
                    {
                        HitEntity = networkView,
                        Hitbox = EHitboxItem.None,
                        HitLocal = false,
                        ImpactPercent = 1.0f,
                        MaterialHit = EMaterialType.Dirt,
                        Normal = Vector3.up,
                        Position = transform.position + Vector3.up,
                        SourceLocal = false,
                        Velocity = Vector3.zero,
                    };

                    Singleton<EffectManagerServer>.Instance.TriggerEffectAsset(GearRemovedSound, impulseContext, networkView.owner);
                    _effectFiredThisFrame = true;
                }

                if (notifyLinked && config != null)
                {
                    int unOverSlot = config.GetOverriddenBy(slotNumber);
                    if (unOverSlot >= 0)
                    {
                        NotifyGearSlot(unOverSlot, true, false);
                        NotifyGearSlot(unOverSlot, false, false);
                    }              
                }
            }

            _currentlyEquippedGear[slotNumber] = newItem;     
            if (notifyLinked && config != null)
            {
                int overSlot = config.GetTargetOverride(slotNumber);
                if (overSlot >= 0)
                {
                    NotifyGearSlot(overSlot);
                }   
            }
        }
    }

    /// <summary>
    /// Re-checks every configured equip slot, linked slots included. Inventory changes and override
    /// changes both come through here.
    /// </summary>
    public void UpdateGear()
    {
        _effectFiredThisFrame = false;
        for (int i = 0; i < _storage.StorageConfig.EquipSlots.Count; i++)
        {
            NotifyGearSlot(_storage.StorageConfig.EquipSlots[i], false, true);       
        }
    }

    public override void EquipItem(ItemObject instance)
    {
        // After the base equip, the item is announced by replacing the buffered E with one
        // carrying the item id and bound blackboard to everyone but the owner. The owner gets the
        // blackboard through WriteOwnerUpdate when one is bound. OnStatsChanged then refreshes
        // stat-bound values and re-sends EU.
        base.EquipItem(instance);

        if (EquipSession == null)
        {
            return;
        }

        Singleton<GlobalItemManager>.Instance.ItemEquipped(instance, networkView);
        Singleton<GlobalItemManager>.Instance.SyncDirty();

        RemoveRPCsByName("E");
        BitStreamPooled lease = Singleton<HNetworkManager>.Instance.BitStreamPool.GetBufferedRPCLease(BufferedRPCType.Equip_Item);
        lease.Stream.WriteInt32(instance.GetItemId());

        EquipSession.StateMachine.WriteBoundBlackboardToStream(lease.Stream);
        RPCS("E", uLink.RPCMode.OthersExceptOwnerBuffered, true, lease);

        NeedsOwnerBlackboardUpdate = HasBoundBlackboard();
        OnStatsChanged();
    }

    private bool HasBoundBlackboard()
    {
        return EquipSession != null && EquipSession.StateMachine != null && EquipSession.StateMachine.BlackboardStatBindings.Count > 0;
    }

    protected override void OnUnequip(int slotNumber)
    {
        // Skipped while destroying. Both buffered held-item RPCs are cleared and U is buffered for
        // all, so clients joining later receive only the unequip.
        if (_destroying)
        {
            return;
        }
        base.OnUnequip(slotNumber);
        RemoveRPCsByName("E");
        RemoveRPCsByName("EU");
        RPC("U", uLink.RPCMode.AllBuffered);
    }
    protected override EEventExecutionSource GetExecutionSource()
    {
        return EEventExecutionSource.StandardTickServer;
    }

    public void WriteOwnerUpdate(BitStream stream)
    {
        // Byte one packs the slot in the low three bits and the state number above them: slot 2
        // with state 5 gives 2 + 40 = 42. The slot must stay below 8, and the byte keeps only
        // states 0–31. Progress goes as 0–255 (0.5 → 127), storage ammo as 16 bits and weapon ammo
        // as one byte. A flag then says whether the bound blackboard follows, and both update
        // flags are cleared.
        stream.WriteByte((byte)(ServerState.SlotNumber + ((int)(ServerState.StateNumber << 3))));
        stream.WriteByte((byte)(ServerState.StateProgress * 255f));
        stream.WriteUInt16((ushort)ServerState.StorageAmmoCount);
        stream.WriteByte((byte)ServerState.WeaponAmmoCount);
        NeedsOwnerUpdate = false;

        stream.WriteBoolean(NeedsOwnerBlackboardUpdate);
        if (NeedsOwnerBlackboardUpdate && EquipSession != null && EquipSession.StateMachine != null)
        {
            EquipSession.StateMachine.WriteBoundBlackboardToStream(stream);
        }
        NeedsOwnerBlackboardUpdate = false;
    }


    public void WriteProxyUpdate(BitStream stream)
    {
        // Writes every pending pair and empties the queue. The last pair gets 128 added to its
        // index, the end marker ReadProxyUpdate looks for, so queue [3, 127] writes 3 then 255.
        // Indices above 127 would collide with that marker, hence the error log.
        while (_transitionEventByteStream.Count > 0)
        {
            KeyValuePair<byte, byte> item = _transitionEventByteStream.Dequeue();
            if (item.Key > 127)
            {
                Debug.LogError("Too many states in state machine for serializer");
            }
            //Trys to mark the first bit if this is the most recent one
            stream.WriteByte((byte)(item.Key+ (_transitionEventByteStream.Count>0 ? 0 : 128)));
            stream.WriteByte(item.Value);
        }
        NeedsProxyUpdate = false;
    }
    
    public override void OnTransition(byte newState, float backDelta)
    {

        // Stamps a transition with its fractional tick: backDelta is converted to ticks at 0.05
        // per tick and subtracted from entity time. Example: EntityTime 100 and backDelta 0.01
        // give 99.8, lastTick 99, lerp 0.8 and byte 102.
        float messageTime = _sharedEntityManager.EntityTime - backDelta / 0.05f;
        int lastTick = (int)messageTime;
        int nextTick = lastTick + 1;

        float lerp = Mathf.InverseLerp(lastTick, nextTick, messageTime);

        var msg = (byte) (lerp * 128);

        _transitionEventByteStream.Enqueue(new KeyValuePair<byte, byte>(newState, msg));

        NeedsProxyUpdate = true;
    }

    public override void SerializeEvent(EquipEventData eventData, int triggerIndex)
    {
        // Trigger index 0 is sent as 127 and index 1 as 126, the codes the proxy maps back to
        // _equipTriggers[0] and [1]. A third trigger cannot be encoded and is dropped. The time
        // fraction is encoded as in OnTransition.
        if (triggerIndex > 1)
        {
            Debug.LogError("Too many triggers on state, 2 maximum ");
            return;
        }

        float messageTime = eventData.EntityTimeFluid;
        int lastTick = (int)messageTime;
        int nextTick = lastTick + 1;

        float lerp = Mathf.InverseLerp(lastTick, nextTick, messageTime);

        var msg = (byte) (lerp * 128);

        //We use byte 126 and 127 in this case things dont need to be in order at all we just wanna throw through the event
        _transitionEventByteStream.Enqueue(new KeyValuePair<byte, byte>(triggerIndex != 0 ? (byte)126 : (byte)127, msg));

        NeedsProxyUpdate = true;
    }


    public void RemoveRPCInChannel(int channel)
    {
        // Removes the slot's buffered RPC along with its entry; a null entry is left in place.
        if (_gearBufferedChannels.TryGetValue(channel, out BufferedRPCConfig config))
        {
            if (config != null)
            {
                RemoveRPCExplicit(config);
                _gearBufferedChannels.Remove(channel);
            }
        }
    }

    public void SetRPCChannel(int channel, BufferedRPCConfig config)
    {
        RemoveRPCInChannel(channel);
        _gearBufferedChannels[channel] = config;
    }


    protected override void OnOverrideEquip(bool value, bool weaponOnly)
    {
        // Entering override drops whatever is in the heavy slot along the camera's fire direction
        // and clears the effective item before the base handler unequips.
        if (value)
        {
            ItemObject item = _storage.GetSlot(HEAVY_SLOT_INDEX);
            if (item != null)
            {
                _storage.DropSlot(16, RefCache.PlayerCamera.SimData.FireDirectionWorldSpace);
            }

            _effectiveEquippedItem = null;
        }
        base.OnOverrideEquip(value, weaponOnly);
    }

    public override void SetEquipOverride(bool isOverriden, bool weaponOnly = true)
    {
        // Gear is re-evaluated under the new override. A remote owner is told through
        // RPCOverrideEquip, while a locally owned view already has the value.
        base.SetEquipOverride(isOverriden, weaponOnly);
        
        //Make it so that we re-trigger the enabling of gear uppon change of mode
        UpdateGear();
        if (!networkView.isMine)
        {
            RPC("RPCOverrideEquip", uLink.RPCMode.Owner, isOverriden, weaponOnly);
        }
    }

    public override void ForceUnEquip(ItemObject itemObject)
    {
        // Also finds the first gear slot whose session holds the item, forces it empty, then
        // re-reads it and its linked slots from storage.
        base.ForceUnEquip(itemObject);
        for (int i = 0; i < _storage.StorageConfig.EquipSlots.Count; i++)
        {
            int index = _storage.StorageConfig.EquipSlots[i];

            GearSession gearSession = EquippedGearSessions[index];
            if (gearSession != null && ReferenceEquals(gearSession.RootItem, itemObject))
            {
                NotifyGearSlot(index, true);
                NotifyGearSlot(index, false, true);
                return;
            }
        }
    }

    public void OnStatsChanged()
    {
        // Refreshes stat-bound state-machine variables and stat-bound attack effects. It then
        // replaces the buffered EU with the current blackboard for non-owners and flags one for
        // the owner.
        if (EquipSession == null || EquipSession.StateMachine == null)
        {
            return;
        }

        EquipSession.StateMachine.UpdateStatBoundVars(EquipSession.Handler.RefCache.Stats);

        ItemComponentStatBoundAttackEffects statBoundAttackEffects = EquipSession.RootItem.GetComponent<ItemComponentStatBoundAttackEffects>(false);

        if (statBoundAttackEffects != null)
        {
            statBoundAttackEffects.RecalculateStats(EquipSession);
        }

        NeedsOwnerBlackboardUpdate = HasBoundBlackboard();
        BitStreamPooled lease = Singleton<HNetworkManager>.Instance.BitStreamPool.GetBufferedRPCLease(BufferedRPCType.Equip_ItemBlackboardSync);
        lease.Stream.WriteInt32(EquipSession.RootItem.GetItemId());

        EquipSession.StateMachine.WriteBoundBlackboardToStream(lease.Stream);

        RemoveRPCsByName("EU");
        RPCS("EU", uLink.RPCMode.OthersExceptOwnerBuffered, true, lease);
    }

    public void OnStatChanged(EntityFluidEffectKey effectKey, float newValue)
    {
        // Single-stat version of OnStatsChanged; attack effects are not recalculated here.
        if (EquipSession == null || EquipSession.StateMachine == null)
        {
            return;
        }

        EquipSession.StateMachine.UpdateStatIfBound(effectKey, newValue);

        NeedsOwnerBlackboardUpdate = HasBoundBlackboard();
        BitStreamPooled lease = Singleton<HNetworkManager>.Instance.BitStreamPool.GetBufferedRPCLease(BufferedRPCType.Equip_ItemBlackboardSync);
        lease.Stream.WriteInt32(EquipSession.RootItem.GetItemId());

        EquipSession.StateMachine.WriteBoundBlackboardToStream(lease.Stream);

        RemoveRPCsByName("EU");
        RPCS("EU", uLink.RPCMode.OthersExceptOwnerBuffered, true, lease);
    }

    //Intended for server use ONLY
    [RPC]
    public void ReReqBB()
    {
        // Only flags the next owner update to carry the blackboard, and only when one is bound.
        NeedsOwnerBlackboardUpdate = HasBoundBlackboard();
    }
    


    public void ClientSpawningObject(NetworkPlayer player)
    {
        // Sends the joining player the current state index and normalized time, which the proxy's
        // InitEquipTransition applies.
        if (EquipSession == null || EquipSession.StateMachine == null)
        {
            return;
        }

        byte targetState;
        float normalTime;
        EquipSession.StateMachine.GetStateData(out targetState, out normalTime);
        RPC("InitEquipTransition", player, targetState, normalTime);
    }
}
