using System;
using System.Collections.Generic;
using UnityEngine;
using uLink;
using Steamworks;

/// <summary>
/// The Grand Master Of Spawning
/// </summary>
public class PlayerSpawnManager : Singleton<PlayerSpawnManager>
{
    /// <summary>
    /// Spawn choice sent by the spawn window as an int; GameModeSurvival.SpawnOptionSelected reads
    /// 0 as random, 1 as bed (home) and 2 as buyback.
    /// </summary>
    public enum ESpawnOption
    {
        Random = 0,
        Bed = 1,
        Buyback = 2,
    }

    /// <summary>
    /// unordered set of spawn points
    /// </summary>
    private HashSet<ISpawnPoint> _spawnPoints = new HashSet<ISpawnPoint>();

    /// <summary>
    /// Get the spawnpoint with highest priority for a player identity (PLAYER STATE) 
    /// </summary>
    public ISpawnPoint GetBestSpawn(PlayerIdentity identity)
    {
        // Priority must be above zero to be chosen; on a tie the first point found wins, and the
        // set's order is not defined.
        ISpawnPoint result = null;
        byte highestPriority = 0;
        using (HashSet<ISpawnPoint>.Enumerator spawnPointEnumerator = _spawnPoints.GetEnumerator())
        {
            while (spawnPointEnumerator.MoveNext())
            {
                ISpawnPoint spawnPoint = spawnPointEnumerator.Current;
                // The second check catches destroyed Unity objects behind the interface, which a
                // plain null test misses.
                if(spawnPoint == null || spawnPoint.Equals(null)) {
                    Debug.LogWarning( "Spawn point was null?" );
                    continue;
                }
                
                if ( spawnPoint.CanSpawnPlayer(identity) )
                {
                    byte spawnPriority = spawnPoint.GetSpawnPriority();
                    if (spawnPriority > highestPriority)
                    {
                        result = spawnPoint;
                        highestPriority = spawnPriority;
                    }
                }
            }
        }

        // An Oxide plugin can replace the result by returning another spawn point; any other
        // return value is ignored.
        object hookResult = Oxide.Core.Interface.CallHook("OnFindSpawnPoint", identity.ConnectedSession, result);
        if (hookResult is ISpawnPoint)
            result = (ISpawnPoint)hookResult;
        return result;
    }

    /// <summary>
    /// Get allspawn points for player.  Allocs a list, but doesn't add 'fallback' points. 
    /// </summary>
    public List<ISpawnPoint> GetAllSpawns( PlayerIdentity identity )
    {
        HashSet<ISpawnPoint>.Enumerator spawnPointEnumerator = this._spawnPoints.GetEnumerator();
        List<ISpawnPoint> spawns = new List<ISpawnPoint>();
        while (spawnPointEnumerator.MoveNext())
        {
            // PlayerSpawnPoints are the random fallback points, so they are left out here.
            if (!(spawnPointEnumerator.Current is PlayerSpawnPoint) && spawnPointEnumerator.Current.CanSpawnPlayer( identity))
            {
                spawns.Add(spawnPointEnumerator.Current);
            }
        }
        return spawns;
    }

    /// <summary>
    /// Get a random PlayerSpawnPoint (not interface ISpawnPoint)
    /// </summary>
    public ISpawnPoint GetRandomPlayerSpawnPoint()
    {
        return RefTrackedBehavior<PlayerSpawnPoint>.GetRandomInstance();
    }

    /// <summary>
    /// Store away an ISpawnPoint, all pushed through automatically
    /// </summary>
    public void RegisterSpawnPoint(ISpawnPoint spawnPoint)
    {
        this._spawnPoints.Add(spawnPoint);
    }

    /// <summary>
    /// Obliterate an ISpawnPoint
    /// </summary>
    public void DeregisterSpawnPoint(ISpawnPoint spawnPoint)
    {
        this._spawnPoints.Remove(spawnPoint);
    }

    /// <summary>
    /// Opens a spawn window on the player intead of requesting a player entity
    /// </summary>
    public void OpenSpawnWindow(uLink.NetworkPlayer player, BitStreamPooled data)
    {
        this.RPCS("RPCOpenSpawnWindow", player, true, data);
    }

    /// <summary>
    /// Fires when a player asks to spawn (instead of choosing a custom spawn type)
    /// </summary>
    /// <param name="info"></param>
    [uLink.RPC]
    public void RPCSpawnPlayerEntity(uLink.NetworkMessageInfo info)
    {
        // Any client's request spawns at a random PlayerSpawnPoint, never a saved or chosen point.
        Vector3 position = GetRandomPlayerSpawnPoint().GetSpawnPosition();
        SpawnPlayerEntity(info.sender, position);
    }

    /// <summary>
    /// Spawn a player from a given location -> stitch a bunch of stuff together , Server Code Only
    /// </summary>

