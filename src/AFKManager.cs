/*
 * Kicks non-admin players who stay idle longer than the server config's AfkKickTime, warning each
 * of them once when fewer than WarningTime seconds remain. Awake registers with GameManager's
 * spawn and disconnect callback lists and starts a coroutine that wakes every 10 seconds. Spawn
 * adds the session and maps it to the player's MemoryObjectPlayer, and disconnect removes both
 * entries, so the coroutine only checks players currently in the game. Idle time is measured from
 * the memory object's GetLastUpdateTime against Time.time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using uLink;

public class AFKManager : Singleton<AFKManager>, IPlayerSpawnedCallback, IPlayerDisconnectedCallback
{
    //tunable variables
    public float WarningTime = 30f;

    /// <summary>
    /// Session to MemoryObjectPlayer map that CheckAfk reads last update times from; a session with
    /// no entry or a null entry is logged and skipped on every pass.
    /// </summary>
    private Dictionary<PlayerSession, MemoryObjectPlayer> _playerMemoryObjects;
    /// <summary>
    /// Memory objects already warned in the current countdown; it stops the warning from being sent
    /// again on every 10-second pass.
    /// </summary>
    private HashSet<MemoryObjectPlayer> _warnedPlayers;
    private HashSet<PlayerSession> _trackedSessions;
    private GameManager _manager;

    
    public override void Awake()
    {
        base.Awake();
        _manager = Singleton<GameManager>.Instance;
        _warnedPlayers = new HashSet<MemoryObjectPlayer>();
        _trackedSessions = new HashSet<PlayerSession>();
        _playerMemoryObjects = new Dictionary<PlayerSession, MemoryObjectPlayer>();
        Singleton<GameManager>.Instance.OnPlayerSpawned.Add(this);
        Singleton<GameManager>.Instance.OnPlayerDisconnected.Add(this);
        StartCoroutine(CheckAfk());
    }

    public void OnPlayerSpawned(PlayerSession session)
    {
        MemoryObjectPlayer memoryPlayer = session.WorldPlayerEntity.GetComponent<MemoryObjectPlayer>();
        // On failure this only logs: the session is still tracked and mapped to null, so CheckAfk
        // logs a mapping error for it each pass and never warns or kicks it.
        if (memoryPlayer == null || memoryPlayer.Equals(null))
        {
            Debug.LogError("Failed to get memory object on player!", session.WorldPlayerEntity);
        }
        _trackedSessions.Add(session);
        // A repeat spawn for the same session replaces the mapping with the memory object on the
        // new world entity.
        if (_playerMemoryObjects.ContainsKey(session))
        {
            Debug.LogWarning($"Duplicate PlayerSession {session.SteamId} in _playerMemoryObjects, using existing entry");
            _playerMemoryObjects[session] = memoryPlayer;
        }
        else
        {
            _playerMemoryObjects.Add(session, memoryPlayer);    
        }
        
    }
    public void OnPlayerDisconnect(PlayerSession session)
    {
        if (session == null)
        {
            return;
        }
        // Removing the session from both collections stops CheckAfk from checking it on later
        // passes.
        _trackedSessions.Remove(session);
        _playerMemoryObjects.Remove(session);
        if (session.WorldPlayerEntity == null)
        {
            return;
        }
        MemoryObjectPlayer memoryPlayer = session.WorldPlayerEntity.GetComponent<MemoryObjectPlayer>();
        if (memoryPlayer == null || memoryPlayer.Equals(null))
        {
            Debug.LogError("Failed to get memory object on player!", session.WorldPlayerEntity.gameObject);
        }
    }

    IEnumerator CheckAfk()
    {
        // One WaitForSeconds is created and reused for every 10-second pause.
        var waiter = new WaitForSeconds(10);
        while (true)
        {
            //cache the current time so we don't call it 100 bajillion times when we have 200 players
            float currentTime = Time.time;
            foreach (PlayerSession session in _trackedSessions)
            {
                if (session == null || session.Equals(null))
                {
                    Debug.LogError("Session was null! ");
                    continue;
                }
                if (session.IsAdmin)
                    continue;
                
                MemoryObjectPlayer mem;
                if (!_playerMemoryObjects.TryGetValue(session, out mem) || mem == null)
                {
                    Debug.LogError("Failed to get memory object mapping for session! " + session.Identity.Name);
                    continue;
                }
                var lastUpdateTime = mem.GetLastUpdateTime();
                // Seconds left before the kick; for example, last update 100, AfkKickTime 300 and
                // current time 380 give 20, which is under the default WarningTime of 30, so a
                // warning goes out.
                float time = lastUpdateTime + _manager.ServerConfig.AfkKickTime - currentTime;
                //Send the warning.
                if (time < WarningTime)
                {
                    if (!_warnedPlayers.Contains(mem))
                    {
                        _warnedPlayers.Add(mem);
                        Singleton<AlertManager>.Instance.ComplexTextNotificationServer(session.Player, "Alerts/AFK/Kicking in X", "30");
                    }
                }
                else
                {
                    // Clearing the flag once the player is back above WarningTime allows a new
                    // warning if they go idle again.
                    _warnedPlayers.Remove(mem);
                }


                //if the time is really out, kick the player.
                if (currentTime > lastUpdateTime + _manager.ServerConfig.AfkKickTime)
                {
                    Singleton<GameManager>.Instance.KickPlayer(session, "AFK");
                }
            }
            yield return waiter;
        }
    }
}
