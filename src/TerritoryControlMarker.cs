/*
 * A server-side territory point. It claims ownership cells in a grid over OwnershipBounds for its
 * stake and releases them on destroy. It publishes a networked map marker that refreshes when
 * storage, attack state or clan authorization changes. Every slow update it sends the stored PVP
 * point count to current users, who can claim the whole points for the first authorized clan
 * through an RPC. Reward loot is rolled into slot 0 of its storage at random intervals while that
 * slot is empty.
 */
using System;
using System.Linq;
using ParadoxNotion.Services;
using uLink;
using UnityEngine;

public class TerritoryControlMarker : SlowUpdater, IComponentSerializable, IPlayerDiedCallback
{
    /// <summary>
    /// Not read anywhere in this class.
    /// </summary>
    public const float LockoutTime = 300f;

    public ColliderPlayerTracker ParticipantTracker;

    public ColliderPlayerTracker OuterRingPlayerTracker;

    [NonSerialized]
    public OwnershipStakeServer Stake;

    private EntityStats _stats;

    private Inventory _storage;

    private IUsable _usable;

    public GameObject OwnerCellAlignedTransform;

    public EntityBinaryEffect ParticipantBinaryEffect;

    public EntityBinaryEffect LockoutEffect;

    public EntityBinaryEffect DamagingLockingBinaryEffect;

    public float RewardLootTime = 60f;

    public LootTree RewardLootTree;

    public GameObject NetworkedMapTerritoryPrefab;

    private NetworkedMapTerritoryServer _mapMarker;

    /// <summary>
    /// Absolute Time.time of the next loot roll; saved relative to the current time.
    /// </summary>
    public float _nextRewardTime;

    public Bounds OwnershipBounds = new Bounds(Vector3.zero, Vector3.one * 5);

    private LootTree _lootTreeOverride;

    public void Awake() {
        Stake = GetComponent<OwnershipStakeServer>();
        _stats = GetComponent<EntityStats>();
        _usable = GameObjectExtensions.GetComponentByInterface<IUsable>(gameObject);
        _storage = GetComponent<Inventory>();
        // _mapMarker is only created in NetworkStart, so this handler relies on storage not being
        // invalidated before then.
        _storage.Invalidated += StorageOnInvalidated;
    }

    private void StorageOnInvalidated(Inventory sender) {
        _mapMarker.InvalidateData();
    }

    public override void NetworkStart() {
        base.NetworkStart();

        var ownershipCell = ConstructionUtilities.GetOwnershipCell(transform.position);
        var center = (ConstructionUtilities.GetOwnershipCellMin(ownershipCell)
                       + ConstructionUtilities.GetOwnershipCellMax(ownershipCell)) / 2f;
        // Centres the helper on the middle of the ownership cell that contains the marker, keeping
        // the marker's height.
        OwnerCellAlignedTransform.transform.position = center.x0z(transform.position.y);
        Singleton<GameManager>.Instance.OnPlayerDied.Add(this);
        ParticipantTracker.OnPlayerEnterEvent += OnPlayerEnterEvent;
        ParticipantTracker.OnPlayerExitEvent += OnPlayerExitEvent;
        OwnerCellAlignedTransform.transform.localScale = 40f * Vector3.one;
        Stake.OnClanAuthorized += OnClanAuthorized;
        Stake.OnUnderAttackChanged += OnUnderAttackChanged;

        // The map marker is created as a separate networked object and pointed back at this marker
        // so it can read its data.
        _mapMarker = Singleton<HNetworkManager>.Instance.NetInstantiate(
            NetworkedMapTerritoryPrefab.GetComponent<NetworkInstantiateConfig>(),
            transform.position, Quaternion.identity, 0, 0xffff).GetComponent<NetworkedMapTerritoryServer>();
        _mapMarker.TargetMarker = this;

        // Capture points at a random interval to improve offline capture times
        _nextRewardTime = Time.time + ( RewardLootTime * 0.7f + RewardLootTime * 0.4f * UnityEngine.Random.value );
    }

