/*
 * Holds a player's saved record: Steam id, name, clan, customisation and a blob of player state.
 * WriteFromEntity packs the live entity into PlayerStateByes as a dead flag, position when alive,
 * a rotation, inventory items, equipped slot and stats. PlayerSpawnManager.SpawnPlayerEntity reads
 * them back in that order, so both sides must change together. Static helpers mark an item dirty
 * in every session's caches.
 */
using Steamworks;
using System;
using System.Xml;
using System.Xml.Serialization;
using uLink;
using UnityEngine;

/// <summary>
/// Stores information on a player not currently in the game
/// </summary>
public class PlayerIdentity
{
  private CSteamID _steamId;
  [XmlAttribute("SteamId")]
  private ulong _steamId64;
  [XmlIgnore]
  public string Name;
  public SleeperServer Sleeper;
  public int StarterBaseCount;
  [XmlAttribute("PlayerState")]
  public string PlayerStateString;
  public byte[] PlayerStateByes;
  public const int MAX_CHARACTER_NAME_LENGTH = 32;
  public PlayerMeshSetup Customisation;
  public Clan Clan;
  [XmlIgnore]
  public PlayerSession ConnectedSession;

  public CSteamID SteamId
  {
    get
    {
      return this._steamId;
    }
    set
    {
      this._steamId = value;
    }
  }

  /// <summary>
  /// Fills PlayerStateBytes with state from the world entity - the most up to date representation of the player
  /// </summary>
  public void WriteFromEntity( bool takeItems = false )
  {
    // Any exception is logged and swallowed; if it happens before PlayerStateByes is assigned, the
    // old bytes stay.
    try {
      if ( this.ConnectedSession == null || this.ConnectedSession.WorldPlayerEntity == null)
        return;

      EntityReferenceCache refCache = this.ConnectedSession.WorldPlayerEntity;

      uLink.BitStream stream = new uLink.BitStream(false);

      bool dead = refCache.PlayerStatManager.Dead;
      stream.WriteBoolean(dead);
      if (!dead)
        stream.WriteVector3(refCache.transform.position);

      // Rotation is always written as identity, so a restored player starts with identity
      // rotation.
      stream.WriteQuaternion(Quaternion.identity);

      Inventory inventory = refCache.Storage;
      inventory.WriteItemsToStream(stream);

      // Items are cleared only after being written, so the saved state keeps them while the live
      // inventory loses them.
      if (takeItems)
        InventoryUtilities.ClearItems(inventory, false, 0, 500);

      stream.WriteInt32(refCache.EquipHandlerServer.GetEquippedSlotNumber());
      refCache.Stats.WriteSaveData(stream);
      this.PlayerStateByes = stream._data;
      this.Customisation = refCache.PlayerCustomisationManager.Config;
    }
    catch( Exception e ) {
      Debug.Log( "Exception writing player to save " + e.Message + " " + e.StackTrace);
    }
  }

  public PlayerIdentity Clone()
  {
    PlayerIdentity copy = new PlayerIdentity();
    copy.Name = this.Name;
    copy.StarterBaseCount = this.StarterBaseCount;
    copy.SteamId = this.SteamId;
    // The state bytes are copied so the clone and the original never share one buffer; Sleeper
    // and Clan are not copied.
    copy.PlayerStateByes = this.PlayerStateByes != null ? (byte[])this.PlayerStateByes.Clone() : null;
    copy.Customisation = this.Customisation;
    return copy;
  }

  public void OnDeserialize()
  {
    // Rebuilds the CSteamID from the 64-bit value that carries the SteamId XML attribute.
    this._steamId = new CSteamID(this._steamId64);
  }

  public override string ToString()
  {
    return string.Format("{0} ({1})", this.Name, this.SteamId);
  }

  public void ChangeNameServer( string playerName )
  {
    GameManager gameManager = Singleton<GameManager>.Instance;
    // The name is cut to 32 characters before cleanup, so a 40-character name keeps its first 32.
    if(playerName.Length > MAX_CHARACTER_NAME_LENGTH) {
      playerName = playerName.Substring( 0, MAX_CHARACTER_NAME_LENGTH );
    }

    this.Name = ChatManagerServer.CleanupGeneral(playerName);
    // If cleanup leaves nothing, the name becomes a fixed string and the session GameManager finds
    // for this SteamId, if any, is kicked.
    if (this.Name.Length == 0)
    {
      this.Name = "Cheater Dick";
      PlayerSession playerSession = gameManager.GetIdentity(new CSteamID?(this.SteamId)).ConnectedSession;
      if (playerSession != null)
        gameManager.KickPlayer(playerSession, "Invalid Name");
    }
  }
  public static void SetAllPlayersBaselineDirty( ItemObject item )
  {
    // Baseline marking also marks the frequent-update cache; SetAllPlayersFrequentDirty below
    // marks only that one.
    foreach (var session in Singleton<GameManager>.Instance.GetSessions())
    {
      session.Value.ItemBaselineDirtyCache.SetItemDirty(item.ItemId);
      session.Value.ItemFrequentUpdateDirtyCache.SetItemDirty(item.ItemId);
    }
  }

  public static void SetAllPlayersFrequentDirty( ItemObject item )
  {
    foreach (var session in Singleton<GameManager>.Instance.GetSessions())
    {
      session.Value.ItemFrequentUpdateDirtyCache.SetItemDirty(item.ItemId);
    }
  }

  public bool FullyConnected()
  {
    // True only when the session exists, its network player is connected and it has a spawned
    // world entity.
    return ConnectedSession != null && ConnectedSession.Player.isConnected && ConnectedSession.WorldPlayerEntity != null;
  }
}
