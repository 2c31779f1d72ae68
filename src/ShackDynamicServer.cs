/*
 * Server-side deployable shack that serves as a spawn point for its owner only. After network
 * instantiation it registers with the spawn manager and counts down a destruction timer in
 * SlowUpdate, destroying itself when the timer runs out or it has no owner, and it warns an
 * in-world owner at most hourly during the last 12 hours. Spawning there starts a cooldown kept in
 * absolute server time and applies a fatigue effect for the rest of that cooldown; the effect is
 * reapplied whenever GameManager reports the owner spawning while the cooldown runs. Saves store
 * the owner, the remaining timer and the cooldown relative to server time, and loading or SetOwner
 * refreshes an owner-only map marker.
 */
using System;
using uLink;
using UnityEngine;

[ScriptDoc("Defines a shack which can be deployed.")]
public class ShackDynamicServer : SlowUpdaterRefTracked<ShackDynamicServer>, ISpawnPoint, IComponentSerializable, IPlayerSpawnedCallback
{
    private const float ShackDestroyTime = 172800; //2 days

    /// <summary>
    /// Absolute NetworkTime.serverTime at which the spawn cooldown ends; 0 means no cooldown.
    /// </summary>
    private double _playerSpawnCooldown = 0;

    /// <summary>
    /// Seconds left before the shack destroys itself; MaxValue until network instantiation sets
    /// ShackDestroyTime.
    /// </summary>
    private float _timeTilDestroy = Single.MaxValue;

    public MapMarkerData MapMarker = new MapMarkerData();

    [ScriptDoc("The current owner of the shack.")]
    public PlayerIdentity Owner { get; private set; }
    
    [ScriptDoc("The position players spawn relative to the shack.")]
    public Vector3 SpawnPoint;

    [ScriptDoc("Defines the entity binary effect applied to a player once spawned at this location."),
     HideInDocs]
    public EntityBinaryEffect SpawnFatigueEffect;

    /// <summary>
    /// Time.time of the last warning check, which limits warnings to one per hour.
    /// </summary>
    private float _lastNotificationTime = 0;
    /// <summary>
    /// Seconds of spawn cooldown, also passed to AddBinaryEffect as the fatigue effect's full
    /// duration.
    /// </summary>
    public static float SpawnFatigueTime = 1200.0f;

    public void Awake()
    {
        // Subscribes to every player spawn reported by GameManager; OnPlayerSpawned(PlayerSession)
        // keeps only the owner's.
        Singleton<GameManager>.Instance.OnPlayerSpawned.Add(this);
    }

    public void OnPlayerSpawned(PlayerSession session)
    {
        var identity = session.Identity;
        if (Owner == identity)
        {
            ApplyBinaryEffect();
        }
    }

    [ScriptDoc("Defines the priority of the shack.")]
    public byte GetSpawnPriority()
    {
        return 1;
    }

    protected override void OnNetInstantiate()
    {
        base.OnNetInstantiate();
        Singleton<PlayerSpawnManager>.Instance.RegisterSpawnPoint(this);
        _timeTilDestroy = ShackDestroyTime;
        _playerSpawnCooldown = 0;
        _lastNotificationTime = 0;
    }

    protected override void OnNetDestroy()
    {
        base.OnNetDestroy();
        Owner = null;
        Singleton<PlayerSpawnManager>.Instance.DeregisterSpawnPoint(this);
        Singleton<MapManagerServer>.Instance.DeregisterMarker(MapMarker);
    }

    [ScriptDoc("Defines the spawn position of a player relative to the spawn point.")]
    public Vector3 GetSpawnPosition()
    {
        // Rotates the local SpawnPoint offset by the shack's rotation and adds its position,
        // ignoring scale.
        return transform.position + transform.rotation * SpawnPoint;
    }

    public override float SlowUpdate(float tickSizes)
    {
        // A shack with no owner is removed on its next update, as is one whose timer has run out.
        if(_timeTilDestroy <= 0 || Owner == null)
        {
            Singleton<HNetworkManager>.Instance.NetDestroy(networkView);
            return 50;
        }

        _timeTilDestroy -= tickSizes;
        // Caps the timer at ShackDestroyTime, so a larger saved value, or MaxValue, is cut back to
        // the full duration.
        _timeTilDestroy = Math.Min(ShackDestroyTime, _timeTilDestroy);

        // The timestamp updates whenever the owner is in the world, even when no alert is sent, so
        // checks happen at most once an hour.
        if(Owner.ConnectedSession != null && Owner.ConnectedSession.WorldPlayerEntity != null && _lastNotificationTime + 3600f < Time.time)
        {
            // Example: 19440 seconds left is 5.4 hours, sent as 5; nothing is sent above 12 hours
            // or at 1 hour or less.
            if(_timeTilDestroy < 12 * 3600 && _timeTilDestroy > 3600)
            {
                Singleton<AlertManager>.Instance.ParameterisedAlertServer("Alerts/ShackDestructionWarning", Math.Round(new TimeSpan(0, 0, Mathf.RoundToInt(_timeTilDestroy)).TotalHours).ToString(), Owner.ConnectedSession.Player);
            }
            _lastNotificationTime = Time.time;
        }

        return 0.1f;
    }

