using System.Collections;
using UnityEngine;
using uLink;

/// <summary>
/// Keeps one shared time of day for server and clients, derived from the server's network clock, a
/// start offset and the day and night lengths.
/// </summary>
public class TimeManager : Singleton<TimeManager>
{
    private GameTime _currentGameTime;

    private bool _hasCache;

    private double _serverStartRealTime;

    public UnityEngine.Events.UnityEvent OnTimeParametersUpdated;

    public GameTime ServerStartGameTime;

    public bool SyncEnabled = true;

    public bool UpdateClientTime;

    // the level's start time (stored as a day fraction) expressed in seconds
    // assumes a day length of 24 hours
    private float _initialTimeOffset
    {
        get
        {
            return LevelSingleton<LevelRootRegister>.LevelInstance.SkyboxParameters.StartTime * 24f * 60f * 60f;
        }
        set
        {
            LevelSingleton<LevelRootRegister>.LevelInstance.SkyboxParameters.StartTime = value / 60f / 60f / 24f;
        }
    }

    /// <summary>
    /// Maps real hour (0-24) to displayed hour; linear until UpdateBiasCurve reshapes it for the
    /// current day/night ratio.
    /// </summary>
    private AnimationCurve _biasedTimeCurve = AnimationCurve.Linear(0f, 0f, 24f, 24f);

    public override void Awake()
    {
        // register this.OnGameStateChange to GameManager.OnGameStateChange
        base.Awake();
        // Subscribes to game state changes so hosting starts the heartbeat and a ready client asks
        // for a sync.
        Singleton<GameManager>.Instance.OnGameStateChange = (GameManager.GameStateChangeEvent)System.Delegate.Combine(Singleton<GameManager>.Instance.OnGameStateChange, new GameManager.GameStateChangeEvent(OnGameStateChange));

        // Any change to the time parameters rebuilds the bias curve before the curve is next read.
        OnTimeParametersUpdated.AddListener(new UnityEngine.Events.UnityAction(UpdateBiasCurve));
    }

    private IEnumerator Heartbeat()
    {
        // One cached waiter is reused on every loop iteration.
        WaitForSeconds waiter = new WaitForSeconds(300f); // every 5 mins
        while (true)
        {
            yield return waiter;

            // if this is the server and gamestate is hosting, this is a heartbeat for client clocks
            if (uLink.Network.isServer && Singleton<GameManager>.Instance.GameState == EGameState.Hosting)
            {
                // this sends the serverStartRealTime, the initial time offset, day length and night length to all clients
                RPC("RPCUpdateClientClock", uLink.RPCMode.Others, _serverStartRealTime, InitialTimeOffset, DayLength, NightLength);
            }
        }
    }

    public void UpdateBiasCurve()
    {
        UpdateBiasCurve(ref _biasedTimeCurve, DayLength, NightLength);
    }

    public float ApplyTimeBias(float dayPercent)
    {
        // multiply day percent by 24 to get time of day (between 0 and 24)
        // evaluate the bias curve at that hour
        return _biasedTimeCurve.Evaluate(dayPercent * 24f);
    }

    public float GetDayPercentage()
    {
        // if not currently in a level, return 0
        if (LevelSingleton<LevelRootRegister>.LevelInstance == null)
        {
            return 0f;
        }

        // get the current game time
        return GetCurrentGameTime().DayPercentage;
    }

    // argument time is a day percentage
    // function is used by the day select time UI
    public void SetTime(float time)
    {

        int secondsInDay = 3600 * 24;
        // Read from the cache, so this is this frame's time, not a fresh network sample.
        float dayPercent = Singleton<TimeManager>.Instance.GetCurrentGameTime().DayPercentage; // current day percent (0 -> 1, where 1 represents 23:59) 
        float offset = Singleton<TimeManager>.Instance.InitialTimeOffset;

        // update the initial time offset
        // difference of 'time' from dayPercent, times 86400 to get how far (in seconds) dayPercent is from 'time'
        // plus the current 'offset'
        float newOffset = (time - dayPercent) * secondsInDay + offset;

        InitialTimeOffset = newOffset;
        // Forces the next read to recompute with the new offset instead of returning this frame's
        // cached value.
        _hasCache = false;
    }

