/*
 * Tracks a player's life state and turns stat events into gameplay effects on server and clients.
 * Events from the entity's stats arrive in StatsOnEventPublished. It routes deaths to DieServer,
 * wears equipped gear, and sends knockback, impulse effects, alerts and audio. A coroutine calls
 * SlowUpdate every half second to update speed, pace, storage capacity, temperature, accuracy and
 * water stats. On the server, SlowUpdate also kills players found below the terrain. The server
 * replicates death and respawn through the NetDie, NetRespawn and SetDead RPCs, and keeps a
 * clan-restricted map marker and the proxy clan in step with ClanManager events.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Fabric;
using uLink;
using System;

public class PlayerStatManager : RefTrackedBehavior<PlayerStatManager>, IPlayerSpawnedCallback
{
    /// <summary>
    /// Set on the server by DieServer and on clients by NetDie, and cleared by NetRespawn; most
    /// event handling and the server half of SlowUpdate are skipped while it is true.
    /// </summary>
    [System.NonSerialized]
    public bool Dead;
    /// <summary>
    /// Set in Awake from whether a NetworkEntityManagerPlayerServerLoadTester component is present
    /// on the same object.
    /// </summary>
    public bool IsLoadTester;
    [System.NonSerialized]
    public int LifeIndex;

    public GameObject DeathMarkerPrefab;
    
    /// <summary>
    /// Scales the killing hit's velocity before it is sent to NetDie as the ragdoll impact vector;
    /// with 0.5, a velocity of (0, 0, 20) becomes (0, 0, 10).
    /// </summary>
    public float ScaleDeathVector = 0.5f;
    public int TeamId;
    public PlayerIdentity AttachedIdentity;

    /// <summary>
    /// Copied from networkView.isMine when the entity is net-instantiated.
    /// </summary>
    public bool IsOwner;

    [System.NonSerialized]
    public EntityReferenceCache RefCache;

    public System.Action OnPlayerDied;
    public System.Action<Vector3> OnPlayerRespawned;
    public System.Action<GameObject> OnPlayerDamaged;

    /// <summary>
    /// Last pace value applied by TriggerPaceChange, so ChangePace is only sent when the pace moves
    /// by more than 0.001.
    /// </summary>
    float _lastRunSpeed;

    /// <summary>
    /// Maps an accuracy stat to an inaccuracy value in SlowUpdate, used for both hipfire and
    /// running accuracy.
    /// </summary>
    public AnimationCurve AccuracyStatToInnacuracyCurve;

    /// <summary>
    /// Server-side map marker for this player, registered on the first UpdateClanTracking call and
    /// deregistered in OnNetDestroy; only clan mates other than the player are authorised to see
    /// it.
    /// </summary>
    public MapMarkerData PlayerMapMarker = new MapMarkerData();

    /// <summary>
    /// Reused half-second wait yielded on every loop of SlowUpdateCR instead of allocating a new
    /// one each time.
    /// </summary>
    WaitForSeconds _yieldObject;

    /// <summary>
    /// Entity time before which SlowUpdate does nothing; zero lets it run from the start.
    /// </summary>
    int _statTriggerResumeTime = 0;

    public void Awake()
    {
        // Start, SlowUpdate and the event handler all read RefCache, so it must be cached here
        // first.
        RefCache = GetComponent<EntityReferenceCache>();

        IsLoadTester = GetComponent<NetworkEntityManagerPlayerServerLoadTester>() != null;
    }

    protected override void OnNetInstantiate()
    {
        IsOwner = networkView.isMine;

        base.OnNetInstantiate();

        if (Network.isServer)
        {
            // On the server, any clan membership change re-runs clan tracking; these handlers are
            // removed again in OnNetDestroy, so the two sides must stay paired.
            SingletonSlowUpdater<ClanManager>.Instance.OnClanmemberAdded += OnClanmemberAdded;
            SingletonSlowUpdater<ClanManager>.Instance.OnClanmemberRemoved += OnClanmemberRemoved;

            // Adds this to GameManager's spawn callback list, where OnPlayerSpawned starts
            // map-marker tracking.
            GameManager.Instance.OnPlayerSpawned.Add(this);
        }
    }

    public void InitializeIdentity()
    {
        // Pushes the identity's current clan, or none when it is null, to clients;
        // AttachedIdentity must be set before this is called.
        UpdateProxyClan(AttachedIdentity.Clan);
    }

    public void OnPlayerSpawned(PlayerSession session)
    {
        // since we have now been spawned at least once, we can track us for clan changes
        UpdateClanTracking();
    }

    protected override void OnNetDestroy()
    {
        base.OnNetDestroy();

        if (Network.isServer)
        {
            SingletonSlowUpdater<ClanManager>.Instance.OnClanmemberAdded -= OnClanmemberAdded;
            SingletonSlowUpdater<ClanManager>.Instance.OnClanmemberRemoved -= OnClanmemberRemoved;

            GameManager.Instance.OnPlayerSpawned.Remove(this);

            // Removes the marker registered by UpdateClanTracking.
            MapManagerServer.Instance.DeregisterMarker(PlayerMapMarker);
        }
    }

    void OnClanmemberAdded(Clan clan, PlayerIdentity player)
    {
        // The authorised list is rebuilt for every membership change, since the changed player may
        // be a clan mate of this one; only a change to this player's own membership updates the
        // proxy clan.
        UpdateClanTracking();

        if (player == AttachedIdentity)
        {
            UpdateProxyClan(clan);
        }
    }

    void OnClanmemberRemoved(Clan clan, PlayerIdentity player)
    {
        UpdateClanTracking();

        if (player == AttachedIdentity)
        {
            // Leaving a clan sends 0 in place of a clan view id.
            UpdateProxyClan(null);
        }
    }

    void UpdateProxyClan(Clan clan)
    {
        // Earlier SetProxyClan calls are removed before the new one is sent, so an outdated clan
        // value is not kept alongside the new one; the clan is identified by its network view id,
        // or 0 when there is none.
        RemoveRPCsByName("SetProxyClan");
        RPC("SetProxyClan", (uLink.RPCMode)13, (clan != null) ? clan.networkView.viewID.Id : 0);
    }


    public void Start()
    {
        // Without stats on the entity nothing is subscribed and StatsOnEventPublished never runs.
        if (RefCache.Stats != null)
            RefCache.Stats.OnEventPublished += StatsOnEventPublished;
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // Created before the coroutine starts, since SlowUpdateCR yields it after its first
        // update.
        _yieldObject = new WaitForSeconds(0.5f);

        StartCoroutine(SlowUpdateCR());
    }

    public void SuspendStatTriggers(int tillTime)
    {
        // Takes an absolute entity time, not a duration; NetRespawn passes the current entity time
        // plus 5.
        _statTriggerResumeTime = tillTime;
    }

    /// <summary>
    /// Handles events by type. Events with an event type (die, damaged, mitigated, equip stat
    /// changed) are handled and then the method returns. Other events are checked in turn as player
    /// stat changes, impulse effects, alert messages and finally audio events, and each matched
    /// audio event also ends the method early.
    /// </summary>
    void StatsOnEventPublished(EntityEventData eventData, EntityEffectSourceData sourceData)
    {
        bool isServer = Network.isServer;

        //handle any event core handling here for per entity item handling
        IEventTypeEventData damageEventData = eventData as IEventTypeEventData;

        if (damageEventData != null)
        {
            // The Dead check stops a second Die event from starting another death, because
            // DieServer sets Dead first; gear takes death wear on server and clients, while the
            // death itself runs only on the server.
            if (Dead == false && damageEventData.EventType == EEntityEventType.Die)
            {
                // With -250, each equipped durable item takes 250 / 5 = 50 wear.
                TriggerEquipDamage(-250);
                if (isServer)
                {
                    // Oxide plugins receive the OnPlayerDeath hook with the session and the
                    // killing source before the death is processed.
                    Oxide.Core.Interface.CallHook("OnPlayerDeath", AttachedIdentity.ConnectedSession, sourceData);
                    DieServer(sourceData);
                }
            }

            if (Dead == false && damageEventData.EventType == EEntityEventType.Damaged && OnPlayerDamaged != null)
            {
                OnPlayerDamaged(gameObject);
            }

            if (Dead == false)
            {
                // A mitigated hit on the server wears every storage slot whose config binds the
                // hit hitbox, at three times the hit value; a value of 4 on a bound slot passes 12
                // to TriggerWear.
                if (isServer && damageEventData.EventType == EEntityEventType.Mitigated )
                {
                    EHitboxItem hitbox = sourceData.Hitbox;

                    StorageConfig STC = RefCache.Storage.StorageConfig;

                    float multiplier = 3f;

                    if (STC != null)
                    {
                        for (int i = 0; i < STC.Slots.Length; i++)
                        {
                            // The slot config is looked up again by slot number, and slots that
                            // return null are skipped.
                            StorageSlotConfig s = STC.GetSlot(STC.Slots[i].SlotNumber);

                            if (s != null)
                            {
                                if (s.HitboxBindings.Contains(hitbox))
                                {
                                    TriggerSlotDamage(STC.Slots[i].SlotNumber, sourceData.Value*multiplier);
                                }
                            }
                        }
                    }
                }
            }

            if (Dead == false && damageEventData.EventType == EEntityEventType.EquipStatChanged)
            {
                if (isServer)
                {
                    RefCache.EquipHandlerServer.OnStatsChanged();
                }
            }

            // Damage wear and knockback run on the server even when Dead is already set.
            if (isServer && damageEventData.EventType == EEntityEventType.Damaged)
            {
                // Only negative values cause wear: a value of -30 gives 6 wear per equipped item,
                // and a positive value gives none.
                TriggerEquipDamage(sourceData.Value);

                // Limits the push to -40..40 along the hit normal, so a value of -100 becomes -40;
                // a hit with no location sends zero knockback.
                float knockbackLimit = Mathf.Clamp(sourceData.Value, -40, 40);

                // Knockback is sent to the owning client only when the server does not own the
                // entity.
                if (networkView.isOwner == false)
                {
                    EffectManagerServer.TakeDamageServer(sourceData.HasLocation ? sourceData.Normal * knockbackLimit : Vector3.zero, sourceData.Value, networkView.owner);
                }
            }

            // Events with an event type never reach the handling below.
            return;

        }
        // Stat changes go to the server equip handler and then fall through to the checks below.
        EntityEventDataPlayerStatChange playerStat = eventData as EntityEventDataPlayerStatChange;

        if (playerStat != null)
        {
            if (!Dead)
            {
                if (isServer)
                {
                    RefCache.EquipHandlerServer.OnStatChanged(playerStat.EffectKey, playerStat.NewValue);
                }
            }
        }

        EntityEventDataImpulseEffect ImpulseEffectData = eventData as EntityEventDataImpulseEffect;

        //receive hit for sounds etc data
        if (ImpulseEffectData != null)
        {
            if (isServer)
            {
                ImpulseEffectContext fxContext = new ImpulseEffectContext();
                fxContext.HitEntity = networkView;
                fxContext.Position = sourceData.Location;
                fxContext.Velocity = sourceData.Velocity;
                fxContext.Normal = sourceData.Normal;

                // Impulse hits on a player always report flesh as the hit material.
                fxContext.MaterialHit = EMaterialType.Flesh;

                //send the owner only the owner effect
                if (ImpulseEffectData.OwnerEffect != null && networkView.isOwner == false) 
                {
                    Singleton<EffectManagerServer>.Instance.TriggerEffectAsset(ImpulseEffectData.OwnerEffect, fxContext, networkView.owner, true, false);
                }

                //send proxy effect to all other clients
                if (ImpulseEffectData.ProxyEffect != null)
                {
                    Singleton<EffectManagerServer>.Instance.TriggerEffectAsset(ImpulseEffectData.ProxyEffect, fxContext, networkView.owner, false, true);
                }
            }
        }

        EntityEventDataAlertMessage alertMessage = eventData as EntityEventDataAlertMessage;

        if (alertMessage != null)
        {
            string noText = alertMessage.String;

            if (isServer)
            {
                // The server forwards the alert to the owning client, while a client shows it
                // directly.
                Singleton<AlertManager>.Instance.GenericTextNotificationServer(noText, networkView.owner);
            }
            else
            {
                Singleton<AlertManager>.Instance.GenericTextClient(noText);
            }
        }
        else
        {

            if (isServer)
            {
                // Audio events are relayed by the server only when a client owns this player.
                if (networkView.isOwner == false)
                {
                    EntityEventDataPlayerEffectEvent playerEffectEvent = eventData as EntityEventDataPlayerEffectEvent;
                    if (playerEffectEvent != null)
                    {
                        RefCache.AudioManagerServer.FXEventServer(playerEffectEvent.EffectEventType);
                        return;
                    }

                    EntityEventDataPlayerSoundGroupEvent playerSoundGroupFX = eventData as EntityEventDataPlayerSoundGroupEvent;
                    if (playerSoundGroupFX != null)
                    {
                        RefCache.AudioManagerServer.PlaySoundServerFootstepSource(playerSoundGroupFX.SoundGroup);
                        return;
                    }
                }
            }
            else
            {
                EntityEventDataPlayerEffectEvent playerEffectEvent = eventData as EntityEventDataPlayerEffectEvent;
                if (playerEffectEvent != null)
                {
                    RefCache.AudioManager.FXEventClient(playerEffectEvent.EffectEventType);
                    return;
                }

                EntityEventDataPlayerSoundGroupEvent playerSoundGroupFX = eventData as EntityEventDataPlayerSoundGroupEvent;
                if (playerSoundGroupFX != null)
                {
                    RefCache.AudioManager.PlaySoundClientFootstepSource(playerSoundGroupFX.SoundGroup);
                    return;
                }
                // Ambient effect levels are applied only on clients.
                EntityEventDataAmbientEffectLevel ambientEvent = eventData as EntityEventDataAmbientEffectLevel;
                if (ambientEvent != null)
                {
                    AmbientEffectManager.Instance.SetAmbientEffectLevel(ambientEvent.Effect, ambientEvent.Level);
                }
            }
        }
    }

    /// <summary>
    /// The value named multiplier is passed straight to TriggerWear; slots with no item or no
    /// durability storage are skipped.
    /// </summary>
    void TriggerSlotDamage(int slot, float multiplier = 1)
    {
        ItemObject storageItem = RefCache.Storage.GetSlot(slot);

        if (storageItem != null)
        {
            ItemComponentDurabilityStorage storageWear = storageItem.GetComponent<ItemComponentDurabilityStorage>(false);

            if (storageWear!=null)
            {
                storageWear.TriggerWear(storageItem,multiplier);
            }
        }
    }

    /// <summary>
    /// Walks every storage slot marked EquipGearInSlot and wears each item that has durability
    /// storage by one fifth of the negated amount; an amount of zero or above gives zero wear.
    /// </summary>
    void TriggerEquipDamage(float amount)
    {
        foreach (StorageSlotConfig slotConfig in RefCache.Storage.StorageConfig.Slots)
        {
            if (slotConfig.EquipGearInSlot == false)
                continue;

            ItemObject item = RefCache.Storage.GetSlot(slotConfig.SlotNumber);

            if (item == null)
                continue;

            ItemComponentDurabilityStorage armour = item.GetComponent<ItemComponentDurabilityStorage>(false);

            if (armour == null)
                continue;

            float wear = Mathf.Max(amount * -1, 0);

            armour.TriggerWear(item, wear / 5);
        }
    }
    /// <summary>
    /// Marks the player dead before anything else, so later Die events are ignored, then tells
    /// every receiver through NetDie with the scaled velocity as impact vector.
    /// </summary>
    void DieServer(EntityEffectSourceData sourceData)
    {
        Dead = true;

        RPC("NetDie", uLink.RPCMode.All, sourceData.Hitbox, sourceData.Velocity * ScaleDeathVector);

        //clear the SetDead to future players joining but assign for existing

        RemoveRPCsByName("SetDead");
        RPC("SetDead", (uLink.RPCMode)13, true);

        // Local listeners run before the global IPlayerDiedCallback list.
        if (OnPlayerDied != null)
        {
            OnPlayerDied();
        }

        if (GameManager.Instance.OnPlayerDied != null)
        {
            // An exception from a callback is logged and stops the callbacks after it, but the
            // delayed move and the game mode kill report below still run.
            try
            {
                // This is GameManager's own list, so null entries are removed from it in place;
                // decrementing i makes sure the element that shifts into slot i is not skipped.
                List<IPlayerDiedCallback> End = GameManager.Instance.OnPlayerDied;

                for (int i = 0; i < End.Count; i++)
                {
                    IPlayerDiedCallback Use = End[i];
                    if (Use != null)
                    {
                        Use.OnPlayerDied(RefCache);
                    }
                    else
                    {
                        End.RemoveAt(i);
                        i--;
                    }
                }
            }


            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        // After 0.2 seconds the body is moved far below the map; because Dead is already set,
        // SlowUpdate's below-ground kill does not fire for it.
        Invoke("MoveDownAfterDeath", 0.2f);

        // The game mode receives the kill with the victim identity and the killing source.
        GameManager.Instance.GameMode.PlayerKilled(AttachedIdentity, sourceData);
    }

    public void MoveDownAfterDeath()
    {
        // Moves the player 100000 units straight down.
        RefCache.Transform.position += (Vector3.down * 100000);
    }

    /// <summary>
    /// Waits one second before the first update, then calls SlowUpdate with a fixed delta every
    /// half second for as long as the coroutine runs.
    /// </summary>
    public IEnumerator SlowUpdateCR()
    {
        yield return new WaitForSeconds(1f);

        while (true)
        {
            // The delta is the nominal interval, not the measured elapsed time.
            const float delta = 0.5f;

            SlowUpdate(delta);

            yield return _yieldObject;
        }
    }

    public void SlowUpdate(float delta)
    {
        if (RefCache == null || RefCache.EntityManager == null)
            return;

        // While stat triggers are suspended nothing below runs, including speed, pace and every
        // server check.
        if (_statTriggerResumeTime > RefCache.EntityManager.EntityTime)
            return;

        if (Network.isClient)
        {
            // On the owning client in debug mode, incoming and outgoing rates are shown in
            // kilobytes per second along with ping; 2048 bytes received per second shows as "2.00
            // - IN".
            if (networkView.isOwner && InstantDebug.IsDebug)
            {
                uLink.NetworkStatistics stats = Network.GetStatistics(NetworkPlayer.server);

                if (stats != null)
                {
                    double INK = stats.bytesReceivedPerSecond / 1024.0;

                    DebugHelper.Dump(INK.ToString("0.00") + " - IN", 
                        89, DebugLoggingLevel.High);

                    double OUTK = stats.bytesSentPerSecond / 1024.0;

                    DebugHelper.Dump(OUTK.ToString("0.00") + " - OUT", 
                        99, DebugLoggingLevel.High);

                    int PingTime = Network.GetLastPing(NetworkPlayer.server);

                    DebugHelper.Dump(PingTime.ToString("0") + " - PING", 
                        105, DebugLoggingLevel.High);
                }
            }
        }

        // Only horizontal speed counts: a velocity of (3, 5, 4) gives a speed of 5.
        Vector3 horizVel = RefCache.Motor.GetVelocity();
        horizVel.y = 0;
        
        float speed = horizVel.magnitude;

        IEntityFluidEffect fluidEffect = RefCache.Stats.GetFluidEffect(EntityFluidEffectKeyDatabase.Instance.Speed);

        if (fluidEffect != null)
        {
            // The speed stat is held at 0 while the player is inside a vehicle.
            fluidEffect.SetValue(RefCache.Motor.InsideVehicle != null ? 0 : speed);
        }

        // This does nothing on clients.
        TriggerPaceChange();

        if (Network.isServer)
        {
            if (!Dead)
            {
                // A living player whose point one unit above its position is below any terrain
                // takes 1000 pure damage with a fall damage source.
                if (IsBelowGround())
                {
                    // Re-reads the stats component into the cache before the damage is applied to
                    // it.
                    RefCache.Stats = GetComponent<EntityStats>();
                    EntityEffectFluid fatalDamage = new EntityEffectFluid(EntityFluidEffectKeyDatabase.Instance.Damage, 
                        EEntityEffectFluidModifierType.AddValuePure, -1000f, 0, false, true, true, float.MinValue, float.MaxValue);
                    fatalDamage.OverrideSourceData(EntityEffectSourceData.FallDamage).Apply(this.RefCache.Stats, EHitboxItem.None);
                }
                fluidEffect = RefCache.Stats.GetFluidEffect(EntityFluidEffectKeyDatabase.Instance.StorageCapacity);

                // Capacity is 36 plus the storage capacity stat, clamped to 0..500: a stat of 12
                // gives 48, and a stat of -50 gives 0. Storage is resized only when this differs
                // from the current capacity.
                int newStorageCapacity = Mathf.Clamp(36 + (int)fluidEffect.GetValue(), 0, 500);

                if (newStorageCapacity != RefCache.Storage.Capacity)
                {
                    RefCache.Storage.SetCapacity(newStorageCapacity);
                }

                float min = RefCache.Stats.GetFluidEffect(EntityFluidEffectKeyDatabase.Instance.MinimumPlayerTemperature).GetValue();
                float max = RefCache.Stats.GetFluidEffect(EntityFluidEffectKeyDatabase.Instance.MaximumPlayerTemperature).GetValue();

                IEntityFluidEffect ExternalTemperatureEffect = RefCache.Stats.GetFluidEffect(EntityFluidEffectKeyDatabase.Instance.ExternalTemperature);
                float ExternalTemperature = ExternalTemperatureEffect.GetValue();
                // The delta is how far the external temperature lies outside the player's range:
                // with min 0 and max 30, an external 35 gives 5, an external -10 gives -10, and
                // anything from 0 to 30 gives 0.
                float newValue = 0;

                
                if (ExternalTemperature > max)
                {
                    newValue = ExternalTemperature - max;
                }
                else if (ExternalTemperature < min)
                {
                    newValue = ExternalTemperature - min;
                }

                IEntityFluidEffect TemperatureDelta = RefCache.Stats.GetFluidEffect(EntityFluidEffectKeyDatabase.Instance.TemperatureDelta);
                TemperatureDelta.SetValue(newValue);

                IEntityFluidEffect accuracyStat = RefCache.Stats.GetFluidEffect(EntityFluidEffectKeyDatabase.Instance.HipfireAccuracyStat);
                IEntityFluidEffect accuracyFluid = RefCache.Stats.GetFluidEffect(EntityFluidEffectKeyDatabase.Instance.HipfireInaccuracy);

                // Hipfire and running inaccuracy are both derived through the same curve from
                // their own accuracy stats.
                accuracyFluid.SetValue(AccuracyStatToInnacuracyCurve.Evaluate(accuracyStat.GetValue()));

                accuracyStat = RefCache.Stats.GetFluidEffect(EntityFluidEffectKeyDatabase.Instance.RunningAccuracyStat);
                accuracyFluid = RefCache.Stats.GetFluidEffect(EntityFluidEffectKeyDatabase.Instance.RunningInaccuracy);

                accuracyFluid.SetValue(AccuracyStatToInnacuracyCurve.Evaluate(accuracyStat.GetValue()));

                // This is the fraction submerged, and it feeds the water level
                // stat.
                float percentInWater = RefCache.Motor.PercentInWater;

                EntityFluidEffectKey waterTempEffect = Singleton<RuntimeAssetManager>.Instance.RefList.EntityEffectDatabase.WaterTemperature;
                EntityFluidEffectKey waterLevelEffect = Singleton<RuntimeAssetManager>.Instance.RefList.EntityEffectDatabase.WaterLevel;
                // The water level stat always receives the current fraction, even when it is zero.
                RefCache.Stats.GetFluidEffect(waterLevelEffect).SetValue(percentInWater);
                if (percentInWater > 0.2f)
                {
                    // More than 20% submerged applies the wet binary effect, with 60 passed for
                    // both of its arguments.
                    RefCache.Stats.AddBinaryEffect(Singleton<RuntimeAssetManager>.Instance.RefList.EntityEffectDatabase.WetBinaryEffect, 60, 60);
                }
                // Above 55% submerged, the water temperature is added as a continuous effect on
                // external temperature, so it feeds the delta on later updates; at or below that
                // it is removed.
                if (percentInWater > 0.55f)
                {
                    IEntityFluidEffect effect = RefCache.Stats.GetFluidEffect(waterTempEffect);
                    ExternalTemperatureEffect.AddContinuousEffect(waterTempEffect, effect.GetValue());
                }
                else
                {
                    ExternalTemperatureEffect.RemoveContinuousEffect(waterTempEffect);
                }
            }
        }
    }
    
    /// <summary>
    /// Rebuilds who may see this player's marker: every clan member other than the player, looked
    /// up through GameManager. Nothing happens until an identity is attached.
    /// </summary>
    public void UpdateClanTracking()
    {
        if (AttachedIdentity == null)
        {
            return;
        }

        PlayerMapMarker.AuthorisedPlayers.Clear();

        if (AttachedIdentity.Clan != null)
        {
            foreach (ulong playerId in AttachedIdentity.Clan.GetMemebers())
            {
                PlayerIdentity identity = GameManager.Instance.GetIdentity(playerId);
                if (identity == AttachedIdentity)
                {
                    continue;
                }
                PlayerMapMarker.AuthorisedPlayers.Add(identity);
            }
        }

        // The marker is registered on first use, and its NetworkObject is read right after
        // registering to make it follow this transform.
        if (PlayerMapMarker.NetworkObject == null)
        {
            PlayerMapMarker.Global = false;
            PlayerMapMarker.Label = AttachedIdentity.Name;
            MapManagerServer.Instance.RegisterMarker(PlayerMapMarker);
            
            PlayerMapMarker.NetworkObject.TrackedTransform = transform;
        }

        // Invalid the gameobject to cause an update of player visibility
        PlayerMapMarker.NetworkObject.InvalidatePlayerAuth();
    }

    /// <summary>
    /// Checks a point one unit above the player against every tracked TerrainSettingsManager and
    /// returns true as soon as one reports it below ground.
    /// </summary>
    bool IsBelowGround()
    {
        var terrainEnumerator = RefTrackedBehavior<TerrainSettingsManager>.GetEnumerator();
        Vector3 checkPosition = transform.position + Vector3.up;

        while (terrainEnumerator.MoveNext())
        {
            if (terrainEnumerator.Current.Value.IsBelowGround(checkPosition))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Server only: when the pace stat differs from the last applied value by more than 0.001, or
    /// force is set, it is applied to the motor and sent to the owner through ChangePace. A missing
    /// pace stat leaves everything unchanged.
    /// </summary>
    public void TriggerPaceChange(bool force = false)
    {
        if (!Network.isServer)
        {
            return;
        }

        IEntityFluidEffect paceEffect = RefCache.Stats.GetFluidEffect(EntityFluidEffectKeyDatabase.Instance.Pace);

        if (paceEffect == null)
        {
            return;
        }

        float thisFrame = paceEffect.GetValue();

        if (Math.Abs(_lastRunSpeed - thisFrame) > 0.001f || force)
        {
            RefCache.Motor.RunSpeed = thisFrame;

            RPC("ChangePace", uLink.RPCMode.Owner, thisFrame);
            
            _lastRunSpeed = thisFrame;
        }
    }

    // sent to target player from server when their PlayerPace has changed
    [RPC]
    public void ChangePace(float newPace)
    {
        // The server has already set the run speed in TriggerPaceChange.
        if (Network.isServer)
        {
            return;
        }
        RefCache.Motor.RunSpeed = newPace;
    }

    [uLink.RPC]
    public void NetDie(EHitboxItem hitbox, Vector3 impactVector, uLink.NetworkMessageInfo info)
    {
        // Only calls sent by the server are acted on.
        if (info.sender != uLink.NetworkPlayer.server)
        {
            return;
        }
        
        GameObject networkedObject = gameObject;

        // The server and the owning client run the death handling; other clients count as replay
        // and skip it entirely.
        EEventExecutionSource eventSource =
            Network.isServer ? EEventExecutionSource.StandardTickServer :
                (networkView.isOwner ? EEventExecutionSource.StandardTickClient : EEventExecutionSource.ReplayTickClient);

        if (eventSource != EEventExecutionSource.ReplayTickClient)
        {
            EntityStats stats = networkedObject.GetComponent<EntityStats>();

            if (stats != null)
            {
                IEntityFluidEffect healthEffect = stats.GetFluidEffect(EntityFluidEffectKeyDatabase.Instance.Health);

                if (healthEffect != null)
                {
                    healthEffect.SetValue(0);
                }

                stats.StopMetabolism();
            }

            AIEntity ai = networkedObject.GetComponent<AIEntity>();

            if (ai != null)
            {
                ai.IsThinking = false;
            }

            // Client-only steps: movement handler death, a ragdoll driven by the hit hitbox's
            // transform and the impact vector, and camera focus on the ragdoll for the local
            // owner.
            if (Network.isClient)
            {
                IMovementResultHandler movementResultHander = networkedObject.GetComponentByInterface<IMovementResultHandler>();

                if (movementResultHander != null)
                {
                    movementResultHander.Die();
                }

                RagdollManager ragdoll = networkedObject.GetComponent<RagdollManager>();

                if (ragdoll != null)
                {
                    HitboxHistoryManager hitboxHistory = networkedObject.GetComponent<HitboxHistoryManager>();

                    Transform hitTransform = null;

                    if (hitboxHistory != null)
                    {
                        // Without hitbox history the ragdoll is started with a null hit transform.
                        hitTransform = hitboxHistory.GetHitboxTransform(hitbox);
                    }

                    HNetworkView selfView = networkedObject.HNetworkView();

                    if (selfView.isMine && !Network.isServer)
                    {
                        EntityReferenceCache.GetByTransform(networkedObject.transform).RenderManager.AnimationInputs.SetFirstPerson(false);
                    }

                    GameObject activatedRagdoll = ragdoll.GoRagdoll(hitTransform, impactVector);

                    if (selfView.isMine && !Network.isServer)
                    {
                        Singleton<CameraManager>.Instance.HandleJumpNicely();
                        Singleton<CameraManager>.Instance.FocusRagdoll(activatedRagdoll);
                    }
                }

                NetMovementDeterministicWaypointClient deadMover = networkedObject.GetComponent<NetMovementDeterministicWaypointClient>();

                if (deadMover != null)
                {
                    deadMover.Stop();
                }

                PlayerStatManager psm = networkedObject.GetComponent<PlayerStatManager>();

                //for clients, update this as server is already up to speed
                if (psm)
                {
                    psm.Dead = true;
                }
            }

            CharacterMotorSimple motor = networkedObject.GetComponentByInterface<CharacterMotorSimple>();

            if (motor != null)
            {
                // A player in a vehicle exits it at the current position with zero velocity before
                // movement is disabled.
                if (motor.InsideVehicle != null)
                {
                    motor.InsideVehicle.ExitVehicle(motor, Vector3.zero, networkedObject.transform.position);
                }

                motor.DisableMovement();
            }

            CharacterController charController = networkedObject.GetComponentByInterface<CharacterController>();

            if (charController != null)
            {
                // Collisions are turned off on the dead body and restored by NetRespawn.
                charController.detectCollisions = false;
            }

            EquippedHandlerBase eeh = networkedObject.GetComponent<EquippedHandlerBase>();
            if (eeh != null)
            {
                eeh.SetEquipOverride(true);
            }

            // Other components on the object can react through an OnDead method; none is required.
            networkedObject.SendMessage("OnDead", SendMessageOptions.DontRequireReceiver);
        }
    }


    [uLink.RPC]
    public void NetRespawn(Vector3 targetPosition, Quaternion targetDirection, uLink.NetworkMessageInfo info)
    {
        if (info.sender != uLink.NetworkPlayer.server)
        {
            return;
        }


        // On the server, the dead state replicated through SetDead is replaced with false.
        if (Network.isServer)
        {
            RemoveRPCsByName("SetDead");
            RPC("SetDead", (uLink.RPCMode)9, false);
        }

        GameObject networkedObject = gameObject;

        EEventExecutionSource eventSource =
            Network.isServer ? EEventExecutionSource.StandardTickServer :
                (networkView.isOwner ? EEventExecutionSource.StandardTickClient : EEventExecutionSource.ReplayTickClient);

        CharacterMotorSimple motor = networkedObject.GetComponent<CharacterMotorSimple>();

        EntityReferenceCache refs = EntityReferenceCache.GetByTransform(networkedObject.transform);

        PlayerStatManager psm = networkedObject.GetComponent<PlayerStatManager>();
        // Dead is cleared on every receiver, including replay clients that skip the rest of the
        // reset.
        psm.Dead = false;

        if (eventSource != EEventExecutionSource.ReplayTickClient)
        {
            networkedObject.transform.position = targetPosition;
            // Rotation is reset to identity; the target direction is only applied to the owner's
            // view angle further down.
            networkedObject.transform.rotation = Quaternion.identity;

            if (psm != null)
            {
                // Stat triggers pause for 5 units of entity time, and pace is forced out even if
                // unchanged, since _lastRunSpeed may already match.
                psm.SuspendStatTriggers(psm.RefCache.EntityManager.EntityTime + 5);
                psm.TriggerPaceChange(true);

                if (psm.OnPlayerRespawned != null)
                {
                    psm.OnPlayerRespawned(targetPosition);
                }
            }

            motor.State.IsCrouching = false;

            RagdollManager ragdoll = networkedObject.GetComponent<RagdollManager>();

            if (ragdoll != null)
            {
                ragdoll.GoNormal();
            }

            if (refs != null && refs.Stats != null)
            {
                refs.Stats.StartMetabolism();

                if(refs.RenderManager != null)
                {
                    refs.RenderManager.AnimationInputs.Respawn();
                }
                // Clears the equip override that NetDie set on death.
                refs.EquipHandlerSim.SetEquipOverride(false);
            }

            CharacterController charController = networkedObject.GetComponentByInterface<CharacterController>();

            if (charController != null)
            {
                charController.detectCollisions = true;
            }

            EmoteManagerServer emoteManager = networkedObject.GetComponent<EmoteManagerServer>();

            if (emoteManager)
            {
                emoteManager.EndEmoteServer(true);
            }
        }
        
        // Owning client only: view angle, camera focus, closing an open spawn window and
        // customisation spawn handling.
        if (eventSource == EEventExecutionSource.StandardTickClient)
        {
            if (refs != null)
            {
                refs.InputController.ResetViewAngle(targetDirection);
            }
            
            HNetworkView selfView = networkedObject.HNetworkView();

            if (selfView.isMine && !Network.isServer)
            {
                Singleton<CameraManager>.Instance.FocusPlayer(networkedObject);
            }

            SpawnWindowBase window = WindowManager.GetWindow<SpawnWindowBase>();

            if (window != null && window.IsOpen)
            {
                window.Close();
            }

            refs.PlayerCustomisationManager.OnSpawn();
        }

        // Starting loot is handed out only on the server.
        if (eventSource == EEventExecutionSource.StandardTickServer)
        {
            if (refs != null)
            {
                refs.Storage.GiveStartingLoot();
            }
        }

        IBinaryEffectManager binaryEffectManager = networkedObject.GetComponentByInterface<IBinaryEffectManager>();

        // Equals(null) also catches a destroyed Unity component reached through the interface,
        // which a plain null check would miss.
        if (binaryEffectManager != null && binaryEffectManager.Equals(null) == false)
        {
            binaryEffectManager.ResetInternal();
        }

        // Runs for every receiver: velocity is zeroed before movement is re-enabled, then pace is
        // rechecked, which acts only on the server.
        motor.CurrentVelocity = Vector3.zero;
        motor.EnableMovement();

        TriggerPaceChange();
    }
}