    /// <summary>
    /// Steps 20 units along x and z inside the bounds. At each x it adds the far z edge, and a
    /// final pass covers the far x edge. Offsets are relative to the marker's position; for
    /// example, x from -10 to 10 visits -10, 0 and then 10 via the last loop. The same walk with
    /// register false releases cells.
    /// </summary>
    private void ClaimBounds( bool register = true ) {
        float gridSize = 20f;

        for ( float x = OwnershipBounds.min.x; x < OwnershipBounds.max.x; x += gridSize ) {
            for ( float y = OwnershipBounds.min.z; y < OwnershipBounds.max.z; y += gridSize ) {
                ClaimPosition( x, y, register );
            }

            ClaimPosition( x, OwnershipBounds.max.z, register );
        }

        for ( float y = OwnershipBounds.min.z; y < OwnershipBounds.max.z; y += gridSize ) {
            ClaimPosition( OwnershipBounds.max.x, y, register );
        }
    }

    private void ClaimPosition( float x, float y, bool register ) {
        var pos = transform.position;
        int ownershipCell = ConstructionUtilities.GetOwnershipCell( pos + new Vector3( x, 0, y ) );
        // Existing non-null claims are never taken over. On release, only cells this stake owns are
        // cleared, and they are set to null rather than removed.
        OwnershipStakeServer owner;
        if ( Singleton<ConstructionManager>.Instance.OwnershipCells.TryGetValue( ownershipCell, out owner ) && owner != null ) {
            if ( !register && owner == Stake ) {
                Singleton<ConstructionManager>.Instance.OwnershipCells[ownershipCell] = null;
            }
        } else {
            if ( register ) {
                Singleton<ConstructionManager>.Instance.OwnershipCells[ownershipCell] = Stake;
            }
        }
    }

    private void OnUnderAttackChanged() {
        _mapMarker.InvalidateData();
    }

    private void OnClanAuthorized( Clan clan ) {
        Oxide.Core.Interface.CallHook("IOnClanTerritoryClaimBroadcast", this, clan);
        _mapMarker.InvalidateData();
    }

    public void OnPlayerDied( EntityReferenceCache player ) {
    }

    private void OnPlayerExitEvent( EntityReferenceCache player ) {
    }

    private void OnPlayerEnterEvent( EntityReferenceCache player ) {
    }

    public void SetData( string territoryName, LootTree lootTreeOverride, Bounds captureBounds ) {
        // Claims are made only here, with the new bounds; cells claimed with earlier bounds are
        // not released by this call.
        Stake.TerritoryName = territoryName;
        _lootTreeOverride = lootTreeOverride;
        OwnershipBounds = captureBounds;

        ClaimBounds( true );
    }

    public override float SlowUpdate( float tickSize ) {
        base.SlowUpdate( tickSize );

        var lease = Singleton<HNetworkManager>.Instance.BitStreamPool.GetNonBufferedRPCLease();
        var points = _stats.GetFluidEffect( Singleton<RuntimeAssetManager>.Instance.RefList.EntityEffectDatabase.PVPPoints ).GetValue();
        // Points are truncated to a short and sent as one shared stream to every current user's
        // UpdatePointAccum.
        lease.Stream.WriteInt16( (short)points );
        var enumerator = _usable.GetCurrentlyUsingEnumerator();
        while ( enumerator.MoveNext() ) {
            var entry = enumerator.Current;

            if ( entry == null ) {
                continue;
            }

            RPCS( "UpdatePointAccum", entry.Owner, false, lease );
        }

        // While slot 0 holds an item the next roll keeps being pushed 42–66 seconds ahead (for a
        // time of 60). So loot is only rolled once the previous reward has been taken and a full
        // interval has passed.
        if ( _storage.GetSlot( 0 ) != null ) {
            // Capture points at a random interval to improve offline capture times
            _nextRewardTime = Time.time + ( RewardLootTime * 0.7f + RewardLootTime * 0.4f * UnityEngine.Random.value );
        }

        if ( _nextRewardTime < Time.time ) {
            var spawndata = new SpawnEventSourceData {
                                                         Level = 1,
                                                         Position = transform.position,
                                                         Rarity = ERarity.Common
                                                     };

            // A territory-specific loot tree set through SetData wins over RewardLootTree; the
            // roll uses level 1 and Common rarity.
            var loot = LootCalculator.Instance.RollConfig( ( _lootTreeOverride != null ) ? _lootTreeOverride : RewardLootTree, spawndata );
            foreach ( var item in loot ) {
                _storage.GiveItemServer( item, 0 );
            }
        }

        return 2f;
    }

