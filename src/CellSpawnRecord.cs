/*
 * Tracks what one cell has spawned as a list of pooled entries; each entry ties a world object to
 * an owning cell and a load value. Both Add overloads append an entry and refresh Population (the
 * number of live, active objects) and Load (the sum of entry loads). Think runs about once a
 * second; it drains load from entries owned by this cell whose objects are gone, and drops entries
 * whose load has reached zero. Entries owned by another cell may sit in the list, but only the
 * owning record returns an entry to the pool.
 */
using UnityEngine;
using System.Collections.Generic;

[Pool(1000)]
public class CellSpawnRecordEntry
{
    public int                  Owner;
    public GameObject           ObjectInWorld;
    public float                Load;
}

[SDKScript]
[Pool(1000)]
public class CellSpawnRecord
{
    /// <summary>
    /// Minimum number of seconds between two passes of Think that do work.
    /// </summary>
    const float MaxUpdateTime = 1f;

    public int                              Cell;
    public float                            Density;
    public uint                             TotalSpawns;
    public List<CellSpawnRecordEntry>       SpawnRecords = new List<CellSpawnRecordEntry>();
    public float                            Load;
    public int                              Population;
    float                                   _lastUpdateTime;
    public List<SceneLocationMarker>        ExplicitSpawnLocations;

    public void UpdateLoad()
    {
        Load = 0f;
        for (int i=0;i<SpawnRecords.Count;i++)
        {
            Load += SpawnRecords[i].Load;
        }
    }
    /// <summary>
    /// Counts only entries whose object exists and is active. Any other entry has its object
    /// reference cleared, so later checks see null.
    /// </summary>
    public void UpdatePopulation()
    {
        Population = 0;
        for (int i=0;i<SpawnRecords.Count;i++)
        {
            if (SpawnRecords[i].ObjectInWorld != null && SpawnRecords[i].ObjectInWorld.activeSelf)
            {
                Population++;
            }
            else
                SpawnRecords[i].ObjectInWorld = null;
        }
    }
    /// <summary>
    /// Runs only when more than MaxUpdateTime has passed since the last run. For example, with the
    /// last run at 10.0, a call at 10.8 returns at once, while a call at 11.2 drains 1.2 seconds of
    /// load.
    /// </summary>
    public void Think(float timeOfUpdate)
    {
        if (timeOfUpdate<=_lastUpdateTime+MaxUpdateTime)
            return;

        float secondsSinceUpdate = timeOfUpdate - _lastUpdateTime;

        _lastUpdateTime = timeOfUpdate;

        // Walks backwards so that RemoveAt does not skip the entry after a removed one.
        for (int i=SpawnRecords.Count-1;i>=0;i--)
        {
            CellSpawnRecordEntry r = SpawnRecords[i];
            if (r.ObjectInWorld == null || !r.ObjectInWorld.activeSelf)
            {
                r.ObjectInWorld = null;
                // Load drains only on entries this record owns. An entry added through
                // Add(CellSpawnRecordEntry) may be the same instance another record owns, and its
                // load then falls only when that owner runs Think.
                if (r.Owner == Cell)
                    r.Load -= secondsSinceUpdate;
            }

            if (r.Load <= 0f)
            {
                // Only the owner returns the entry to the pool; any other record just removes it
                // from its own list.
                if (r.Owner == Cell)
                    ClassInstancePool.Instance.ReleaseInstance(SpawnRecords[i]);
                SpawnRecords.RemoveAt(i);
            }

        }

        UpdatePopulation();
        UpdateLoad();
    }

    public void Deactivate()
    {
        for (int i = 0; i < SpawnRecords.Count; i++)
        {
            if (uLink.Network.isServer && SpawnRecords[i].ObjectInWorld != null)
            {
                // Finds the cell the object stands in now. An object that has moved out of its
                // owner's cell stays in the world.
                int cell = LevelSingleton<SpawnDirector>.LevelInstance.PainterGridManager.GetCell(SpawnRecords[i].ObjectInWorld.transform.position);
                if (cell == SpawnRecords[i].Owner)
                {
                    HNetworkManager.Instance.NetDestroy(SpawnRecords[i].ObjectInWorld.HNetworkView());
                }
                if (SpawnRecords[i].Owner == Cell)
                    ClassInstancePool.Instance.ReleaseInstance(SpawnRecords[i]);
                SpawnRecords[i] = null;
            }
        }
        TotalSpawns = 0;
        SpawnRecords.Clear();
    }

    /// <summary>
    /// Takes an entry from the pool and counts it in TotalSpawns. The overload that takes an
    /// existing entry does not increment TotalSpawns.
    /// </summary>
    public CellSpawnRecordEntry Add(GameObject newObject, float load, int owner)
    {
        CellSpawnRecordEntry ret = ClassInstancePool.Instance.GetNewInstance<CellSpawnRecordEntry>();
        ret.ObjectInWorld = newObject;
        ret.Load = load;
        ret.Owner = owner;
        SpawnRecords.Add(ret);
        UpdatePopulation();
        UpdateLoad();
        TotalSpawns++;
        return ret;
    }
    public void Add(CellSpawnRecordEntry cellSpawnRecordEntry)
    {
        SpawnRecords.Add(cellSpawnRecordEntry);
        UpdatePopulation();
        UpdateLoad();        
    }
    public void Dump()
    {
        string output = string.Format("Dumping cell {0}, density: {1} totalspawns:{2} SceneLocationMarkers:{3}", Cell, Density, TotalSpawns, ExplicitSpawnLocations == null ? "NULL" : ExplicitSpawnLocations.Count.ToString());

        for (int i=0;i<SpawnRecords.Count;i++)
        {
            CellSpawnRecordEntry entry = SpawnRecords[i];
            // Entries set to null are skipped so that the dump can still run over a partly cleared
            // list.
            if (entry == null)
                continue;
            output += string.Format("\n{0} load:{1}, owner:{2}", entry.ObjectInWorld != null ? entry.ObjectInWorld.name : "null object in world", entry.Load, entry.Owner);
        }
        output += string.Format("\ndumping {0} scene location markers", ExplicitSpawnLocations == null ? 0 : ExplicitSpawnLocations.Count);
        if (ExplicitSpawnLocations != null)
        {
            for (int i=0;i<ExplicitSpawnLocations.Count;i++)
            {
                output += string.Format("\n{0} {1}", ExplicitSpawnLocations[i].transform.position, ExplicitSpawnLocations[i].OccupiedBy != null ? "TAKEN" : "EMPTY");
            }
        }
        Debug.Log(output);
    }
}