    public EntityReferenceCache SpawnPlayerEntity(uLink.NetworkPlayer netPlayer, Vector3 spawnPosition)
    {
        if (!uLink.Network.isServer)
            return null;

        PlayerSession session = Singleton<GameManager>.Instance.GetSession(netPlayer);
        // Casting to UnityEngine.Object makes destroyed entities count as null, so a stale
        // reference does not block a respawn.
        if ((UnityEngine.Object)session.WorldPlayerEntity != (UnityEngine.Object)null)
        {
            Debug.LogError("Attempted to spawn duplicate player entitity!", session.WorldPlayerEntity);
            return null;
        }

        object hookResult = Oxide.Core.Interface.CallHook("OnPlayerSpawn", session);
        // Any non-null return from a plugin cancels the spawn and leaves the player with no
        // entity.
        if (hookResult != null)
            return null;

        // A dead player keeps the given spawn position rather than the saved one, but the saved
        // stream is still read in order.
        bool isDead = Singleton<GameManager>.Instance.GameMode.IsDead(session.Identity);
        Quaternion spawnRotation;
        uLink.BitStream bitStream = null;
        // Restore the saved position and rotation from the stored player state, if any.
        PlayerIdentity identity = session.Identity;
        if (identity.PlayerStateByes != null)
        {
            SleeperServer.OnPlayerSpawn(identity);
            bitStream = new uLink.BitStream(identity.PlayerStateByes, false);

            //spawn location
            if ( bitStream.ReadBoolean() == false )
            {
                Vector3 savedPosition = bitStream.ReadVector3();
                if ( ! isDead )
                    spawnPosition = savedPosition;
            }

            spawnRotation = bitStream.ReadQuaternion();
        }
        else
        {
            spawnRotation = Quaternion.identity;
        }

        //now stitch together player entity

        //allocate the physical entity - set player, position, rotation, and use a a 'local' scene time, (networking = game time, local = Time.time)
        netPlayer.localData = Singleton<HNetworkManager>.Instance.NetInstantiate(netPlayer, Singleton<RuntimeAssetManager>.Instance.RefList.PlayerEntity, spawnPosition, spawnRotation, Singleton<GameManager>.Instance._sceneTime, 65535, false);

        // player owner of network entity
        GameObject playerNetObject = (GameObject)netPlayer.localData;

        //drop ref cache on session
        session.WorldPlayerEntity = playerNetObject.GetComponent<EntityReferenceCache>();

        //set baseline data
        session.WorldPlayerEntity.PlayerStatManager.AttachedIdentity = session.Identity;
        session.WorldPlayerEntity.InteractServer.OwnerIdentity = session.Identity;

      // The stream is now just past the rotation, the point where the item data starts.
      EntityReferenceCache refCache = session.WorldPlayerEntity;


      // preload the player's structures around the spawn position
      ConstructionManager.Instance.ForcePreloadPlayerStructures( session.Identity, spawnPosition);


      //resets stats and intializes guid based effects like injury
      session.WorldPlayerEntity.PlayerStatManager.InitializeIdentity();

      //"yo, spawn game object"
      this.RPC("OnPlayerEntitySpawn", netPlayer);

      //restore saved inventory, equipped slot and stats if the game mode persists player data
      if (bitStream != null && Singleton<GameManager>.Instance.GameMode.GetConfiguration().PersistPlayerData)
      {
        Inventory inventory = refCache.Storage;
        // Equipping is overridden while the inventory is loaded so items going in do not trigger
        // equips before the saved slot is picked.
        refCache.EquipHandlerServer.SetEquipOverride(true, false);
        // Stat triggers are held off for 10 seconds of scene time while the saved stats are
        // applied.
        refCache.PlayerStatManager.SuspendStatTriggers(GameManager.GetSceneTime() + 10);

        // assumes not yet connected
        inventory.SetMaxCapacity();
        inventory.ReadItemsFromStream(bitStream);
        Singleton<GlobalItemManager>.Instance.OnPlayerAuthedToStorage(identity.ConnectedSession.Player, inventory);
        inventory.Invalidate(true);

        refCache.gameObject.GetComponent<FPSInputControllerServer>().ResetViewAngleServer(spawnRotation);
        // The equipped slot is read here to keep the stream order, and only picked after stats and
        // the override are done.
        int equippedSlot = bitStream.ReadInt32();

        EntityStats stats = refCache.Stats;
        stats.ReInitialize(true);
        try
        {
          // A failed stats read is logged so the spawn still finishes with freshly set-up stats.
          stats.ReadSaveDataServer(bitStream);
        }
        catch (Exception ex)
        {
          Debug.LogException(ex);
        }

        if (isDead)
          stats.ReInitialize(false);

        IEntityFluidEffect fluidEffect = stats.GetFluidEffect(EntityFluidEffectKeyDatabase.Instance.TimeAlive);
        if (fluidEffect != null)
        {
          // Time-alive is reset on every spawn that restores saved data.
          fluidEffect.Reset(true);
          fluidEffect.Think(1f);
        }
        refCache.Storage.FireLateUpdate();
        refCache.EquipHandlerServer.SetEquipOverride(false, false);
        refCache.EquipHandlerServer.SelectSlot(equippedSlot);
      }

      session.WorldPlayerEntity.RPC("UpdateName", uLink.RPCMode.OthersExceptOwnerBuffered, new object[1]
      {
         identity.Name
      });

      List<IPlayerSpawnedCallback> callbacks = Singleton<GameManager>.Instance.OnPlayerSpawned;
      for (int index = 0; index < callbacks.Count; ++index)
      {
        IPlayerSpawnedCallback x = callbacks[index];
        if (x != null)
        {
          try
          {
            x.OnPlayerSpawned(session);
          }
          catch (Exception ex)
          {
            Console.WriteLine("Exception in OnPlayerSpawned callback: " + ex);
          }
        }
        else
        {
          // Null callbacks are removed in place, and stepping the index back keeps the next entry
          // from being skipped.
          callbacks.RemoveAt(index);
          --index;
        }
      }
    Singleton<GameManager>.Instance.GameMode.PlayerEntitySpawned(session);
    // The client gets its bed and stake flags on every spawn, which drive its bed hint.
    this.SetHasBedSpawn(identity, this.HasBedSpawn(identity));
    this.InvalidateStakeAuth(identity);
    Oxide.Core.Interface.CallHook("OnPlayerSpawned", (new object[2] { session, session.WorldPlayerEntity.Transform.position }));

    return session.WorldPlayerEntity;
  }

