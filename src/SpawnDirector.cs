/*
 * Drives spawning for a level over a painted grid. Spawn configurations and a level map live in
 * Data, keyed by cells of PainterGridManager, and ClearRect, SetRect and TranslateData edit those
 * tables by area. When the game enters Hosting, Processor initializes Data and then loops forever.
 * Whenever the player activity grid has called Activate, the loop samples active cells in shuffled
 * batches and lets spawn configurations update the matching paint cells, yielding frames to spread
 * the work. Activation and expiry of activity cells are forwarded to every configuration.
 * Registration as an activity consumer happens in OnAfterDeserialize, on the server only.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using uLink;

[SDKScript(Full = true)]
[StripComponentOnClient(DeleteGameObject = true)]
[System.Serializable]
public class SpawnDirector : LevelSingleton<SpawnDirector>, IActivityConsumer, ISerializationCallbackReceiver, IProxyResolutionCallback
{
    /// <summary>
    /// Set by Activate and cleared by Processor at the end of each loop iteration, so IsDone
    /// reports whether a requested pass is still pending.
    /// </summary>
    private bool _isActive;
    /// <summary>
    /// Read only when PainterGridManager is first built; changing it later does not affect an
    /// existing grid.
    /// </summary>
    public float GridScaleMultiplier = 1.0f;

    /// <summary>
    /// Reused across batches to hold the current batch of active cell keys that the crawl indices
    /// point into.
    /// </summary>
    private readonly List<int> _activityGridRandomBuffer = new List<int>();

    private GridManagerInt __painterGridManager;
    /// <summary>
    /// Built lazily on first access with 60 and GridScaleMultiplier. Every cell id stored in Data
    /// and every position-to-cell lookup in this class goes through this grid.
    /// </summary>
    public GridManagerInt PainterGridManager
    {
        get
        {
            if (__painterGridManager == null)
            {

                Debug.Log("initializing painter grid with " + 60f + "," + GridScaleMultiplier);
                __painterGridManager = new GridManagerInt(60f, GridScaleMultiplier);
            }

            return __painterGridManager;
        }
    }

    public SpawnDirectorData Data;

    /// <summary>
    /// Removes every cell whose center lies in rect from every spawn configuration, and from the
    /// level map when clearLevel is set. Cells are collected first and removed afterwards, so no
    /// dictionary is modified while it is being enumerated. A null Data makes the call a no-op.
    /// </summary>
    public void ClearRect(Rect rect, bool clearLevel = true)
    {
        if (Data == null)
        {
            return;
        }
        Debug.Log("Cleared spawn rect " + rect);
        DebugHelper.DrawCube(rect.center.x0z(0), rect.size.x0z(0) / 2, Quaternion.identity, Color.blue, 30);
        for (int i = 0; i < Data.Spawns.Count; i++)
        {
            SpawnConfiguration sc = Data.Spawns[i];
            Dictionary<int, float>.Enumerator e = sc.CellSpawnRates.GetEnumerator();
            List<int> cellsToRemove = new List<int>();
            while (e.MoveNext())
            {
                int cell = e.Current.Key;
                Vector2 center = PainterGridManager.GetCellCenter(cell);
                if (rect.Contains(center))
                {
                    cellsToRemove.Add(cell);
                }
            }
            for (int j = 0; j < cellsToRemove.Count; j++)
            {
                sc.CellSpawnRates.RemoveCell(cellsToRemove[j]);
            }
        }

        if (clearLevel)
        {
            List<int> cells = new List<int>();
            foreach (KeyValuePair<int, float> entry in Data.LevelMap)
            {
                if (rect.Contains(PainterGridManager.GetCellCenter(entry.Key)))
                {
                    cells.Add(entry.Key);
                }
            }
            for (int j = 0; j < cells.Count; j++)
            {
                int cell = cells[j];
                Data.LevelMap.RemoveCell(cell);
            }
        }
    }

    /// <summary>
    /// Replaces an area: it clears rect, including the level map, then merges the incoming
    /// configurations. An incoming configuration whose Object matches an existing one has its cell
    /// rates copied in, overwriting the same cells. Otherwise the incoming configuration object
    /// itself is added to Data.Spawns.
    /// </summary>
    public void SetRect(Rect rect, List<SpawnConfiguration> list, SpawnLevelMapping levelMapping)
    {
        ClearRect(rect);
        foreach (SpawnConfiguration element in list)
        {
            SpawnConfiguration existing = Data.Spawns.Find(configuration => configuration.Object == element.Object);
            if (existing == null)
            {
                Data.Spawns.Add(element);
            }
            else
            {
                List<int> incomingCells = null;
                // The incoming keys are snapshotted while holding the rate table's lock, so the
                // copy loop walks a fixed list.
                lock (element.CellSpawnRates)
                {
                    incomingCells = element.CellSpawnRates.GetKeys();
                }
                if (incomingCells != null)
                {
                    for (int i = 0; i < incomingCells.Count; i++)
                    {
                        existing.CellSpawnRates[incomingCells[i]] = element.CellSpawnRates[incomingCells[i]];
                    }
                }
            }
        }
        // Level values overwrite existing entries cell by cell; a null mapping leaves the level
        // map as ClearRect left it.
        if (levelMapping != null)
        {
            foreach (KeyValuePair<int, float> entry in levelMapping)
            {
                Data.LevelMap[entry.Key] = entry.Value;
            }
        }
        Debug.Log("Set spawn rect " + rect);
        DebugHelper.DrawCube(rect.center.x0z(0), rect.size.x0z(0) / 2, Quaternion.identity, Color.blue, 30);
    }

    /// <summary>
    /// Adds one unit of density at the spawn point's paint cell, in the configuration whose Object
    /// matches the point. If no configuration matches, a new one is created with
    /// FastestSpawnRateSeconds of 100.
    /// </summary>
    public void RegisterObjectSpawnPoint(ObjectSpawnPoint point)
    {
        // find spawn config
        SpawnConfiguration sc = null;
        for (int i = 0; i < Data.Spawns.Count; i++)
        {
            SpawnConfiguration configuration = Data.Spawns[i];
            if (point.Object == configuration.Object)
            {
                sc = configuration;
                break;
            }
        }
        if (sc == null)
        {
            sc = CreateNewSpawnConfiguration(100, point.Object);
        }

        Vector3 pos = point.transform.position;
        int cell = PainterGridManager.GetCell(pos);
        CellSpawnRecord cellRecord = sc.GetCell(cell);
        cellRecord.Density++;
    }

    /// <summary>
    /// The director stays inactive until the activity grid calls Activate, and the processor itself
    /// starts only on the Hosting state change.
    /// </summary>
    void Awake()
    {
        _isActive = false;
        GameManager.Instance.OnGameStateChange += OnGameStateChange;
    }

    private void OnGameStateChange(EGameState oldstate, EGameState newstate)
    {
        if(newstate == EGameState.Hosting)
        {
            StartProcessor();
        }
    }

    private void StartProcessor()
    {
        // start the processor
        StartCoroutine(Processor());      
    }

    #region code
    /// <summary>
    /// Coroutine that first steps Data.Initialize one frame at a time, then loops forever, yielding
    /// at least one frame per iteration. Each pass with _isActive set walks all active player cells
    /// in batches the size of the crawl-index buffer, visiting each batch in the buffer's order.
    /// Every visited cell is mapped to a paint cell. The pass ends by clearing _isActive, so each
    /// Activate yields one pass.
    /// </summary>
    public System.Collections.IEnumerator Processor()
    {
        var waiter = new WaitForSeconds(.25f);
        // Without data the coroutine ends, so this director never spawns.
        if (Data == null)
        {
            yield break;
        }

        var e = Data.Initialize();
        while (e.MoveNext())
        {
            yield return null;
        }

        while (true)
        {
            if (_isActive)
            {
                var activeEnumerator = Singleton<PlayerActivityGrid>.Instance.PlayerActivityCells.GetEnumerator();
                _activityGridRandomBuffer.Clear();
                bool finishedEnumeration = false;
                int cellIterator = 0;
                while (!finishedEnumeration)
                {
                    // Each batch fills with up to randomBuffer.Length keys. When the enumerator
                    // runs out, the current batch is still processed and then the pass ends.
                    int[] randomBuffer = SpawnUtilities.GetRandomCrawlIndices();
                    _activityGridRandomBuffer.Clear();
                    for(int i = 0; i < randomBuffer.Length; ++i)
                    {
                        if(activeEnumerator.MoveNext())
                        {
                            _activityGridRandomBuffer.Add(activeEnumerator.Current.Key);
                        }
                        else
                        {
                            finishedEnumeration = true;
                            break;
                        }
                    }
                    for (int i = 0; i < randomBuffer.Length; i++)
                    {
                        int randomIndex = randomBuffer[i];
                        // The last batch may be short: with 3 keys left, an index of 5 is skipped
                        // and only real cells are visited.
                        if(randomIndex >= _activityGridRandomBuffer.Count)
                        {
                            continue;
                        }
                        cellIterator++;
                        int activityCell = _activityGridRandomBuffer[randomIndex];
                        float time = Time.time;
                        // The activity cell's center is looked up in the paint grid to find the
                        // paint cell to update.
                        Vector3 activityCellCenter = Singleton<PlayerActivityGrid>.Instance.GridManager.GetCellCenter(activityCell).x0z(0);
                        Vector3 spawnCellCenter = activityCellCenter;
                        int spawnCell = PainterGridManager.GetCell(spawnCellCenter);
                        for (var j = 0; j < Data.Spawns.Count; j++)
                        {
                            // Only the first configuration that reports an update for this cell
                            // acts on this visit, and that update costs a frame. Later
                            // configurations get a chance on another visit.
                            if (Data.Spawns[j].UpdateCell(spawnCell, time))
                            {
                                yield return null;
                                break;
                            }
                        }
                        // Throttle: with SpawnerCellUpdatesPerFrame of 20, a frame is yielded
                        // after every 20th visited cell. The yield after an update above does not
                        // reset this count.
                        if(cellIterator >= GameManager.Instance.ServerConfig.SpawnerCellUpdatesPerFrame)
                        {
                            yield return null;
                            cellIterator = 0;
                        }
                    }
                }                    


            }

        _isActive = false;
        yield return null;
        }
    }

    /// <summary>
    /// Activates the paint cells around an activity cell in every configuration. The activity
    /// center is snapped to a paint cell center, then CellsPerPlayerActivityCell offsets from
    /// GetGridOffset, scaled by GRID_SIZE, are applied. At 1, only GetGridOffset(0) is used.
    /// </summary>
    public void OnCellActivated(PlayerActivityCell cell)
    {
        var activityPosition = Singleton<PlayerActivityGrid>.Instance.GridManager.GetCellCenter(cell.Cell).x0z(0);
        var spawnPosition = PainterGridManager.GetCellCenter(activityPosition).x0z(0);

        for (int i = 0; i < CellsPerPlayerActivityCell; i++)
        {
            Vector3 offset = SpawnUtilities.GetGridOffset(i) * PainterGridManager.GRID_SIZE;
            int spawnCell = PainterGridManager.GetCell(spawnPosition + offset);
            for (int j = 0; j < Data.Spawns.Count; j++)
            {
                Data.Spawns[j].ActivateCell(spawnCell);
            }
        }
    }

    /// <summary>
    /// Mirrors OnCellActivated over the same paint cells, so each activation has a matching
    /// deactivation.
    /// </summary>
    public void OnCellExpired(PlayerActivityCell cell)
    {
        var activityPosition = Singleton<PlayerActivityGrid>.Instance.GridManager.GetCellCenter(cell.Cell).x0z(0);
        var spawnPosition = PainterGridManager.GetCellCenter(activityPosition).x0z(0);

        for (int i = 0; i < CellsPerPlayerActivityCell; i++)
        {
            Vector3 offset = SpawnUtilities.GetGridOffset(i) * PainterGridManager.GRID_SIZE;
            int spawnCell = PainterGridManager.GetCell(spawnPosition + offset);
            for (int j = 0; j < Data.Spawns.Count; j++)
            {
                Data.Spawns[j].DeActivateCell(spawnCell);
            }
        }
    }

    /// <summary>
    /// Offers the object to the configurations in order and stops at the first that claims it; an
    /// object that none claims is left as is.
    /// </summary>
    public void TryReleaseSpawnedObject(GameObject spawnedObject)
    {
        for (var i = 0; i < Data.Spawns.Count; i++)
        {
            if (Data.Spawns[i].TryReleaseSpawnedObject(spawnedObject))
            {
                return;
            }
        }
    }

    /// <summary>
    /// The new configuration is appended to Data.Spawns, so later lookups by object find it.
    /// </summary>
    private SpawnConfiguration CreateNewSpawnConfiguration(float fastestSpawnRate, SpawnObjectBuilder spawnObject)
    {
        SpawnConfiguration spawn = new SpawnConfiguration
        {
            FastestSpawnRateSeconds = fastestSpawnRate,
            Object = spawnObject
        };
        Data.Spawns.Add(spawn);
        return spawn;
    }

    /// <summary>
    /// Undoes both registrations: the server-only activity-consumer entry from OnAfterDeserialize,
    /// and the game-state handler from Awake. The handler is removed only while a GameManager
    /// instance still exists.
    /// </summary>
    public void OnDestroy()
    {
        if (uLink.Network.isServer)
        {
            Singleton<PlayerActivityGrid>.Instance.Consumers.Remove(this);
        }
        if (Singleton<GameManager>.HasInstance())
        {
            GameManager.Instance.OnGameStateChange -= OnGameStateChange;
        }
    }

    /// <summary>
    /// Ready while the component is enabled. Activate requests one processor pass, and IsDone turns
    /// true once Processor has cleared _isActive.
    /// </summary>
    public bool IsReady()
    {
        return this.enabled;
    }

    public void Activate()
    {
        _isActive = true; 
    }

    public bool IsDone()
    {
        return !_isActive;
    }
    #endregion code

    #region serialization
    public void OnBeforeSerialize()
    {
    }

    /// <summary>
    /// On the server only, registers as an activity consumer and adds density from every tracked
    /// ObjectSpawnPoint. Missing Data logs an error and skips both steps.
    /// </summary>
    public void OnAfterDeserialize()
    {
        if (!uLink.Network.isServer)
        {
            return;
        }

        if (Data == null)
        {
            Debug.LogError("CreatureSpawnDirector has no data!");
            return;
        }
        Singleton<PlayerActivityGrid>.Instance.Consumers.Add(this);
        Dictionary<Transform, ObjectSpawnPoint>.Enumerator e = RefTrackedBehavior<ObjectSpawnPoint>.GetEnumerator();
        while (e.MoveNext())
        {
            RegisterObjectSpawnPoint(e.Current.Value);
        }
    }

    /// <summary>
    /// Resolves proxy references for all spawn configurations through the runtime database; it is
    /// skipped when Data is missing.
    /// </summary>
    public void ResolveProxyReferences()
    {
        if (Data != null)
        {
            Singleton<RuntimeHurtDB>.Instance.ResolveProxyReferencesForList(Data.Spawns);
        }
    }
    #endregion serialization

    /// <summary>
    /// Number of paint cells touched per activity cell in OnCellActivated and OnCellExpired.
    /// </summary>
    public const int CellsPerPlayerActivityCell = 1;
    public const float MaxLevel = 1000f;

    #region debug
    [ContextMenu("Dump cells")]
    public void Dump()
    {
        foreach (var spawn in Data.Spawns)
        {
            spawn.Dump();
        }
    }
    /// <summary>
    /// Shifts all painted data by a world-space amount, which the paint grid converts to a cell-id
    /// offset. Every rate table and the level map are re-keyed by that same offset.
    /// </summary>
    public void TranslateData(Vector2 amount)
    {
        foreach (var spawn in Data.Spawns)
        {
            spawn.CellSpawnRates.TranslateAll(PainterGridManager.GetOffset(amount));
        }
        Data.LevelMap.TranslateAll(PainterGridManager.GetOffset(amount));
    }
    #endregion debug
}
