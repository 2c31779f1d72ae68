/*
 * Server side of the body an offline player leaves in the world. CreateSleeper spawns the
 * networked object, and SetLinkedPlayer unpacks the player's saved state bytes into
 * OfflinePlayerInventory and OfflinePlayerStats. When the player spawns again, OnPlayerSpawn packs
 * the inventory and stats back into those bytes and destroys the object. If the sleeper's own
 * stats report a Die event, CrateDestroyed stores a dead state instead. The identity and the
 * sleeper point at each other through identity.Sleeper and _linkedPlayer, and each removal path
 * shown clears identity.Sleeper.
 */
using System.Runtime.CompilerServices;
using Oxide.Core;
using Steamworks;
using uLink;
using UnityEngine;
using UnityEngine.Serialization;

[SDKScript]
public class SleeperServer : HurtMonoBehavior, IComponentSerializable
{
    public bool Hidden
    {
        get { return _hidden; }
    }

    /// <summary>
    /// Subscribes to the sleeper's own stats, which are separate from OfflinePlayerStats, so that a
    /// death can be seen. It also gives every child hitbox this object's network view.
    /// </summary>
    private void Awake()
    {
        this._sleeperStats = base.GetComponent<EntityStats>();
        this._sign = base.GetComponent<SignServer>();
        if (this._sleeperStats != null)
        {
            this._sleeperStats.OnEventPublished += this.SleeperStatsOnOnEventPublished;
        }
        foreach (HitboxIdentifier hitboxIdentifier in base.GetComponentsInChildren<HitboxIdentifier>())
        {
            hitboxIdentifier.NetworkView = this.networkView;
        }
    }

    /// <summary>
    /// Resets the link, the equipped slot and the dead flag each time the object is
    /// network-instantiated.
    /// </summary>
    private void OnNetInstantiate()
    {
        this._linkedPlayer = null;
        this._equippedSlot = 0;
        this.IsDead = false;
    }

    /// <summary>
    /// Clears the back-reference, so the identity no longer reports a sleeper once this object is
    /// destroyed.
    /// </summary>
    public void OnNetDestroy()
    {
        if (this._linkedPlayer != null)
        {
            this._linkedPlayer.Sleeper = null;
        }
    }

    private void SleeperStatsOnOnEventPublished(EntityEventData eventData, EntityEffectSourceData sourceData)
    {
        // A non-null result from the IOnSleeperStatsChange hook skips the default handling,
        // including the death handling.
        if (Interface.CallHook("IOnSleeperStatsChange", this, eventData, sourceData) != null)
        {
            return;
        }
        IEventTypeEventData eventTypeEventData = eventData as IEventTypeEventData;
        if (eventTypeEventData != null)
        {
            if (eventTypeEventData.EventType == EEntityEventType.Die)
            {
                this.CrateDestroyed(sourceData);
            }
        }
    }

    private void SetLinkedPlayer(PlayerIdentity identity)
    {
        this._linkedPlayer = identity;
        // State layout: a flag; if the flag is false, a Vector3 position follows; then a rotation,
        // the items, an int32 slot and the stats.
        BitStream bitStream = new BitStream(this._linkedPlayer.PlayerStateByes, false);
        // The position and rotation are read only to move past them, since the transform was
        // already set when the object was instantiated.
        if (!bitStream.ReadBoolean())
        {
            bitStream.ReadVector3();
        }
        bitStream.ReadQuaternion();
        this.OfflinePlayerInventory.ReadItemsFromStream(bitStream);
        this._equippedSlot = bitStream.ReadInt32();
        this.OfflinePlayerStats.ReadSaveDataServer(bitStream);
        float waterLevel = this.OfflinePlayerStats.GetFluidEffect(Singleton<RuntimeAssetManager>.Instance.RefList.EntityEffectDatabase.WaterLevel).GetValue(true);
        // A water level above 0.4 starts a continuous -2 health effect on the sleeper's own stats,
        // sourced from this component.
        if (waterLevel > 0.4f)
        {
            this._sleeperStats.GetFluidEffect(Singleton<RuntimeAssetManager>.Instance.RefList.EntityEffectDatabase.Health).AddContinuousEffect(this, -2f);
        }
        identity.Sleeper = this;
        if (this._sign != null && this._showNames)
        {
            this._sign.Label = identity.Name;
            this._sign.Invalidate();
        }
        if (PhysicsHelpers.IsInRock(base.transform.position, false))
        {
            Debug.Log("Sleeper Inside Rock: " + identity.Clan + "|" + identity.Name + " - " + base.transform.position, base.gameObject);
        }
    }