    public float DayLength
        // expected in minutes
        {
        get
        {
            // Returns 0 outside a level; NightLength has no such check and needs a loaded level.
            return LevelSingleton<LevelRootRegister>.LevelInstance == null ? 0f : LevelSingleton<LevelRootRegister>.LevelInstance.SkyboxParameters.DayLength;
        }
        set
        {
            // Skipping near-equal values avoids re-broadcasting the same parameters to clients.
            if (Mathf.Approximately(LevelSingleton<LevelRootRegister>.LevelInstance.SkyboxParameters.DayLength, value))
            {
                return;
            }
            LevelSingleton<LevelRootRegister>.LevelInstance.SkyboxParameters.DayLength = value;
            InvalidateTimeParamters();
        }
    }

    public float NightLength
        // expected in minutes
        {
        get
        {
            return LevelSingleton<LevelRootRegister>.LevelInstance.SkyboxParameters.NightLength;
        }
        set
        {
            if (Mathf.Approximately(LevelSingleton<LevelRootRegister>.LevelInstance.SkyboxParameters.NightLength, value))
            {
                return;
            }
            LevelSingleton<LevelRootRegister>.LevelInstance.SkyboxParameters.NightLength = value;
            InvalidateTimeParamters();
        }
    }

    // TimeScale is the seconds in a day divided by the combined length of day and night in minutes
    public float TimeScale
    {
        get
        {
            // Game seconds per real minute of the cycle. Example: 20 min day plus 10 min night
            // gives 86400 / 30 = 2880.
            return 86400f / (DayLength + NightLength);
        }
    }

    public float DayLengthInRealMinutes
    {
        get
        {
            // Inverse of TimeScale, giving the full cycle length; with the numbers above, 1 / 2880
            // * 1440 = 0.5.
            return 1f / TimeScale * 60f * 24f;
        }
    }

    public float InitialTimeOffset
    {
        get
        {
            return _initialTimeOffset;
        }
        set
        {
            // Only a real change rebuilds the start time and broadcasts, so repeated sync messages
            // with the same offset cost nothing.
            if (!Mathf.Approximately(_initialTimeOffset, value))
            {
                _initialTimeOffset = value;
                ServerStartGameTime = new GameTime(_initialTimeOffset);
                UpdateClientTime = true;
                InvalidateTimeParamters();
            }
        }
    }

    // get the current 'biased' time
    public float GetBiasedTime()
    {
        return LevelSingleton<LevelRootRegister>.LevelInstance == null ? 0f : _biasedTimeCurve.Evaluate(GetCurrentGameTime().DayPercentage * 24f);
    }

    public bool GetIsDay()
    {
        // pretty self explanatory
        return Mathfx.Between(GetBiasedTime(), 6f, 18f);
    }

    public GameTime GetCurrentGameTime()
    {
        // check if has cache and evaulate it (as below)
        if (!_hasCache)
        {
            _currentGameTime = GetGameTimeFromOffset();
        }
        // Cache holds until LateUpdate clears it, so every caller in one frame sees the same time.
        _hasCache = true;
        return _currentGameTime;
    }

    public static void UpdateBiasCurve(ref AnimationCurve curve, float dayLengthInMinutes, float nightLengthInMinutes)
    {
        // portion of the full cycle (day + night) that is daytime
        // this will be a value between 0 and 1
        float relativeDayLength = dayLengthInMinutes / (dayLengthInMinutes + nightLengthInMinutes);

        // dawnTime is the hour before 12:00 at which the day starts
        float dawnTime = 12f - relativeDayLength / 2f * 24f;
        // duskTime is the hour after 12:00 at which the day ends
        float duskTime = 12f + relativeDayLength / 2f * 24f;

        // keep 0 and 24 fixed, map dawnTime to 6:00 and duskTime to 18:00
        // so the biased day lasts from 6 to 18 regardless of the day/night ratio

        Keyframe[] keys = new Keyframe[]
        {
                new Keyframe(0f, 0f),
                new Keyframe(dawnTime, 6f),
                new Keyframe(duskTime, 18f),
                new Keyframe(24f, 24f)
        };
        // Keys are assigned before the wrap modes so the tangent smoothing below works on the new
        // keys.
        curve.keys = keys;

        curve.preWrapMode = WrapMode.Clamp;
        curve.postWrapMode = WrapMode.Clamp;

        // this updates the tangents for the keyframes (tangents determine curvature between keys since we are using a 4 key curve instead of a linear curve)
        AnimationCurveUtility.CalculateLinearTangents(keys);

        // Only the inner dawn and dusk keys are smoothed; the 0 and 24 endpoints stay as they are.
        for (int i = 1; i < keys.Length - 1; i++)
        {
            curve.SmoothTangents(i, 0f);
        }
        curve.keys = keys;

        // Loop mode lets hours past 24 wrap back into the cycle.
        curve.preWrapMode = WrapMode.Loop;
        curve.postWrapMode = WrapMode.Loop;
    }

