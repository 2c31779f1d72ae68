/*
 * Client side of spawning: asks the server for a player entity and opens the spawn window the
 * server requests, filling it from the sent stream. When the server reports the entity spawned, it
 * closes that window and runs the spawned callbacks. Bed and stake flags from the server together
 * decide whether the bed hint shows. RespawnTime is static and goes to zero on each game reset.
 */
using System.Collections.Generic;
using UnityEngine;
using uLink;

/// <summary>
/// Client accepts spawn window and spawn requests.
/// </summary>
public class PlayerSpawnManagerClient : Singleton<PlayerSpawnManagerClient>
{
  public static float RespawnTime;
  public bool HasBedSpawn;
  public bool HasStakeAuth;

  public override void Awake()
  {
    base.Awake();
    Singleton<GameManager>.Instance.OnGameReset += new System.Action(this.OnGameReset);
  }

  private void OnGameReset()
  {
    PlayerSpawnManagerClient.RespawnTime = 0.0f;
  }

  /// <summary>
  /// Request entity spawn
  /// </summary>
  public void RequestPlayerEntitySpawn()
  {
    if (uLink.Network.isServer)
      return;
    // The server handles this in PlayerSpawnManager.RPCSpawnPlayerEntity, which picks a random
    // player spawn point.
    this.RPC("RPCSpawnPlayerEntity", uLink.RPCMode.Server);
  }

  /// <summary>
  /// from this.OpenSpawnWindow in a server
  /// </summary>
  [uLink.RPC]
  public void RPCOpenSpawnWindow(uLink.BitStream stream)
  {
    //the selected game mode must use spawn windows
    IUsesSpawnWindow config = Singleton<GameManager>.Instance.GameMode.GetConfiguration() as IUsesSpawnWindow;
    // A game mode whose configuration lacks IUsesSpawnWindow gets only a log line and no window.
    if (config == null)
    {
      Debug.Log("Spawn window not found in config");
    }
    else
    {
      //window manager
      GameObject window = WindowManager.ResolveWindowFromPrefab(config.GetSpawnWindow().gameObject);
      //unknown game mode type?
      if ((Object)window == (Object)null)
      {
        Debug.LogWarning("Couldn't find designated spawn window in window manager, finding default");
        window = WindowManager.GetWindow<SpawnWindowSurvival>(false).gameObject;
      }

      SpawnWindowBase comp = window.GetComponent<SpawnWindowBase>();

      //show window
      comp.Open();

      //read from bitstream
      comp.ReadFromServerStream(stream);
    }
    
  }

  [uLink.RPC]
  public void OnPlayerEntitySpawn()
  {
    if (uLink.Network.isServer)
      return;

    SpawnWindowBase window = WindowManager.GetWindow<SpawnWindowBase>(false);
    PlayerMeshSetup customisation;
    // With no spawn window found, customisation falls back to base mesh 0 with beard and hair
    // index -1.
    if ((Object)window != (Object)null)
    {
      window.Close();
    }
    else
    {
      Debug.LogError("missing spawn window, setting default customisation options");
      PlayerMeshSetup meshSetup = new PlayerMeshSetup();
      meshSetup.BaseMeshIndex = 0;
      meshSetup.BeardIndex = -1;
      meshSetup.HairIndex = -1;
      customisation = meshSetup;
      Singleton<GameManager>.Instance.FocusedPlayerReferenceCache.PlayerCustomisationManager.SetConfig(customisation);
    }

    List<IPlayerSpawnedCallback> callbacks = Singleton<GameManager>.Instance.OnPlayerSpawned;
    // Null entries are removed in place, and stepping the index back keeps the shifted element
    // from being skipped; callbacks get a null session here.
    for (int index = 0; index < callbacks.Count; ++index)
    {
      IPlayerSpawnedCallback x = callbacks[index];
      if (x != null)
      {
        x.OnPlayerSpawned(null);
      }
      else
      {
        callbacks.RemoveAt(index);
        --index;
      }
    }
    Singleton<GameManager>.Instance.FocusedPlayerReferenceCache.PlayerCustomisationManager.OnSpawn();
  }

  [uLink.RPC]
  public void RPCUpdateRespawnTime( float time )
  {
    PlayerSpawnManagerClient.RespawnTime = time;
    Singleton<UICountdownTimer>.Instance.SetData("UI/Respawning In", time);
  }

  [uLink.RPC]
  public void RPCSetHasBedSpawn(bool hasSpawn)
  {
    this.HasBedSpawn = hasSpawn;
    this.InvalidateBedHint();
  }

  [uLink.RPC]
  public void RPCSetHasStakeAuth(bool hasAuth)
  {
    this.HasStakeAuth = hasAuth;
    this.InvalidateBedHint();
  }

  private void InvalidateBedHint()
  {
    // The hint shows only with stake auth and no bed: auth true and bed false show it, both true
    // hide it.
    bool visible = this.HasStakeAuth && !this.HasBedSpawn;
    Singleton<BedHintPanel>.Instance.SetVisibility(visible);
  }
}