    [ScriptDoc("Defines if the player can spawn at this spawn point.")]
    public bool CanSpawnPlayer(PlayerIdentity identity)
    {
        // Only the owner may spawn here; everyone else is refused before the overlap check.
        if(identity != Owner)
        {
            return false;
        }

        return !PhysicsHelpers.IsPlayerMachineOverlap(transform.TransformPoint(SpawnPoint));
    }

    [ScriptDoc("Defines the time a player has to wait before spawning at this spawn point.")]
    public double GetSpawnAvailableTime(PlayerIdentity identity)
    {
        // Returns the absolute server time when the cooldown ends, the same for every identity.
        return _playerSpawnCooldown;
    }

    [ScriptDoc("Defines what happens when a player has spawned at this spawn point.")]
    public void OnPlayerSpawned(PlayerIdentity playerIdentity)
    {
        // Example: a spawn at server time 1000 sets the cooldown end to 2200 with the default 1200
        // seconds.
        _playerSpawnCooldown = NetworkTime.serverTime + SpawnFatigueTime;
        ApplyBinaryEffect();
    }

    [ScriptDoc("Returns the spawn point label.")]
    public string GetSpawnLabel()
    {
        return "Items/Building Kits/Shack";
    }

    [ScriptDoc("Returns the spawn point option format.")]
    public string GetSpawnOptionFormat()
    {
        return "UI/Spawn Window/Spawn At Owned Point";
    }

    private void ApplyBinaryEffect()
    {
        var time = NetworkTime.serverTime;
        // No effect once the cooldown has ended.
        if (_playerSpawnCooldown < time)
        {
            return;
        }

        if(SpawnFatigueEffect == null)
        {
            return;
        }

        if(Owner.ConnectedSession == null)
        {
            return;
        }

        if(Owner.ConnectedSession.WorldPlayerEntity == null)
        {
            return;
        }
        var statsComponent = RefTrackedBehavior<EntityStats>.GetByTransform(Owner.ConnectedSession.WorldPlayerEntity.transform);
        if (statsComponent != null)
        {
            // Duration is the remaining cooldown, clamped to at least 0: a cooldown ending at 2200
            // gives 700 seconds at server time 1500.
            var effectTime = Mathf.Max(0, (float) (_playerSpawnCooldown - time));
            statsComponent.AddBinaryEffect(SpawnFatigueEffect, effectTime, SpawnFatigueTime);
        }
    }

    [ScriptDoc("Defines the gizomos displayed in the editor."),         
    HideInDocs]
    public void OnDrawGizmosSelected()
    {
        Gizmos.DrawWireCube(transform.position + transform.rotation * SpawnPoint, Vector3.one * .5f);
    }

    public void SerializeForSave(uLink.BitStream stream)
    {
        if(Owner == null)
        {
            return;
        }
        stream.WriteUInt64(Owner.SteamId.m_SteamID);
        stream.WriteSingle(_timeTilDestroy);
        var netTime = NetworkTime.serverTime;
        // Cooldown is saved as time remaining because server time differs after a restart: an end
        // of 2200 saved at 2000 writes 200.
        stream.WriteDouble(_playerSpawnCooldown - netTime);
    }

    public void DeSerializeForSave(uLink.BitStream stream)
    {
        Owner = Singleton<GameManager>.Instance.GetIdentity(stream.ReadUInt64());
        _timeTilDestroy = stream.ReadSingle();
        // Reads in the same order as SerializeForSave and rebuilds the absolute end: 200 saved and
        // loaded at server time 50 gives 250.
        _playerSpawnCooldown = NetworkTime.serverTime + stream.ReadDouble();
        InvalidateMarker();
    }

    public static ShackDynamicServer GetPlayerShack(PlayerIdentity player)
    {
        // Linear scan over all tracked shacks that returns the first one owned by the player, or
        // null.
        var iterator = GetEnumerator();
        while (iterator.MoveNext())
        {
            if (iterator.Current.Value.Owner == player)
            {
                return iterator.Current.Value;
            }
        }

        return null;
    }

    public void InvalidateMarker()
    {
        // The marker is local, placed at the shack and visible only to the owner, then registered
        // with the map manager.
        MapMarker.Position = transform.position;
        MapMarker.Global = false;
        MapMarker.AuthorisedPlayers.Clear();
        MapMarker.AuthorisedPlayers.Add(Owner);
        Singleton<MapManagerServer>.Instance.RegisterMarker(MapMarker);
    }

    public void SetOwner(PlayerIdentity playerIdentity)
    {
        Owner = playerIdentity;
        InvalidateMarker();
    }
}