    // if the server gamestate changes to hosting, push the time parameters and start the heartbeat
    // if the client gamestate is clientready then send an rpc to request syncing the time
    private void OnGameStateChange(EGameState oldState, EGameState newState)
    {

        if (newState == EGameState.Hosting)
        {
            // start from the level's time, push the time parameters, then start the heartbeat coroutine
            ServerStartGameTime = new GameTime(InitialTimeOffset);
            InvalidateTimeParamters();
            // Started only on entering Hosting; the loop never stops on its own.
            base.StartCoroutine(Heartbeat());
        }
        else if (newState == EGameState.ClientReady)
        {
            // start from the level's time, then send request to server for clock values
            ServerStartGameTime = new GameTime(InitialTimeOffset);
            RPC("RPCClientRequestSync", uLink.RPCMode.Server);
        }

    }

    public void InvalidateTimeParamters()
    {
        // call the time parameters updated event
        OnTimeParametersUpdated.Invoke();

        // if this runs on the server, send an RPC to update the time params to all clients
        if (uLink.Network.isServer)
        {
            // remove and then send rpc call to remote procedure call update client clock
            RemoveRPCsByName("RPCUpdateClientClock");
            RPC("RPCUpdateClientClock", uLink.RPCMode.OthersBuffered, _serverStartRealTime, InitialTimeOffset, DayLength, NightLength);
        }
    }

    public void SeedTime(double time)
    {
        // sets the server start time to the current server network time, and flags to update the client's time
        _serverStartRealTime = uLink.NetworkTime.serverTime;
        UpdateClientTime = true;
    }

    // invalidate the cached game time every frame
    private void LateUpdate()
    {
        // LateUpdate runs after every Update, so the cache lives for at most one frame.
        _hasCache = false;
    }

    // server and client use to get the time
    public GameTime GetGameTimeFromOffset()
    {
        // difference between current time and last known server start time
        double timeSinceServerStart = uLink.NetworkTime.serverTime - _serverStartRealTime;

        // scale the time progression by the day-night ratio
        timeSinceServerStart *= TimeScale;

        // add time progression since start to the server start game time
        return ServerStartGameTime + new GameTime(timeSinceServerStart);
    }

    // the server sends real time updates to all connected clients
    [uLink.RPC]
    private void RPCUpdateClientClock(double serverStart, float initialTimeOffset, float dayLength, float nightLength, uLink.NetworkMessageInfo info)
    {
        // The server is the source of these values and ignores its own broadcast.
        if (uLink.Network.isServer)
        {
            return;
        }

        // While paused, updates are dropped rather than queued; ResumeSync asks for a fresh copy.
        if (!SyncEnabled)
        {
            return;
        }
        EGameState gameState = Singleton<GameManager>.Instance.GameState;
        if (gameState != EGameState.ClientPlaying && gameState != EGameState.ClientReady)
        {
            return;
        }
        _serverStartRealTime = serverStart;
        InitialTimeOffset = initialTimeOffset;
        DayLength = dayLength;
        NightLength = nightLength;
        // Raises the parameters event again even if no setter saw a change.
        InvalidateTimeParamters();
    }

    // server sends its time info to the requesting client
    [uLink.RPC]
    private void RPCClientRequestSync(uLink.NetworkMessageInfo info)
    {
        if (uLink.Network.isServer)
        {
            // Replies only to the asking client, not buffered, unlike the broadcast version.
            RPC("RPCUpdateClientClock", info.sender, _serverStartRealTime, InitialTimeOffset, DayLength, NightLength);
        }
    }

    public void PauseSync()
    {
        SyncEnabled = false;
    }

    public void ResumeSync()
    {
        SyncEnabled = true;
        // client requests the time from the server
        RPC("RPCClientRequestSync", uLink.RPCMode.Server);
    }
}
