/*
 * Tracks per-cell spawn records for one kind of spawned object and decides, each time a cell is
 * updated, whether to place a new one. Initialize adjusts the cell rates and attaches scene
 * location markers to cells. ActivateCell and GetCell create records, UpdateCell runs TrySpawn,
 * and SpawnInCell places the object either at a free marker or at a random ground point in the
 * cell. Cells whose demand is below one object pool that demand with nearby cells, so sparse areas
 * still get spawns. The spawned object is then counted in each contributing record.
 * TryReleaseSpawnedObject and DeActivateCell let callers detach objects and cells again.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

[Serializable]
[SDKScript]
public class SpawnConfiguration : ISerializationCallbackReceiver
{
    public bool AlignToSurface = true;
    public RarityMapping RarityMappingOverride;
    public GameObject Prefab;
    public SpawnObjectBuilder Object;
    public bool RequireGroundMarker = true;
    public float FastestSpawnRateSeconds = 20;
    public float DensityCoefficient = 1;
    public bool RandYRotation;
    public KeyObject SpawnLocationMarkerKey;

    [SDKForceInclude]
    public CellSpawnRateMapping CellSpawnRates;
    /// <summary>
    /// Maps cell numbers to records, which come from ClassInstancePool rather than direct
    /// construction.
    /// </summary>
    private Dictionary< int, CellSpawnRecord > _cellData;
    [NonSerialized]
    public bool Deserialized;
    /// <summary>
    /// Reused for every crawl and cleared at its start; it collects the neighbours whose demand
    /// went into the current spawn.
    /// </summary>
    List<CellSpawnRecord> _neighbourHistory = new List<CellSpawnRecord>();

    public SpawnConfiguration()
    {
        _cellData = new Dictionary<int, CellSpawnRecord>();
    }

    public void Initialize()
    {
        // Unless the builder's name contains "log", rates approximately equal to 0.75 are raised
        // to 1. The cells are gathered first and written afterwards, so the mapping is not changed
        // while it is being enumerated.
        if (Object == null || !Object.name.ToLower().Contains("log"))
        {
            List<int> woodspawnmarkers = new List<int>();
            foreach (var pair in this.CellSpawnRates)
            {
                float density = pair.Value;
                int cell = pair.Key;
                if (Mathf.Approximately(0.75f, density))
                {
                    woodspawnmarkers.Add(cell);
                }
            }
            for (int i = 0; i < woodspawnmarkers.Count; i++)
            {
                int cell = woodspawnmarkers[i];
                CellSpawnRates[cell] = 1;
            }
        }
        // The marker pass only runs when a marker key is set.
        if (SpawnLocationMarkerKey == null) return;
        GridManagerInt gridManager = LevelSingleton<SpawnDirector>.LevelInstance.PainterGridManager;
        List<GameObject> markers = new List<GameObject>();
        SceneLocationMarker.GetFilteredList(this.SpawnLocationMarkerKey, markers);
        for (int i = 0 ; i < markers.Count; i++)
        {
            if (markers[i] == null) continue;
            var tx = markers[i].transform;
            int cell = gridManager.GetCell(tx.position);
            CellSpawnRecord spawnRec;
            // Several markers can fall in one cell and share one record, and a cell with no rate
            // gets no record, so its markers are ignored.
            if (!_cellData.TryGetValue(cell, out spawnRec))
            {
                float density;
                if (!CellSpawnRates.TryGetValue(cell, out density)) continue;
                spawnRec = GetNewCellSpawnRecord();
                spawnRec.Cell = cell;
                spawnRec.Density = density * DensityCoefficient;
                
                // A 0.75 rate sets the density to exactly 1, with no coefficient applied, and
                // writes 1 back to the rate mapping.
                if (Mathf.Approximately(0.75f, density))
                {
                    spawnRec.Density = 1;
                    CellSpawnRates[cell] = spawnRec.Density;
                }
                _cellData[cell] = spawnRec;
            }
            if (spawnRec.ExplicitSpawnLocations == null) spawnRec.ExplicitSpawnLocations = new List<SceneLocationMarker>();
            spawnRec.ExplicitSpawnLocations.Add(tx.GetComponent<SceneLocationMarker>());
        }
    }

    public IEnumerable<CellSpawnRecord> GetCellRecords()
    {
        var cellDataEnum = _cellData.GetEnumerator();
        while (cellDataEnum.MoveNext())
        {
            yield return cellDataEnum.Current.Value;
        }
    }

    public bool UpdateCell(int cell, float time)
    {
        // Returns true only when an object was actually spawned. An exception is logged and
        // reported as no spawn.
        if (!HasSpawnObject())
        {
            return false;
        }

        try
        {
            CellSpawnRecord cellRecord;
            if (_cellData.TryGetValue(cell, out cellRecord))
            {
                cellRecord.Think(time);
                if (TrySpawn(cellRecord, time))
                {
                    return true;
                }
            }
        }
        catch (Exception err)
        {
            Debug.LogError("Exception in spawn manager: "+err.Message + " " + err.StackTrace);
        }
        return false;
    }

    private bool HasSpawnObject()
    {
        // A builder counts only if it has a prefab; otherwise a plain Prefab is needed.
        if (this.Object == null || !Object.HasPrefab())
        {
            if (this.Prefab == null) return false;
        }
        return true;
    }

    private bool TrySpawn(CellSpawnRecord cell, float time)
    {
        // Throttles spawning: Load may reach Population times FastestSpawnRateSeconds, so with 2
        // alive and 20 seconds a load of up to 40 still allows a spawn.
        if (cell.Load > cell.Population * FastestSpawnRateSeconds)
        {
            return false;
        }
        var population = cell.Population;
        if (population > cell.Density)
        {
            return false;
        }
        // A shortfall of one or more is met inside this cell. A fractional shortfall, such as a
        // density of 0.4 with none alive, goes on to the neighbour crawl.
        float neededSpawns = cell.Density - population;
        if (neededSpawns >= 1f)
        {
            var result = SpawnInCell(cell);
            return result != null;
        }

        if (Mathf.Approximately(neededSpawns, 0)) return false;

        //Find another cell that can spawn some of ours nearby.
        SpawnDirector director = LevelSingleton<SpawnDirector>.LevelInstance;
        // Neighbours are visited in a random order, each one GRID_SIZE steps from this cell's
        // centre, and cells without records are skipped.
        int[] crawlIndices = SpawnUtilities.GetRandomCrawlIndices();
        Vector3 cellCenter = director.PainterGridManager.GetCellCenter(cell.Cell).x0z(0);
        _neighbourHistory.Clear();
        for (int crawlI = 0; crawlI < crawlIndices.Length; crawlI++)
        {
            Vector3 offset = SpawnUtilities.GetGridOffset(crawlIndices[crawlI]) * director.PainterGridManager.GRID_SIZE;
            int foundCell = director.PainterGridManager.GetCell(cellCenter + offset);
            if (foundCell == cell.Cell) continue;
            CellSpawnRecord neighbourCell;
            if (!_cellData.TryGetValue(foundCell, out neighbourCell))
            {
                continue;
            }
            neighbourCell.Think(time);
            float neighbourLoad = neighbourCell.Load;
            int neighbourPopulation = neighbourCell.Population;
            // A neighbour is skipped while it is busy, measured against one less than its
            // population with a minimum of 1.
            if (neighbourLoad > 0 && neighbourLoad > Mathf.Max(neighbourPopulation - 1, 1) * FastestSpawnRateSeconds)
            {
                continue;
            }
            float neighbourReqSpawns = neighbourCell.Density - neighbourPopulation;
            if (neighbourReqSpawns > 0)
            {
                _neighbourHistory.Add(neighbourCell);
                // Unmet demand adds up across neighbours. For example, 0.4 here plus 0.7 from one
                // neighbour gives 1.1, which triggers a spawn.
                neededSpawns += neighbourReqSpawns;
            }
            if (neededSpawns >= 1)
            {
                // The object is always placed in this cell, but it is also added to every
                // contributing neighbour, so their populations cover the demand they gave.
                var result = SpawnInCell(cell);
                if (result != null)
                {
                    // A failed spawn keeps the demand already gathered, so the crawl goes on and
                    // may try again with the next neighbour.
                    for (int i = 0; i < _neighbourHistory.Count; i++)
                    {
                        _neighbourHistory[i].Add(result);
                    }
                    return true;
                }
            }
        }
        return false;
    }

    public bool TryReleaseSpawnedObject(GameObject spawnedObject)
    {
        // Clears the first entry holding the object and leaves the entry itself in place.
        var cellDataEnum = _cellData.GetEnumerator();
        while (cellDataEnum.MoveNext())
        {
            for (int i = 0; i < cellDataEnum.Current.Value.SpawnRecords.Count; i++)
            {
                if (cellDataEnum.Current.Value.SpawnRecords[i].ObjectInWorld == spawnedObject)
                {
                    cellDataEnum.Current.Value.SpawnRecords[i].ObjectInWorld = null;
                    return true;
                }
            }
        }
        return false;
    }

    private ushort GetLevelAtCell(int cell)
    {
        SpawnDirector director = LevelSingleton<SpawnDirector>.LevelInstance;
        float levelRaw;
        if (!director.Data.LevelMap.TryGetValue(cell, out levelRaw)) levelRaw = 0;
        // A cell missing from the level map counts as level 0, and other levels are rounded, so
        // 2.6 becomes 3.
        return (ushort)Mathf.RoundToInt(levelRaw);
    }

    public CellSpawnRecordEntry SpawnInCell(CellSpawnRecord cell)
    {
        ushort level = GetLevelAtCell(cell.Cell);
        for (var attempt = 0; attempt < 10; ++attempt)
        {
            SceneLocationMarker occupying = null;
            // When markers are configured, up to 5 random picks look for an unoccupied one, and a
            // random point is used if none is free.
            if (this.SpawnLocationMarkerKey != null && cell.ExplicitSpawnLocations != null && cell.ExplicitSpawnLocations.Count > 0)
            {
                for (int i = 0; i < 5; i++)
                {
                    var selected = cell.ExplicitSpawnLocations.Random();
                    if (selected.IsOccupied())
                    {
                        if (selected.DebugSpawns) Debug.Log("location occupied ", selected.gameObject);
                        continue;
                    }
                    else
                    {
                        if (selected.DebugSpawns) Debug.Log("Location Found ", selected.gameObject);
                        occupying = selected;
                        break;
                    }
                }
            }
            Vector3 pos = Vector3.zero;
            Quaternion rot = Quaternion.identity;
            if (occupying == null)
            {
                pos = LevelSingleton<SpawnDirector>.LevelInstance.PainterGridManager.GetRandomPointInCell(cell.Cell).x0z(1000);
                RaycastHit hit;
                if (!Physics.Raycast(pos, Vector3.down, out hit, 2000,LayerMaskManager.TerrainAndConstructions | LayerMaskManager.Water)) continue;
                bool hitIsBarra = this.Object != null && this.Object.name.ToLower().Contains("barra");
                // Because && binds tighter than ||, hits on the water layer are always rejected.
                // The ground-marker requirement is waived when the builder's name contains
                // "barra".
                if (!hitIsBarra && this.RequireGroundMarker && hit.collider.gameObject.GetComponent<GroundMarker>() == null || hit.collider.gameObject.layer == LayerMaskManager.Water) continue;
                pos = hit.point;
                rot = Quaternion.Euler(0, UnityEngine.Random.Range(0, 360), 0);
                if (AlignToSurface)
                {
                    // The random yaw is applied first and then tilted onto the surface normal.
                    // RandYRotation then draws the yaw again while keeping the tilt angles.
                    rot = Quaternion.FromToRotation(Vector3.up, hit.normal) * rot;
                }
                if (RandYRotation)
                {
                    var euler = rot.eulerAngles;
                    rot = Quaternion.Euler(euler.x, UnityEngine.Random.Range(0, 360), euler.z);
                }
            }
            else
            {
                pos = occupying.transform.position;
                rot = occupying.transform.rotation;
            }
            GameObject res = null;
            if (this.Object != null)
            {
                res = this.Object.Spawn(pos, rot, level);
            }
            else
            {
                var viewId = ushort.MaxValue;
                var asConfig = Prefab.GetComponent<NetworkInstantiateConfig>();
                if (asConfig == null)
                {
                    Debug.Log(string.Format("Prefab {0} didn't have a NetworkInstantiateConfig!", Prefab.name));
                    // A missing config or a failed spawn ends without further attempts; only
                    // failed raycasts use up the 10 attempts.
                    return null;
                }
                var rand = (ushort)UnityEngine.Random.Range(0, ushort.MaxValue);
                // The level and a random 16-bit value are packed into the instantiate data.
                int data = SpawnUtilities.PackInitialData(level, rand);
                res = Singleton<HNetworkManager>.Instance.NetInstantiate(uLink.NetworkPlayer.server, asConfig, pos, rot, data, viewId, false);
            }

            if (res == null)
            {
                Debug.LogWarning("Spawn configuration failed to make object");
                return null;
            }
            if (occupying != null)
            {
                occupying.OccupiedBy = res;
            }
            res.SendMessage("OnSpawned", SendMessageOptions.DontRequireReceiver);
            // Registers the object with the cell using the spawn rate, which feeds the cell's
            // Load.
            return cell.Add(res, FastestSpawnRateSeconds, cell.Cell);
        }
        return null;
    }

    public void DeActivateCell(int cell)
    {
        CellSpawnRecord spawnRecord;
        if (_cellData.TryGetValue(cell, out spawnRecord))
        {
            spawnRecord.Deactivate();
        }
    }

    public CellSpawnRecord ActivateCell(int cell, bool force = false)
    {
        float density = 0;
        // An existing record is returned even when force is set. A forced cell with no rate gets
        // density 0.
        if (_cellData.ContainsKey(cell)) return _cellData[cell];
        if (CellSpawnRates.TryGetValue(cell, out density) || force)
        {
            var record = GetNewCellSpawnRecord();
            record.Cell = cell;
            record.Density = density * DensityCoefficient;
            _cellData[cell] = record;
            return record;
        }
        return null;
    }

    private CellSpawnRecord GetNewCellSpawnRecord()
    {
        return Singleton<ClassInstancePool>.Instance.GetNewInstance<CellSpawnRecord>();
    }

    public CellSpawnRecord GetCell(int cell, bool createCellIfNull = true)
    {
        CellSpawnRecord cellEntry;
        if (!_cellData.TryGetValue(cell, out cellEntry))
        {
            if (createCellIfNull)
            {
                // Always forces creation, so a new record gets density 0 when the cell has no
                // rate.
                cellEntry = ActivateCell(cell, force:true);
            }
        }

        return cellEntry;
    }

    public void OnBeforeSerialize()
    {
    }

    public void OnAfterDeserialize()
    {
        // Only sets a flag that callers can check; no records are rebuilt after deserializing.
        Deserialized = true;
    }

    public void Dump()
    {
        var cellDataEnum = _cellData.GetEnumerator();
        while (cellDataEnum.MoveNext())
        {
            cellDataEnum.Current.Value.Dump();
        }
    }
}
