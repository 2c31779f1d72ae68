/*
 * Drives a time-of-day skybox from the biomes around the focused player. Each frame, Update sets
 * the sky time from TimeManager and pushes directional light values into global shader vectors.
 * Update also forces a biome refresh while the player is inside an affecting weather system. A
 * coroutine started in Awake, and restarted when the object comes back after Hosting, calls
 * UpdateBiomeSettings once per frame. That method recomputes only when the camera has moved or the
 * biome data has been invalidated. It then clears the sky stack, stacks weighted settings from a
 * 2x2 block of grid cells, and finalises the frame.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[Serializable]
[SDKScript]
public class SkyboxParameters
{
    public float        Latitude;
    public float        Longitude;
    public float        DayLength       = 900f;
    public float        NightLength     = 420f;
    [Range(0f, 1f)]
    public float        StartTime       = .5f;
    
    public bool         FreezeTime;
}

public class SkyboxManager : Singleton<SkyboxManager>
{
    public TOD_Sky TimeOfDay;

    ISkybox Skybox
    {
        get { return TimeOfDay; }
    }

    /// <summary>
    /// Shared scratch buffer that FillGenerateBiomeData refills for each interpolation point before
    /// ApplyCurrentStack reads its Result, so the two calls must stay paired inside the loop.
    /// </summary>
    BiomeCellData _currentPlayerCellData = null;

    Light _directionalLight;

    IBiomeAffectedObject _player;
    
    ISkybox                 _skybox;
    SkyboxSettings          _defaultTODSettings;

    /// <summary>
    /// Cell centres used by the latest refresh; they are kept between frames so OnDrawGizmos can
    /// draw them.
    /// </summary>
    readonly List<Vector2> _interpolationPoints = new List<Vector2>();

    /// <summary>
    /// Compared against a squared distance, so the camera must move at least 1 unit before a
    /// refresh happens.
    /// </summary>
    const float UpdateTolerance = 1f;
    /// <summary>
    /// Set to infinity elsewhere to force the next refresh, because any position minus infinity
    /// gives an infinite squared distance, which never passes the tolerance check.
    /// </summary>
    Vector3 _lastUpdatePosition;
    float   _lastUpdateTime;

    public override void Awake()
    {
        base.Awake();

        // Created once here and reused for every interpolation point to avoid per-frame
        // allocations.
        _currentPlayerCellData = new BiomeCellData();

        Shader.SetGlobalFloat("_JalvavoTerrainBillboardDistance", 100f);

        if(GameManager.HasInstance())
        {
            GameManager.Instance.OnGameStateChange += OnGameStateChange;
        }

        // Runs one refresh immediately instead of waiting for the first coroutine tick.
        ForceSetSkybox();

        StartCoroutine( UpdateStack() );
    }

    void ForceSetSkybox()
    {
        _lastUpdatePosition = Vector3.one * float.PositiveInfinity;
        
        Shader.EnableKeyword("TIME_OF_DAY");
        UpdateBiomeSettings();

        // The sky is pushed out immediately only when the client is ready; in other states the
        // normal per-frame path applies it later.
        if( GameManager.Instance.GameState == EGameState.ClientReady )
        {
            Skybox.ForceUpdate();
        }
    }

    void OnGameStateChange(EGameState oldState, EGameState newState)
    {
        // Hosting hides the sky. Deactivating the object also stops its coroutines, so the update
        // loop has to be restarted when the object is reactivated below.
        if( newState == EGameState.Hosting )
        {
            gameObject.SetActive(false);
        }
        else if( !gameObject.activeSelf )
        {
            gameObject.SetActive(true);

            // A coroutine cannot be started on an object that is still inactive through a parent,
            // so the restart is skipped in that case.
            if( gameObject.activeInHierarchy )
            {
                StartCoroutine( UpdateStack() );
            }
        }
    }

    void Update()
    {
        TimeOfDay.gameObject.SetActive(true);

        // Called for its side effect of re-resolving a missing or destroyed cached player.
        GetCurrentPlayer();

        if( LevelRootRegister.LevelInstance == null) return;

        if( TimeManager.HasInstance() )
        {
            // Maps the biased time onto the sky's 0–1 day fraction; for example, 18 becomes 0.75.
            Skybox.SetTime(TimeManager.Instance.GetBiasedTime() / 24f);
        }

        if(_player != null)
        {
            var e = WeatherSystem.GetEnumerator();
            while( e.MoveNext() )
            {
                if( e.Current.Value.IsAffecting( _player.GetPosition() ) )
                {
                    DebugHelper.Dump("In Weather System", 3132132, DebugLoggingLevel.High);
                    // Invalidating the last position makes the next UpdateBiomeSettings pass skip
                    // its movement check, so biomes are re-blended every frame while weather is
                    // active.
                    _lastUpdatePosition = Vector3.one * float.PositiveInfinity;
                    break;
                }
            }
        }

        if(_directionalLight == null)
        {
            // The light is looked up lazily, so the shader globals start being set on the frame
            // after it is found.
            _directionalLight = TimeOfDay.Components.Light.GetComponent<Light>();
        }
        else
        {   
            Shader.SetGlobalVector("_CustomBillboardLightColor",    (Vector4)(_directionalLight.color * _directionalLight.intensity));
            Shader.SetGlobalVector("_CustomBillboardLightPosition", _directionalLight.transform.position);
            Shader.SetGlobalVector("_CustomBillboardLightUp",       _directionalLight.transform.up);
            Shader.SetGlobalVector("_CustomBillboardLightRight",    _directionalLight.transform.right);
            Shader.SetGlobalVector("_CustomBillboardLightForward",  _directionalLight.transform.forward);
        }
    }
        
    IEnumerator UpdateStack()
    {
        while(true)
        {
            // Yields before working, so the first pass from the coroutine runs one frame after it
            // starts.
            yield return null;

            try
            {
                // The catch keeps the loop alive, because an uncaught exception would end the
                // coroutine and stop all later updates.
                UpdateBiomeSettings();
            }

            catch(Exception e)
            {
                Debug.LogError("Exception in SkyboxManager.UpdateBiomeSettings()");
                Debug.LogException(e);
            }
        }
    }

    void UpdateBiomeSettings()
    {
        if (LevelRootRegister.LevelInstance == null ||
            WorldCamera.HasInstance() == false ||
            GameManager.HasInstance() == false ||
            (GameManager.Instance.GameState != EGameState.ClientPlaying && GameManager.Instance.GameState != EGameState.ClientReady) ||
            Skybox == null)
        {
            return;
        }

        var pos = WorldCamera.Instance.transform.position;
        
        // Skips the refresh unless BiomeManager was invalidated after the last refresh or the
        // camera moved far enough. The movement check uses the camera position, while the
        // weighting below uses the player position.
        if(!(BiomeManager.LevelInstance != null  && BiomeManager.LevelInstance.LastInvalidationTime > _lastUpdateTime) &&
            (pos - _lastUpdatePosition).sqrMagnitude < UpdateTolerance)
        {
            return;
        }

        _lastUpdateTime     = Time.time;
        _lastUpdatePosition = pos;

        Skybox.ClearStack();

        var currentPlayer = GetCurrentPlayer();

        // Equals(null) catches a destroyed Unity object held through the interface, which the
        // plain null check misses.
        if( currentPlayer == null || currentPlayer.Equals(null) || BiomeManager.LevelInstance == null || BiomeManager.LevelInstance.IsValid() == false)
        {
            Skybox.Stack(DefaultTodSettings, 1f);
            Skybox.FinaliseForFrame();
            return;
        }

        var biomeManager = BiomeManager.LevelInstance;
        
        // Cell size in world units, after applying the grid scale.
        var gridSize = biomeManager.Data.GridSize * biomeManager.GridScale;
        var playerPosition  = currentPlayer.GetPosition();

        // Position within the current cell along each axis, taken from the absolute coordinate.
        var playerPosXAbs   = Mathf.Abs(playerPosition.x) % gridSize;
        var playerPosZAbs   = Mathf.Abs(playerPosition.z) % gridSize;

        var xDirection = Mathf.Sign(playerPosition.x);
        // Chooses the neighbour on the side the player is closer to. With gridSize 10 and x = 23,
        // the remainder 3 is below 5, so the sign flips to -1 and the neighbour is on -x. With x =
        // 27, the remainder is 7 and the neighbour stays on +x.
        if(playerPosXAbs < gridSize / 2f)
        {
            xDirection *= -1f;
        }

        var zDirection = Mathf.Sign(playerPosition.z);
        if(playerPosZAbs < gridSize / 2f)
        {
            zDirection *= -1f;
        }

        Vector2 horzDirection = new Vector2(gridSize, 0f) * xDirection;
        Vector2 vertDirection = new Vector2(0f, gridSize) * zDirection;

        _interpolationPoints.Clear();

        // The centre plus the x, z and diagonal neighbours form the 2x2 block that surrounds the
        // player. The Vector2's y component holds world z.
        Vector2 centerCell = biomeManager.GridManager.GetCellCenter(playerPosition);
        _interpolationPoints.Add(centerCell);
        _interpolationPoints.Add(centerCell + horzDirection);
        _interpolationPoints.Add(centerCell + vertDirection);
        _interpolationPoints.Add(centerCell + horzDirection + vertDirection);

        float cellArea = gridSize * gridSize;

        float totalStrength = 0f;
        for(int i = 0; i < _interpolationPoints.Count; i++)
        {
            Vector2 interpolationPoint = _interpolationPoints[i];

            // These are bilinear weights: each point's weight is its overlap area divided by the
            // cell area. With gridSize 10, a player 2 units off the centre in x and 3 in z gives
            // 8*7/100 = 0.56 for the centre cell. The other three cells get 0.14, 0.24 and 0.06,
            // so the four weights sum to 1.
            float xDiffAmount = gridSize - Mathf.Abs(playerPosition.x - interpolationPoint.x);
            float zDiffAmount = gridSize - Mathf.Abs(playerPosition.z - interpolationPoint.y);

            float pointArea = xDiffAmount * zDiffAmount;

            float cellStrength = pointArea / cellArea;
            totalStrength += cellStrength;

            biomeManager.FillGenerateBiomeData(interpolationPoint, _currentPlayerCellData);

            ApplyCurrentStack(cellStrength);
        }

        // Falls back to the defaults when no biome in the block contributed any settings.
        if ( Skybox.StackCount == 0)
        {
            Skybox.Stack(DefaultTodSettings, 1f);
        }

        Skybox.FinaliseForFrame();
    }

    /// <summary>
    /// Stacks each biome's sky settings and modifiers from the buffer, scaled by its blend value
    /// times the cell weight. A biome with no settings of its own contributes the defaults, except
    /// in Overlay mode, where it contributes only its modifiers.
    /// </summary>
    void ApplyCurrentStack( float cellStrength)
    {
        var dictEnumerator = _currentPlayerCellData.Result.GetEnumerator();
        
        while( dictEnumerator.MoveNext() )
        {
            var biome = dictEnumerator.Current.Key;
            var data = dictEnumerator.Current.Value;

            var tod = biome.GetComponent<ISkyboxSettings>(false);

            if(tod == null && data.BlendMode != HurtBiomeGridMapping.EBiomeBlendMode.Overlay)
            {
                tod = DefaultTodSettings;
            }

            if(tod != null)
            {
                Skybox.Stack(tod, data.Value * cellStrength);
            }

            var modifers = biome.GetComponents<ISkyboxModifier>();

            if (modifers != null)
            {
                for (int i = 0; i < modifers.Count; i++)
                {
                    var modifier = modifers[i];
                    if (modifier != null)
                    {
                        Skybox.AddModifier(modifier, data.Value * cellStrength);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Re-resolves the player from GameManager's focused player whenever the cached reference is
    /// null or destroyed; otherwise the cached reference is returned.
    /// </summary>
    IBiomeAffectedObject GetCurrentPlayer()
    {
        
        if( _player == null || _player.Equals(null))
        {
            if(GameManager.HasInstance())
            {
                _player = GameManager.Instance.FocusedPlayer.GetComponentByInterface<IBiomeAffectedObject>();
            }
        }

        return _player;
    }

    public void OnDrawGizmos()
    {
        foreach( var p in _interpolationPoints)
        {
           Gizmos.DrawSphere(p.x0z(0f), 2f); 
        }
    }

    /// <summary>
    /// Created lazily on first use and reused from then on.
    /// </summary>
    public ISkyboxSettings DefaultTodSettings
    {
        get
        {
            if( _defaultTODSettings == null )
            {
                _defaultTODSettings = new SkyboxSettings();
            }

            return _defaultTODSettings;
        }
    }

    public void ForceUpdate()
    {
        Skybox.ForceUpdate();
    }
}