    /// <summary>
    /// Rewrites the stored state with the flag set to true and no position, an identity rotation,
    /// the current items and stats, and the sleeper's own equipped slot.
    /// </summary>
    private void CrateDestroyed(EntityEffectSourceData sourceData)
    {
        this.IsDead = true;
        // Needs _linkedPlayer to be set, since both the kill report and the state write below use
        // it.
        Singleton<GameManager>.Instance.GameMode.PlayerKilled(this._linkedPlayer, sourceData);
        BitStream stateStream = new BitStream(false);
        stateStream.WriteBoolean(true);
        stateStream.WriteQuaternion(Quaternion.identity);
        this.OfflinePlayerInventory.WriteItemsToStream(stateStream);
        // The slot is the sleeper's own, read when it was linked or loaded from the save.
        stateStream.WriteInt32(this._equippedSlot);
        this.OfflinePlayerStats.WriteSaveData(stateStream);
        // This replaces the player's saved state. ClearItems then empties the sleeper's inventory,
        // so the items exist only in these bytes.
        this._linkedPlayer.PlayerStateByes = stateStream._data;
        this._linkedPlayer.Sleeper = null;
        InventoryUtilities.ClearItems(this.OfflinePlayerInventory, false, 0, 500);
        Singleton<HNetworkManager>.Instance.NetDestroy(this.networkView);
        EffectManagerServer.NakedRagdollServer(base.transform.position, base.transform.forward, Vector3.up * 25f);
    }

    /// <summary>
    /// Safe to call for any identity, because it returns at once when there is no sleeper. A hidden
    /// sleeper is destroyed without writing its items or stats back into the state bytes.
    /// </summary>
    public static void OnPlayerSpawn(PlayerIdentity identity)
    {
        if (!SleeperServer.IsSleeping(identity))
        {
            return;
        }
        if (identity.Sleeper.Hidden)
        {
            SleeperServer hiddenSleeper = identity.Sleeper;
            identity.Sleeper = null;
            Singleton<HNetworkManager>.Instance.NetDestroy(hiddenSleeper.networkView);
            return;
        }
        SleeperServer sleeper = identity.Sleeper;
        Inventory offlinePlayerInventory = sleeper.OfflinePlayerInventory;
        EntityStats offlinePlayerStats = sleeper.OfflinePlayerStats;
        // When a machine overlaps the sleeper's position, health is reduced by 1e12 before the
        // stats are packed, so the stored state carries that loss.
        if (PhysicsHelpers.IsPlayerMachineOverlap(sleeper.transform.position))
        {
            string message = "Machine overlap (likely c4) detected for {0} {1}.\nKilling on spawn.";
            object[] formatArgs = new object[2];
            formatArgs[0] = identity.Name;
            formatArgs[1] = identity.SteamId.m_SteamID.ToString();
            Debug.LogWarningFormat(message, formatArgs);
            offlinePlayerStats.GetFluidEffect(EntityFluidEffectKeyDatabase.Instance.Health).AddValue(-1E+12f, EntityEffectSourceData.None, false, false);
        }
        BitStream bitStream = new BitStream(false);
        // The false flag tells SetLinkedPlayer's reader that a position follows.
        bitStream.WriteBoolean(false);
        bitStream.WriteVector3(sleeper.transform.position);
        bitStream.WriteQuaternion(sleeper.transform.rotation);
        offlinePlayerInventory.WriteItemsToStream(bitStream);
        // Clearing comes after writing, so the items move into the state bytes rather than
        // existing in both places.
        InventoryUtilities.ClearItems(offlinePlayerInventory, false, 0, 500);
        bitStream.WriteInt32(sleeper._equippedSlot);
        offlinePlayerStats.WriteSaveData(bitStream);
        identity.PlayerStateByes = bitStream._data;
        identity.Sleeper = null;
        Singleton<HNetworkManager>.Instance.NetDestroy(sleeper.networkView);
    }