  /// <summary>
  /// Called when a player selects a spawn option. Passes the choice on to the game mode.
  /// </summary>
  [uLink.RPC]
  public void RPCSpawnOption(int index, uLink.NetworkMessageInfo info)
  {
        // Throws if the sender has no identity or its game mode lacks a session.
        PlayerIdentity identity = Singleton<GameManager>.Instance.GetIdentity(info.sender);
    Singleton<GameManager>.Instance.GameMode.SpawnOptionSelected(index, identity.ConnectedSession);
  }

  /// <summary>
  /// get a readonly enumerator of all current spawn points
  /// </summary>
  public HashSet<ISpawnPoint>.Enumerator GetSpawnEnumerator()
  {
    // A struct enumerator over the live set; changing the set while using it makes MoveNext throw.
    return this._spawnPoints.GetEnumerator();
  }

  /// <summary>
  /// Send the RPC that a player has a bed.
  /// </summary>
  public void SetHasBedSpawn(PlayerIdentity identity, bool hasSpawn)
  {
    // Nothing is sent to identities without a connected session.
    if (identity.ConnectedSession == null)
      return;

    this.RPC("RPCSetHasBedSpawn", identity.ConnectedSession.Player, new object[1]
    {
      hasSpawn
    });
  }

  /// <summary>
  /// Send RPC Player has stake auth
  /// </summary>
  private void SetHasStakeAuth(PlayerIdentity identity, bool hasAuth)
  {
    if (identity.ConnectedSession == null)
      return;

    this.RPC("RPCSetHasStakeAuth", identity.ConnectedSession.Player, new object[1]
    {
      hasAuth
    });
  }

  /// <summary>
  /// iterate over bed spawn instances and see if a player can spawn on them
  /// </summary>

  private bool HasBedSpawn( PlayerIdentity identity )
    {
    var bedEnumerator = RefTrackedBehavior<BedMachineServer>.GetEnumerator();
    while (bedEnumerator.MoveNext())
      if (bedEnumerator.Current.Value.CanSpawnPlayer(identity))
        return true;
    return false;
  }

  private bool HasStakeAuth(PlayerIdentity identity)
  {
    var stakeEnumerator = RefTrackedBehavior<OwnershipStakeServer>.GetEnumerator();
    while (stakeEnumerator.MoveNext())
      if (stakeEnumerator.Current.Value.IsDoorAuthorized(identity, false))
        return true;
    return false;
  }

  public void InvalidateStakeAuth(PlayerIdentity identity)
  {
    SetHasStakeAuth(identity, this.HasStakeAuth(identity));
  }

  [ContextMenu("force invalidate all stake")]
  public void InvalidateAllStakeAuth()
  {
    // Sends a fresh stake flag for every known identity, and only the connected ones get an RPC.
    foreach (var idMap in Singleton<GameManager>.Instance.GetIdentifierMap())
    {
      InvalidateStakeAuth(idMap.Value);
    }
  }

}
