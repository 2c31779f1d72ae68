/*
 * Per-connection state of a player. Reset puts each field back to its start value and clears both
 * item dirty caches, leaving SteamId, OwnerSteamId and IPlayer as they are.
 */
using EasyAntiCheat.Server;
using Oxide.Core.Libraries.Covalence;
using Steamworks;
using System;
using System.Xml.Serialization;
using uLink;

/// <summary>
/// Per-connection state of a player on the server
/// </summary>
public class PlayerSession
{
  public CSteamID SteamId;
  public bool IsLoaded;
  public byte[] AuthTicketBuffer;
  public EAuthSessionResponse? ValidationResponse;
  public NetworkPlayer Player;
  public PlayerIdentity Identity;
  public EntityReferenceCache WorldPlayerEntity;
  public ClientStatus? EACResponse;
  public int PingStrikes;
  public float ConnectionTime;
  public string OwnerSteamId;
  public bool IsActiveSlot;
  [XmlIgnore]
  public bool IsAdmin;
  [NonSerialized]
  public IPlayer IPlayer;
  public string DisconnectReason = "Timeout";

  /// <summary>
  /// Two per-session caches of item ids, each built with 500, which PlayerIdentity's static helpers
  /// mark.
  /// </summary>
  public readonly LimitedDirtyCache<int> ItemBaselineDirtyCache = new LimitedDirtyCache<int>(500);
  public readonly LimitedDirtyCache<int> ItemFrequentUpdateDirtyCache = new LimitedDirtyCache<int>(500);


  public void Reset()
  {
    this.IsLoaded = false;
    this.AuthTicketBuffer = null;
    // The auth and anti-cheat responses go back to null.
    this.ValidationResponse = new EAuthSessionResponse?();
    this.Player = new NetworkPlayer();
    this.Identity = null;
    this.WorldPlayerEntity = null;
    this.EACResponse = new ClientStatus?();
    this.DisconnectReason = "Timeout";
    this.PingStrikes = 0;
    this.ConnectionTime = 0.0f;
    this.ItemBaselineDirtyCache.Clear();
    this.ItemFrequentUpdateDirtyCache.Clear();
    this.IsAdmin = false;
    this.IsActiveSlot = false;
  }
}