    public static void CreateSleeper(NetworkInstantiateConfig sleeperInstantiateConfig, PlayerIdentity identity, Vector3 position, Quaternion rotation)
    {
        // Refuses to create a second sleeper for the same identity.
        if (identity.Sleeper != null)
        {
            Debug.LogError(string.Format("trying to create a sleeper for {0} when one already exists!", identity.SteamId));
            return;
        }
        GameObject sleeperObject = Singleton<HNetworkManager>.Instance.NetInstantiate(sleeperInstantiateConfig, position, rotation, GameManager.GetSceneTime(), ushort.MaxValue);
        SleeperServer sleeper = sleeperObject.GetComponent<SleeperServer>();
        // If the prefab lacks this component, the object that was just created is destroyed again
        // instead of being left unlinked.
        if (sleeper == null)
        {
            Singleton<HNetworkManager>.Instance.NetDestroy(sleeperObject.HNetworkView());
            Debug.LogError("SleeperCrate component not found on sleeper prefab");
            return;
        }
        sleeper.SetLinkedPlayer(identity);
    }

    public static SleeperServer GetSleeper(PlayerIdentity identity)
    {
        return identity.Sleeper;
    }

    public static bool IsSleeping(PlayerIdentity identity)
    {
        return identity.Sleeper != null;
    }

    /// <summary>
    /// Needs a linked player. Only the player's id, the slot and the stats are written here; the
    /// inventory is not part of this stream.
    /// </summary>
    public void SerializeForSave(BitStream stream)
    {
        stream.WriteUInt64(this._linkedPlayer.SteamId.m_SteamID);
        stream.WriteInt32(this._equippedSlot);
        this.OfflinePlayerStats.WriteSaveData(stream);
    }

    public void DeSerializeForSave(BitStream stream)
    {
        // Reads in the write order, then links the identity returned by GetIdentity back to this
        // sleeper.
        this._linkedPlayer = Singleton<GameManager>.Instance.GetIdentity(stream.ReadUInt64());
        this._linkedPlayer.Sleeper = this;
        this._equippedSlot = stream.ReadInt32();
        this.OfflinePlayerStats.ReadSaveDataServer(stream);
    }

    public void ResolvePlayerStatBuilders()
    {
        // Copies the stat builders from the player prefab's EntityStats onto the offline stats.
        this.OfflinePlayerStats.Builders = Singleton<RuntimeAssetManager>.Instance.RefList.PlayerEntity.GetComponent<EntityStats>().Builders;
    }

    [ContextMenu("Dump linked identity")]
    public void DumpLinkedIdentity()
    {
        Debug.Log(this._linkedPlayer == null ? "null" : this._linkedPlayer.Name);
    }

    /// <summary>
    /// A hidden sleeper is discarded on spawn instead of returning its contents to the player.
    /// </summary>
    [SerializeField]
    private bool _hidden;

    /// <summary>
    /// The slot that moves between the state bytes and the save stream.
    /// </summary>
    private int _equippedSlot;

    public PlayerIdentity _linkedPlayer;

    [FormerlySerializedAs("_offlinePlayerStats")]
    public EntityStats OfflinePlayerStats;

    [FormerlySerializedAs("_offlinePlayerInventory")]
    public Inventory OfflinePlayerInventory;

    public EntityStats _sleeperStats;

    [SerializeField]
    private bool _showNames = true;

    private SignServer _sign;

    /// <summary>
    /// Set by CrateDestroyed and cleared by OnNetInstantiate.
    /// </summary>
    public bool IsDead;

    public NetworkInstantiateConfig GhostSleeperPrefab;
}