    [RPC]
    public void ClaimPoints( uLink.NetworkMessageInfo info ) {
        // Requests from players without authority are dropped silently.
        if ( !HasAuthority( info.sender ) ) {
            return;
        }

        // Points go to the first authorized clan only; with no clan nothing happens.
        var potentialClan = Stake.AuthorizedClans.FirstOrDefault();
        if ( potentialClan == null ) {
            return;
        }

        var accum = _stats.GetFluidEffect( Singleton<RuntimeAssetManager>.Instance.RefList.EntityEffectDatabase.PVPPoints );
        var points = accum.GetValue();
        // Only whole points move. For example, 7.8 accumulated gives 7 to the clan and leaves 0.8
        // behind.
        int wholePoints = Mathf.FloorToInt(points);

        // A non-null result from the hook cancels the claim before any points move.
        if (Oxide.Core.Interface.CallHook("IOnPlayerClaimTerritory", info.sender, potentialClan, wholePoints) != null)
            return;

        accum.AddValue( -wholePoints, EntityEffectSourceData.None );
        potentialClan.AddPoints( wholePoints );
        // Runs a full slow update immediately so users receive the reduced count. This also
        // re-runs the reward-timer logic.
        SlowUpdate( 0.01f ); // Super hacky but it'll make the points refresh

        Oxide.Core.Interface.CallHook("IOnPlayerClaimedTerritory", info.sender, potentialClan, wholePoints);
    }

    /// <summary>
    /// Dead players are refused, even if they own the network view. The owner is otherwise always
    /// allowed; everyone else needs permission from the usable component.
    /// </summary>
    protected virtual bool HasAuthority( uLink.NetworkPlayer player ) {
        var playerEntity = GameManagerUtilities.GetPlayerEntity( player );
        var playerStatManager = playerEntity.GetComponent<PlayerStatManager>();
        if ( playerStatManager.Dead ) {
            return false;
        }

        if ( networkView.owner == player ) {
            return true;
        }

        if ( _usable == null ) {
            Debug.LogError( "User trying to get permissions on storage without usable" );
            return false;
        }

        return _usable.IsAllowed( playerStatManager.RefCache.InteractServer );
    }

    public float GetPointAccumPercent() {
        var accum = _stats.GetFluidEffect( Singleton<RuntimeAssetManager>.Instance.RefList.EntityEffectDatabase.PVPPoints );
        var points = accum.GetValue();
        // Gives 0–1 when the maximum is positive; for example, 25 of 100 gives 0.25.
        return points / accum.GetMaxValue();
    }

    public bool GetHasLoot() {
        return _storage.GetSlot( 0 ) != null;
    }

    #region Serialization

    public void SerializeForSave( uLink.BitStream stream ) {
        // Stores the time left rather than the absolute time, since Time.time restarts. For
        // example, a reward due at 530 and saved at 500 writes 30; loaded at time 10, it becomes
        // 40.
        stream.WriteSingle( _nextRewardTime - Time.time );
    }

    public void DeSerializeForSave( uLink.BitStream stream ) {
        _nextRewardTime = Time.time + stream.ReadSingle();
    }

    public override void OnNetDestroy() {
        // Ownership cells are released before base teardown runs.
        ClaimBounds( false );
        base.OnNetDestroy();
    }

    private void OnDrawGizmosSelected() {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireCube(transform.position + OwnershipBounds.center, OwnershipBounds.size);
    }

    #endregion
}
