/*
 * Tracks an entity's stats as continuous fluid effects keyed by EntityFluidEffectKey and timed
 * binary effects keyed by EntityBinaryEffect. They are ticked through SlowUpdate from a load
 * balancer or, with TickSelf off, by one Think at network start. Awake builds and initialises the
 * fluid effects from Builders; NetworkStart and later calls reset them, with triggers suspended
 * and the _active metabolism flag off while that runs. On the server, binary effects count down in
 * Think and removed keys are queued in _removedBinaryItems. Changes reach the owner through
 * WriteOwnerUpdate and ReadOwnerUpdate, and other peers through a buffered RPC; save data follows
 * the owner format but names types by GUID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;


[SDKScriptAttribute(NoMethods=true)]
public class EntityStats : RefTrackedBehavior<EntityStats>, ISlowUpdatable
{
    /// <summary>
    /// When true, InvalidateProxyBinaryEffects rebroadcasts the binary effect list to other peers;
    /// when false it returns at once, so proxies get no list from this component.
    /// </summary>
    public bool                                 SyncProxyBinaryEffects;
    /// <summary>
    /// Chooses LoadBalancerGuaranteed over LoadBalancer; NetworkStart and OnNetDestroy both read
    /// it, so changing it after NetworkStart leaves the entity registered in the other balancer.
    /// </summary>
    public bool                                 GuaranteedLoadBalancing;

    /// <summary>
    /// Base think rate; GetThinksPerSecond multiplies it by ThinkCoefficient, e.g. 1.0 × 0.5 gives
    /// 0.5.
    /// </summary>
    public                      float           TickRate                 = 1.0f;
    /// <summary>
    /// If true, PurgeBinaryEffects empties _removedBinaryItems after deleting the queued keys; if
    /// false the keys stay queued until WriteOwnerUpdate sends and clears them.
    /// </summary>
    public                      bool            SelfClearBinaryEffects   = true;
    /// <summary>
    /// If true, NetworkStart registers with a load balancer that drives SlowUpdate; if false the
    /// entity is deregistered and thinks once with zero delta, so further ticks must come from
    /// ForceThink or another caller.
    /// </summary>
    public                      bool            TickSelf                 = true;

    [NonSerialized]
    public                      bool            DebugStats;

    [NonSerialized]
    public      float           ThinkCoefficient  = 1.0f;

    /// <summary>
    /// Set by each active Think to true only on a server that does not own the entity and is not
    /// also a client; WriteOwnerUpdate clears it.
    /// </summary>
    [NonSerialized]
    public      bool            NeedsOwnerUpdate;

    /// <summary>
    /// Set by each active Think to whether this peer is a client; nothing in this class clears it.
    /// </summary>
    [NonSerialized]
    public      bool            NeedsProxyUpdate;

    /// <summary>
    /// Run in list order by the first ReInitialize, each receiving this component; null entries are
    /// logged and skipped.
    /// </summary>
    public  List<EntityStatsBuilder>    Builders;
    /// <summary>
    /// Snapshot of _fluidEffects values taken by the first ReInitialize; Think and the trigger
    /// suspend/resume loops walk this list, so effects added to _fluidEffects afterwards are not
    /// ticked by Think.
    /// </summary>
    private readonly                    List<IEntityFluidEffect>        _fluidEffectList    = new List<IEntityFluidEffect>();

    public  Vector3                     Centre;

    private bool                        _initialized;

    private readonly                    Dictionary<EntityFluidEffectKey, IEntityFluidEffect>            _fluidEffects;
    /// <summary>
    /// Per-hitbox overrides keyed by base effect type, checked by GetFluidEffectForHitbox before it
    /// falls back to _fluidEffects.
    /// </summary>
    private readonly                    Dictionary<EHitboxItem, Dictionary<EntityFluidEffectKey, IEntityFluidEffect>> _hitboxBoundfluidEffects;
    private readonly                    Dictionary<EntityBinaryEffect, BinaryEffectInstance>            _binaryEffects;
    /// <summary>
    /// Keys whose instance Remove succeeded, deleted from _binaryEffects after enumeration and sent
    /// to the owner by WriteOwnerUpdate, which then clears the list.
    /// </summary>
    private readonly                    List<EntityBinaryEffect>                                        _removedBinaryItems;

    /// <summary>
    /// Metabolism flag: when false, Think skips effect ticking and flag updates, but the server
    /// still purges binary effects.
    /// </summary>
    private                             bool                                                            _active = false;
    private                             bool                                                            _instantiated = false;

	public EntityStats()
	{
	    _initialized             = false;
	    
	    _fluidEffects           = new Dictionary<EntityFluidEffectKey, IEntityFluidEffect>();
	    _binaryEffects           = new Dictionary<EntityBinaryEffect, BinaryEffectInstance>();
	    _removedBinaryItems      = new List<EntityBinaryEffect>();
        // EHitboxItemComparer hashes each hitbox by its integer value.
        _hitboxBoundfluidEffects      = new Dictionary<EHitboxItem, Dictionary<EntityFluidEffectKey, IEntityFluidEffect>>(new EHitboxItemComparer());
	}

	public void Awake()
	{
	    // The first call takes the build branch: builders run, and the effects are snapshotted and
	    // initialised.
	    ReInitialize(true);
	}

    protected override void NetworkStart()
    {
        // If Awake already ran, _initialized is true, so this takes the reset branch:
        // ResetOnRespawn binary effects are removed and fluid effects are reset.
        ReInitialize(false);
        
        if (TickSelf)
        {
            if (GuaranteedLoadBalancing)
            {
                LoadBalancerGuaranteed.Instance.RegisterItem(this);
            }
            else
            {
                LoadBalancer.Instance.RegisterItem(this);
            }
        }
        else
        {
            if (GuaranteedLoadBalancing)
            {
                LoadBalancerGuaranteed.Instance.DeRegisterItem(this);
            }
            else
            {
                LoadBalancer.Instance.DeRegisterItem(this);
            }

            // One zero-delta tick: fluid effects think, the owner/proxy flags are set, and the
            // purge subtracts nothing from expiry times.
            Think(0);
        }
    }

    protected override void OnNetDestroy()
    {
        base.OnNetDestroy();

        if (GuaranteedLoadBalancing)
        {
            LoadBalancerGuaranteed.Instance.DeRegisterItem(this);
        }
        else
        {
            LoadBalancer.Instance.DeRegisterItem(this);
        }
    }

    public float SlowUpdate(float tickSizes)
    {
        Think(tickSizes);

        // The returned value grows with the effect count, e.g. 12 fluid plus 4 binary effects give
        // 16 / 16.0 = 1.0.
        return ((_fluidEffectList.Count + _binaryEffects.Count) / 16.0f);
    }

    public void ReInitialize(bool isInstantiating)
    {
        // Clears _active so Think does no effect ticking while effects are rebuilt or reset;
        // StartMetabolism at the end turns it back on.
        StopMetabolism();
        if (!_initialized)
        {
            if (Builders != null)
            {
                int count = Builders.Count;
                for (int index = 0; index < count; ++index)
                {
                    if (Builders[index] == null)
                    {
                        Debug.LogError($"EntityStats {this} missing builder at index {index}!", this);
                        continue;
                    }
                    Builders[index].Build(this);                
                }
            }
            
            // If an earlier attempt threw before _initialized was set, this branch runs again, and
            // Clear keeps the snapshot from holding duplicates.
            _fluidEffectList.Clear();
            Dictionary<EntityFluidEffectKey, IEntityFluidEffect>.Enumerator enumerator = _fluidEffects.GetEnumerator();
            while (enumerator.MoveNext())
            {
                IEntityFluidEffect effect = enumerator.Current.Value;
                _fluidEffectList.Add(effect);
            }

            foreach (IEntityFluidEffect effect in _fluidEffectList)
            {
                try
                {
                    // Triggers stay suspended through Initialise and are resumed only after the
                    // whole pass, near the end of the method.
                    effect.SuspendTriggers();
                    effect.Initialise(this);
                }
                catch (Exception e)
                {
                    Debug.LogError("Error Reinitializing EntityStat " + effect.GetEffectKey(), null);
                    Debug.LogException(e, null);
                    // Rethrowing leaves _initialized false and the metabolism stopped, so a later
                    // call repeats the build branch.
                    throw;
                }

            }

            _initialized = true;
        }
        else
        {
            // A server that does not own the entity asks every peer except the owner to reset its
            // copy; RPCReInitializeClient ignores the request on servers.
            if (uLink.Network.isServer && !networkView.isOwner)
            {
                RPC(nameof(RPCReInitializeClient), uLink.RPCMode.OthersExceptOwner);
            }

            // Keys are collected in _removedBinaryItems and deleted after the loop, since removing
            // from a Dictionary while enumerating it throws.
            Dictionary<EntityBinaryEffect, BinaryEffectInstance>.Enumerator bEnumerator = _binaryEffects.GetEnumerator();
            while (bEnumerator.MoveNext())
            {
                EntityBinaryEffect     type = bEnumerator.Current.Key;
                BinaryEffectInstance inst = bEnumerator.Current.Value;
                if (inst.EffectDefinition.ResetOnRespawn)
                {
                    if (uLink.Network.isServer)
                    {
                        while (!inst.Remove())
                        {
                            
                        }
                       
                    }
                    else
                    {
                        // Clients only drop the effect from BinaryEffectBar instead of calling the
                        // instance's Remove.
                        BinaryEffectBar.Instance.RemoveEffect(inst.EffectDefinition);
                    }
                    _removedBinaryItems.Add(bEnumerator.Current.Key);
                }
            }

            for (int i = 0; i < _removedBinaryItems.Count; i++)
            {
                _binaryEffects.Remove(_removedBinaryItems[i]);
            }

            // Clients clear the queue now; the server keeps it so WriteOwnerUpdate can send these
            // removals to the owner.
            if (!uLink.Network.isServer)
            {
                _removedBinaryItems.Clear();
            }

            for (int i = 0; i < _fluidEffectList.Count; i++)
            {
                IEntityFluidEffect effect = _fluidEffectList[i];
                effect.SuspendTriggers();
            
                effect.Reset(effect.GetResetOnRespawn()); 
            }
        }

        // Skipped for the Awake call; otherwise, with sync enabled, proxies get the binary list as
        // it stands after the removals above.
        if (!isInstantiating && SyncProxyBinaryEffects)
        {
            InvalidateProxyBinaryEffects();
        }

        // Runs after either branch, ending the suspension started above; effects outside the
        // snapshot are not touched.
        for (int i = 0; i < _fluidEffectList.Count; i++)
        {
            IEntityFluidEffect effect = (_fluidEffectList[i]);

            effect.ResumeTriggers();
        }
        StartMetabolism();
    }

    [uLink.RPC]
    public void RPCReInitializeClient(uLink.NetworkMessageInfo info)
    {
        // Servers ignore the request, since they ran their own reset before sending it.
        if (uLink.Network.isServer) return;

        ReInitialize(false);
    }

    protected void Think(float deltaTime)
    {
        if (_active)
        {
            for (int i = 0; i < _fluidEffectList.Count; i++)
            {
                _fluidEffectList[i].Think(deltaTime);
            }

            if (uLink.Network.isServer)
            {
                Dictionary<EntityBinaryEffect, BinaryEffectInstance>.Enumerator enumerator = _binaryEffects.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    enumerator.Current.Value.Think(deltaTime);
                }
            }

            // A dedicated server with a remote owner gets true; a client, or a server that owns
            // the entity, gets false.
            NeedsOwnerUpdate = !(uLink.Network.isServer && networkView.isOwner) && !uLink.Network.isClient;
            NeedsProxyUpdate = uLink.Network.isClient;
        }

        // Runs even when _active is false, so timed binary effects keep counting down while
        // metabolism is stopped.
        if (uLink.Network.isServer)
        {
            PurgeBinaryEffects(deltaTime);
        }
    }

    /// <summary>
    /// Wire format: a byte fluid count, then per fluid a ushort type index and the effect's owner
    /// data; a byte binary count, then per binary a ushort index and a float ExpireTime; a byte
    /// removed count, then a ushort index per removed key. ReadOwnerUpdate reads the same order.
    /// With force every effect is sent; otherwise only flagged ones are sent.
    /// </summary>
    public void WriteOwnerUpdate(uLink.BitStream stream, bool force = false)
    {
        Dictionary<EntityFluidEffectKey, IEntityFluidEffect>.Enumerator fluidEnumerator = _fluidEffects.GetEnumerator();
        int fluidOwnerUpdateCount = 0;
        // The count must match what the write loop below emits, because the reader trusts it; both
        // passes use the same force-or-NeedsOwnerUpdate test.
        if (force)
        {
            fluidOwnerUpdateCount = _fluidEffects.Count;
        }
        else
        {
            while (fluidEnumerator.MoveNext())
            {
                KeyValuePair<EntityFluidEffectKey, IEntityFluidEffect> fluidPair = fluidEnumerator.Current;
                if (fluidPair.Value.NeedsOwnerUpdate())
                {
                    fluidOwnerUpdateCount++;
                }
            }
        }

        // Dictionary enumerators are structs that cannot be rewound, so the write pass takes a
        // fresh one.
        fluidEnumerator = _fluidEffects.GetEnumerator();
        // Counts go out as single bytes, so each section carries 0 to 255 entries.
        stream.WriteByte((byte)fluidOwnerUpdateCount);

        while (fluidEnumerator.MoveNext())
        {
            KeyValuePair<EntityFluidEffectKey, IEntityFluidEffect> fluidPair = fluidEnumerator.Current;
            if (fluidPair.Value.NeedsOwnerUpdate() || force)
            {
                stream.WriteUInt16(RuntimeHurtDB.Instance.GetTypeInstanceIndex(fluidEnumerator.Current.Key));
                fluidEnumerator.Current.Value.WriteToOwnerStream(stream);
            }
        }

        int binaryOwnerUpdateCount = 0;
        Dictionary<EntityBinaryEffect, BinaryEffectInstance>.Enumerator binaryEnumerator = _binaryEffects.GetEnumerator();
        if (force)
        {
            binaryOwnerUpdateCount = _binaryEffects.Count;
        }
        else
        {
            while (binaryEnumerator.MoveNext())
            {
                KeyValuePair<EntityBinaryEffect, BinaryEffectInstance> binaryPair = binaryEnumerator.Current;
                if (binaryPair.Value.NeedsOwnerUpdate)
                {
                    binaryOwnerUpdateCount++;
                }
            }
        }


        stream.WriteByte((byte) binaryOwnerUpdateCount);
        
        binaryEnumerator = _binaryEffects.GetEnumerator();

        while (binaryEnumerator.MoveNext())
        {
            KeyValuePair<EntityBinaryEffect, BinaryEffectInstance> binaryPair = (binaryEnumerator.Current);
            EntityBinaryEffect type = binaryPair.Key;
            BinaryEffectInstance effect = binaryEnumerator.Current.Value;

            if (effect.NeedsOwnerUpdate || force)
            {
                stream.WriteUInt16(RuntimeHurtDB.Instance.GetTypeInstanceIndex(type));
                stream.WriteSingle(effect.ExpireTime);
                // Cleared once written, so later non-forced updates skip this effect until
                // something flags it again.
                effect.NeedsOwnerUpdate = false;
            }
        }

        stream.WriteByte((byte)_removedBinaryItems.Count);
        
        for (int i = 0; i < _removedBinaryItems.Count; i++)
        {
            stream.WriteUInt16(RuntimeHurtDB.Instance.GetTypeInstanceIndex(_removedBinaryItems[i]));
        }

        // Removals are sent once; clearing stops them from being resent.
        _removedBinaryItems.Clear();

        NeedsOwnerUpdate = false;
    }

    public void ReadOwnerUpdate(uLink.BitStream stream)
    {
        byte fluidCount = stream.ReadByte();
        for (int i = 0; i < fluidCount; ++i)
        {
            EntityFluidEffectKey type = RuntimeHurtDB.Instance.GetTypeInstanceFromIndex<EntityFluidEffectKey>(stream.ReadUInt16());
            IEntityFluidEffect effect;
            if (_fluidEffects.TryGetValue(type, out effect))
            {
                effect.ReadFromOwnerStream(stream);
            }
            else
            {
                // Entries have no length prefix, so data for a missing effect cannot be skipped;
                // the method throws instead.
                throw new Exception("Didnt find fluid effect: " + type);
            }
        }
        bool needsAlert = false;
        byte binaryCount = stream.ReadByte();
        for (int i = 0; i < binaryCount; i++)
        {
            needsAlert = true;
            EntityBinaryEffect type = RuntimeHurtDB.Instance.GetTypeInstanceFromIndex<EntityBinaryEffect>(stream.ReadUInt16());
            float time = stream.ReadSingle();

            BinaryEffectInstance inst;
            if (_binaryEffects.TryGetValue(type, out inst))
            {
                // Known effect: only its expiry is updated and its bar entry re-added.
                inst.ExpireTime = time;
                BinaryEffectBar.Instance.AddEffect(inst);
            }
            else
            {
                {
                    // New effect on this peer: created with the received expiry, announced with a
                    // + alert and shown on the bar; unlike AddBinaryEffect, Apply is not called.
                    inst = new BinaryEffectInstance(this, type, time);
                    _binaryEffects[type] = inst;
                    AlertManager.Instance.GenericTextClient($"+{inst.EffectDefinition.LocalizedName}");
                    BinaryEffectBar.Instance.AddEffect(inst);

                }
            }
        }

        binaryCount = stream.ReadByte();

        for (int i = 0; i < binaryCount; i++)
        {
            needsAlert = true;
            EntityBinaryEffect type = RuntimeHurtDB.Instance.GetTypeInstanceFromIndex<EntityBinaryEffect>(stream.ReadUInt16());

            BinaryEffectBar.Instance.RemoveEffect(type);
            _binaryEffects.Remove(type);

            AlertManager.Instance.GenericTextClient($"-{type.LocalizedName}");
        }

        // Any binary add or removal invalidates the owner-side effect manager once, after all
        // entries are read.
        if (needsAlert)
        {
            BinaryEffectManagerPlayerOwner.Invalidate();
        }
    }

    /// <summary>
    /// Save format: a byte count of fluid effects whose key has a GUID, then per effect its GUID
    /// string and owner-stream data; a byte count of serialized AppliedEntityBinaryEffect keys,
    /// then per key its GUID and ExpireTime. GUIDs replace the runtime type indices of the network
    /// path.
    /// </summary>
    public void WriteSaveData(uLink.BitStream stream)
    {
        int fluidCount = 0;
        
        // Counted with the same empty-GUID test as the loop below, so the written count matches
        // the entries written.
        fluidCount = _fluidEffects.Count(x => !string.IsNullOrEmpty(RuntimeHurtDB.Instance.GetGuid(x.Key)));
        
        Dictionary<EntityFluidEffectKey, IEntityFluidEffect>.Enumerator fluidEnumerator = _fluidEffects.GetEnumerator();
        
        stream.WriteByte((byte)fluidCount);
        
        while (fluidEnumerator.MoveNext())
        {
            string guid = RuntimeHurtDB.Instance.GetGuid(fluidEnumerator.Current.Key);
            // Skipped entries are left out of the fluidCount already written, so the loader
            // stays aligned.
            if (string.IsNullOrEmpty(guid))
            {
                Debug.LogFormat("null guid found for EntityFluidEffectKey {0}\nskipping this stats serializtion", fluidEnumerator.Current.Key.name);
                continue; 
            }
            stream.WriteString(guid);
            fluidEnumerator.Current.Value.WriteToOwnerStream(stream);
        }
        
        int binaryCount = 0;

        // Same filter as the loop: only AppliedEntityBinaryEffect keys with Serialized set.
        binaryCount = _binaryEffects.Count(x => x.Key is AppliedEntityBinaryEffect && x.Key.Serialized);

        Dictionary<EntityBinaryEffect, BinaryEffectInstance>.Enumerator binaryEnumerator = _binaryEffects.GetEnumerator();

        stream.WriteByte((byte)binaryCount);
        
        while (binaryEnumerator.MoveNext())
        {
            KeyValuePair<EntityBinaryEffect, BinaryEffectInstance> binaryPair = (binaryEnumerator.Current);
            if (!(binaryPair.Key is AppliedEntityBinaryEffect))
            {
                continue; 
            }
            EntityBinaryEffect type = binaryPair.Key;
            BinaryEffectInstance effect = binaryEnumerator.Current.Value;
            if (!type.Serialized)
                continue;
            stream.WriteString(RuntimeHurtDB.Instance.GetGuid(type));
            stream.WriteSingle(effect.ExpireTime);
        }
    }

    /// <summary>
    /// Reads WriteSaveData's layout: fluid values are loaded into existing effects, and binary
    /// effects are replaced wholesale.
    /// </summary>
    public void ReadSaveDataServer(uLink.BitStream stream)
    {
        byte fluidCount = stream.ReadByte();

        for (int i = 0; i < fluidCount; ++i)
        {
            string guid = stream.ReadString();
            EntityFluidEffectKey type = RuntimeHurtDB.Instance.GetObjectByGuid<EntityFluidEffectKey>(guid);
            // An unknown fluid GUID ends the load, since its data has no length prefix and the
            // rest of the stream would be misread; the binary section and existing binary effects
            // are then left untouched.
            if (type == null)
            {
                Debug.LogError(string.Format("Failed to load EntityFluidEffectKey with GUID {0} SavaData is probably corrupted after this point, returning.", guid));
               return;

            }
            IEntityFluidEffect effect;
            if (_fluidEffects.TryGetValue(type, out effect))
            {
                effect.ReadFromOwnerStream(stream);
            }
            else
            {
                throw new Exception("Didnt find fluid effect: " + type);
            }
        }
        // Binary effects are replaced, not merged: existing instances are dropped from the
        // dictionary without calling their Remove.
        _binaryEffects.Clear();
        byte binaryCount = stream.ReadByte();
        for (int i = 0; i < binaryCount; i++)
        {
            string guid = stream.ReadString();
            EntityBinaryEffect type = RuntimeHurtDB.Instance.GetObjectByGuid<EntityBinaryEffect>(guid);

            float time = stream.ReadSingle();

            // The expiry was already read, so skipping an unknown GUID keeps the stream aligned.
            if (type == null)
            {
                Debug.LogError("Couldn't find binary effect of guid " + guid);
                continue;
            }

            // Instances are stored without Apply; Add throws if the save holds the same key twice.
            BinaryEffectInstance inst = new BinaryEffectInstance(this, type, time);
            _binaryEffects.Add(inst.EffectDefinition, inst);
        }

    }

	private void UpdateProxy()
	{
	}

    /// <summary>
    /// Receives events from fluid effects, which AddFluidEffect subscribes to it, and from other
    /// callers. Effect events are applied or removed directly, with no hitbox and a factor of 1.0;
    /// every other event is forwarded to OnEventPublished.
    /// </summary>
    public void HandleEvent(EntityEventData newEvent, EntityEffectSourceData sourceData = null)
    {
        if (sourceData == null)
        {
            // Substitutes the shared None source, so effects and subscribers are not given null.
            sourceData = EntityEffectSourceData.None;
        }

        if (newEvent is EntityEventDataEntityEffect effectData)
        {
            if (effectData.Type == EEntityFluidEventType.ApplyEntityEffect)
            {
                IEntityEffect effect = effectData.Effect;
                if (effect == null) return;
                effect.Apply(this, sourceData, EHitboxItem.None, 1.0f);
            }
            else if (effectData.Type == EEntityFluidEventType.RemoveEntityEffect)
            {
                IEntityEffect effect = effectData.Effect;
                if (effect == null) return;
                effect.Remove(this, sourceData, EHitboxItem.None);
            }
        }
        else if (OnEventPublished != null)
        {
            try
            {
                // Subscriber exceptions are logged and not rethrown, so the publishing effect
                // carries on.
                OnEventPublished(newEvent, sourceData);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
            
        }
    }

    public Dictionary<EntityFluidEffectKey, IEntityFluidEffect> GetFluidEffects()
    {
        // Returns the live dictionary; changing it while Think or a write loop enumerates it
        // throws.
        return _fluidEffects;
    }
    
    public Dictionary<EntityBinaryEffect, BinaryEffectInstance> GetBinaryEffects()
    {
        return _binaryEffects;
    }

    public void AddFluidEffect(IEntityFluidEffect effect)
    {
        // Subscribes before the key check, so every added effect publishes through HandleEvent.
        effect.OnEventPublished += HandleEvent;
        if (_fluidEffects.ContainsKey(effect.GetEffectKey()))
        {
            UnityEngine.Debug.LogWarningFormat(this, "{1}.EntityStats overrode existing effect for stat {0}", effect.GetEffectKey(), this.name);
        }
        // Indexer assignment replaces an existing effect with the same key instead of throwing
        // like Add.
        _fluidEffects[effect.GetEffectKey()] = effect;
    }

    public void SetupHitboxBoundFluidEffect(EntityFluidEffectKey type, IEntityFluidEffect effect, EHitboxItem hitBox, EntityFluidEffectKey baseType)
    {
        Dictionary<EntityFluidEffectKey, IEntityFluidEffect> forHitbox;
        if (!_hitboxBoundfluidEffects.TryGetValue(hitBox, out forHitbox))
        {
            forHitbox = new Dictionary<EntityFluidEffectKey, IEntityFluidEffect>();
            _hitboxBoundfluidEffects[hitBox] = forHitbox;
        }

        // Stored under baseType, the key that GetFluidEffectForHitbox is later queried with.
        forHitbox[baseType] = effect;
    }

    public void AddBinaryEffect(EntityBinaryEffect effect, float duration, float maxDuration = float.MaxValue)
    {
        if (effect == null)
        {
            Debug.LogWarning("Attempted to add null BinaryEffect to stats " + name, this);
            return;
        }

        // Clamp: a duration of 30 with a maxDuration of 20 becomes 20; the default maximum leaves
        // it unchanged.
        duration = Mathf.Min(duration, maxDuration);
        BinaryEffectInstance inst;
        if (_binaryEffects.TryGetValue(effect, out inst))
        {
            // Existing instance: stackable effects stack, with the cap passed on; others refresh
            // their duration.
            if (effect.Stackable)
            {
                inst.Stack(effect, duration, maxDuration);
            }
            else
            {
                inst.Refresh(duration);
            }
        }
        else
        {
            inst = new BinaryEffectInstance(this, effect, duration);
            _binaryEffects[effect] = inst;
            inst.Apply();
        }
        // Returns at once unless SyncProxyBinaryEffects is set.
        InvalidateProxyBinaryEffects();
    }

    /// <summary>
    /// Server-side countdown, timing only instances with ExpireTime above zero. For example, 0.5
    /// with a delta of 1 drops to -0.5, raises a - alert, is pinned to -1 so it is not counted
    /// again, and is queued for removal.
    /// </summary>
    private void PurgeBinaryEffects(float delta)
    {
        Dictionary<EntityBinaryEffect, BinaryEffectInstance>.Enumerator enumerator = _binaryEffects.GetEnumerator();

        while (enumerator.MoveNext())
        {
            KeyValuePair<EntityBinaryEffect, BinaryEffectInstance> pair = enumerator.Current;
            BinaryEffectInstance effect = pair.Value;
            if (effect.ExpireTime > 0.0f)
            {
                effect.ExpireTime -= delta;
                if (effect.ExpireTime <= 0.0f)
                {
                    AlertManager.Instance.GenericTextClient($"-{pair.Key.LocalizedName}");
                    effect.ExpireTime = -1.0f;
                    // TryRemoveBinaryEffect only queues the key, leaving the dictionary intact
                    // during enumeration.
                    TryRemoveBinaryEffect(pair.Key);
                    
                    
                }
            }
           
        }
        
        
        
        // Queued keys, including any left from earlier calls, are deleted after enumeration;
        // Remove ignores keys already gone.
        for (int i = 0; i < _removedBinaryItems.Count; i++)
        {
            _binaryEffects.Remove(_removedBinaryItems[i]);
        }
        
        if (_removedBinaryItems.Count > 0)
        {
            if (SelfClearBinaryEffects)
            {
                _removedBinaryItems.Clear();
            }
            
            // Syncs only when something was queued.
            if (SyncProxyBinaryEffects)
            {
                InvalidateProxyBinaryEffects();
            }
        }
    }

    /// <summary>
    /// Removes the effect now rather than at the next purge; the key stays queued in
    /// _removedBinaryItems. Nothing happens if the effect is absent or its Remove returns false.
    /// </summary>
    public void RemoveBinaryEffect(EntityBinaryEffect effectIndex)
    {
        if (TryRemoveBinaryEffect(effectIndex))
        {
            _binaryEffects.Remove(effectIndex);

            if (SyncProxyBinaryEffects)
            {
                InvalidateProxyBinaryEffects();
            }
        }
    }

    /// <summary>
    /// Sends other peers a buffered RPC holding an int count and a ushort type index per binary
    /// effect. Earlier buffered copies are removed first, so only the latest list stays buffered.
    /// </summary>
    private void InvalidateProxyBinaryEffects()
    {
        if (!SyncProxyBinaryEffects)
            return;

        BitStreamPooled lease = HNetworkManager.Instance.BitStreamPool.GetBufferedRPCLease(12);
        
        lease.Stream.WriteInt32(_binaryEffects.Count);
        Dictionary<EntityBinaryEffect, BinaryEffectInstance>.Enumerator enumerator = _binaryEffects.GetEnumerator();
        while(enumerator.MoveNext())
        {
            lease.Stream.WriteUInt16(RuntimeHurtDB.Instance.GetTypeInstanceIndex(enumerator.Current.Key));
        }
        enumerator.Dispose();
        
        RemoveRPCsByName(nameof(BinaryEffectManagerProxy.RPCSyncProxyBinaryEffects));
        RPCS(nameof(BinaryEffectManagerProxy.RPCSyncProxyBinaryEffects), uLink.RPCMode.OthersGroup, true, lease);
    }

    /// <summary>
    /// True only when the key is present and its Remove succeeds; the key is then queued but left
    /// in _binaryEffects, so callers can use it while enumerating and must delete it themselves.
    /// </summary>
    private bool TryRemoveBinaryEffect(EntityBinaryEffect effectIndex)
    {
        BinaryEffectInstance inst;
        if (_binaryEffects.TryGetValue(effectIndex, out inst))
        {
            if (inst.Remove())
            {
                _removedBinaryItems.Add(effectIndex);
                return true;
            }
        }
        return false;
    }

    [PureAttribute]
    public  IEntityFluidEffect GetFluidEffect(EntityFluidEffectKey effectType)
    {
        _fluidEffects.TryGetValue(effectType, out IEntityFluidEffect fluidEffect);
        return fluidEffect;
    }

    /// <summary>
    /// Returns the hitbox-specific effect first, then the entity-wide one, or null if neither
    /// exists; a miss on a new hitbox creates and stores an empty map for it.
    /// </summary>
    public IEntityFluidEffect GetFluidEffectForHitbox(EntityFluidEffectKey effectType, EHitboxItem hitbox)
    {
        Dictionary<EntityFluidEffectKey, IEntityFluidEffect> forHitbox;
        if (!_hitboxBoundfluidEffects.TryGetValue(hitbox, out forHitbox))
        {
            forHitbox = new Dictionary<EntityFluidEffectKey, IEntityFluidEffect>();
            _hitboxBoundfluidEffects[hitbox] = forHitbox;
        }

        IEntityFluidEffect getEffect;
        if (forHitbox.TryGetValue(effectType, out getEffect))
        {
            return getEffect;
        }

        _fluidEffects.TryGetValue(effectType, out getEffect);

        return getEffect;
    }

    public BinaryEffectInstance GetBinaryEffectInstance(EntityBinaryEffect binaryEffectType)
    {
        _binaryEffects.TryGetValue(binaryEffectType, out BinaryEffectInstance instance);
        return instance;
    }

    public event EventPublished OnEventPublished;

    public void StopMetabolism()
    {
        _active = false;
    }

    public void StartMetabolism()
    {    
        _active = true;
    }

    public float GetThinksPerSecond()
    {
        return TickRate * ThinkCoefficient;
    }

    public MonoBehaviour GetBehavior()
    {
        return this;
    }

    /// <summary>
    /// Follows proxy effects to their target: if A is a proxy to B and B is a
    /// StandardEntityFluidEffect, A resolves to B. Keys with no effect, or an effect of another
    /// kind, come back unchanged, the latter with an error log.
    /// </summary>
    public EntityFluidEffectKey ResolveType(EntityFluidEffectKey type)
    {
        IEntityFluidEffect effect = GetFluidEffect(type);

        if (effect == null) return type;

        if (effect is StandardEntityFluidEffect) 
            return type;
        
        if (effect is EntityFluidEffectProxy)
        {
            return ResolveType(effect.ResolveTargetType());
        }
            
        Debug.LogError("Type was not resolved!");

        return type;
    }

    public bool HasBinaryEffect(EntityBinaryEffect effect)
    {
        return _binaryEffects.ContainsKey(effect);
    }

    /// <summary>
    /// Centre is a local offset turned by the rotation but not scaled: position (5,0,5), no
    /// rotation and Centre (0,1,0) give (5,1,5).
    /// </summary>
    public Vector3 GetWorldspaceCentre()
    {
        return transform.position + transform.rotation * Centre;
    }

    public void OnDrawGizmosSelected()
    {
        // Draws a 0.5-unit cube at the point GetWorldspaceCentre returns.
        Gizmos.DrawWireCube(transform.position + (transform.rotation * Centre), Vector3.one * 0.5f);
    }

    public bool IsActive()
    {
        return _active;
    }

    public void ForceThink()
    {
        // Zero-delta tick: fluid effects think and the flags refresh, but no binary expiry is
        // shortened.
        Think(0.0f);
    }
}

public class FluidEffectDescriptionAttribute : Attribute
{
    public string DescriptionTag;
    public bool VelocityStat = false;

    public FluidEffectDescriptionAttribute(string descriptionTag, bool velocityStat = false)
    {
        VelocityStat = velocityStat;
        DescriptionTag = descriptionTag;
    }

    public static FluidEffectDescriptionAttribute GetDescription(EntityFluidEffectKey value)
    {
        return null;
    }
}
