/*
 * Spawns objects over time at grid cells drawn at random, weighted by the values in a SpatialMap,
 * on the server only. Awake turns the map's values into running totals, seeds a random source and
 * makes the first roll. Each SlowUpdate resolves any pending roll to a cell, counts down a timer
 * and, when the timer runs out, raycasts onto ground-marked terrain in that cell and spawns
 * through the prefab's NetworkInstantiateConfig or the builder. After each successful spawn a new
 * roll is made, so the roll and selection state is shared between the spawn step and the selection
 * step. SlowUpdate returns a rough count of work done.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using FullSerializer.Internal;
using System.Linq;

[StripComponentOnClient]
[SDKScript(Full = true)]
public class ProbabilityMapSpawner : SlowUpdater
{
    public const int MAX_TRIES = 5000;
    [HideInInspector]
    public SpatialMap Probability;
    [HideInInspector]
    public EObjectMode ObjectMode;
    [HideInInspector]
    public SpawnObjectBuilder Builder;
    [HideInInspector]
    public GameObject Prefab;
    public bool ScaleTimeByDensity;
    public float GridScale = 1;
    public float FixedTimePerSpawn = 60;
    public float VarianceTimePerSpawn = 30;

    private float _timeTilNextSpawn;
    private List<GameObject> _spawnedObjects = new List<GameObject>();
    private NetworkInstantiateConfig _prefabConfig;
    private System.Random _random;
    private double _totalProbability;
    private double _roll;
    private int _nextLocationCell;
    private bool _hasNextLocation;
    private List<int> _mapKeys;
    /// <summary>
    /// After Awake this holds running totals, not the per-cell values, so it rises along the list
    /// and can be binary searched.
    /// </summary>
    private float[] _mapValues;

    public void Awake()
    {
        if (!uLink.Network.isServer) return;
        // Seeded from the scene time, so spawners woken at different times roll different
        // sequences.
        _random = new System.Random((int)(Time.time * 2048) + 189);
        _hasNextLocation = false;
        if (Prefab)
        {
             _prefabConfig = Prefab.GetComponent<NetworkInstantiateConfig>();
        }
        _mapKeys = Probability.Data.GetKeysStaticFast();
        _mapValues = Probability.Data.GetValuesStaticFast().ToArray();
        _totalProbability = 0;
        // Turns values into running totals, for example 2, 3, 5 becomes 2, 5, 10 with a total of
        // 10.
        for (int i=0; i < _mapValues.Length; i++)
        {
            _totalProbability += (double) _mapValues[i];
            _mapValues[i] = (float)_totalProbability;
        }
        StartSelectionProcess();
        // The first wait is random between zero and FixedTimePerSpawn plus VarianceTimePerSpawn,
        // so spawners started together do not all fire at once.
        _timeTilNextSpawn = (FixedTimePerSpawn * UnityEngine.Random.value) + (VarianceTimePerSpawn * UnityEngine.Random.value);
        // Dividing by the map's total makes maps with a larger total spawn more often, for example
        // a 60 second wait with a total of 4 becomes 15 seconds.
        if (ScaleTimeByDensity)
        {
            _timeTilNextSpawn /= (float) _totalProbability;
        }
    }

    public override void Start()
    {
        base.Start();
        // Runs after Awake has already read the map data, and replaces the grid manager that later
        // supplies points inside the chosen cell.
        Probability.ApplyGridScale(GridScale);
    }

    public override float SlowUpdate(float tickSizes)
    {
        if (!uLink.Network.isServer) return 0;
        int workCompleted = 0;
        workCompleted += WorkTowardsSelection();
        _timeTilNextSpawn -= tickSizes;
        // Until the timer runs out, the only work done is resolving a pending roll.
        if (_timeTilNextSpawn > 0) return workCompleted;
        // The timer is left negative here, so the spawn fires on the first tick after a cell has
        // been chosen.
        if (!_hasNextLocation)
        {
            Debug.Log("Late on probability spawner deadline by "+_timeTilNextSpawn);
            return workCompleted;
        }
        // The interval is added to the timer rather than replacing it, so lateness carries over,
        // and with density scaling the whole remaining timer is divided.
        _timeTilNextSpawn += FixedTimePerSpawn + (UnityEngine.Random.value * VarianceTimePerSpawn);
        if (ScaleTimeByDensity)
        {
            _timeTilNextSpawn /= (float) _totalProbability;
        }
        Vector3 position = Vector3.zero;
        bool foundPosition = false;
        // Up to 10 random points in the cell are cast down from height 1000, and a hit only counts
        // if its collider has a GroundMarker.
        for (var i = 0; i < 10; ++i)
        {
            position = Probability.GridManager.GetRandomPointInCell(_nextLocationCell).x0z(1000);
            RaycastHit hit;
            if (Physics.Raycast(position, Vector3.down, out hit, 2000, LayerMaskManager.TerrainAndConstructions))
            {
                if (hit.collider.gameObject.GetComponent<GroundMarker>() == null) continue;
                position = hit.point;
                foundPosition = true;
                break;
            }
        }
        if (!foundPosition)
        {
            // The timer has already been reset but no new roll is made, so the next spawn tries
            // the same cell again.
            return 20;
        }
        GameObject result = null;
        if (_prefabConfig)
        {
            result = Singleton<HNetworkManager>.Instance.NetInstantiate(_prefabConfig, position, Quaternion.identity, 0, ushort.MaxValue);
        } else if (Builder)
        {
            result = Builder.Spawn(position, Quaternion.identity, 1);
        }
        if (result == null) return 50;
        result.SendMessage("OnSpawned", SendMessageOptions.DontRequireReceiver);
        _spawnedObjects.Add(result);
        workCompleted += 50;
        // Starting a new roll only after a successful spawn means each cell choice is used for
        // exactly one object.
        StartSelectionProcess();
        return workCompleted;
    }

    public enum EObjectMode
    {
        Builder, Prefab
    }

    public void StartSelectionProcess()
    {
        _hasNextLocation = false;
        // The roll lies between zero and the total, inclusive of zero, which lines it up with the
        // running totals.
        _roll = _random.NextDouble() * _totalProbability;
    }

    public int WorkTowardsSelection()
    {
        if (_hasNextLocation) return 0;
        // When there is no exact match, BinarySearch returns the complement of the first larger
        // element, so the roll picks the first cell whose running total reaches it. With totals 2,
        // 5, 10 and a roll of 4.2 the search gives ~1, so index 1 is chosen. Each cell is
        // therefore chosen in proportion to its value.
        int index = Array.BinarySearch(_mapValues, (float)_roll);
        if (index < 0)
        {
            index = ~index;
        }
        _nextLocationCell = _mapKeys[index];
        _hasNextLocation = true;
        // Returns 20 as the work cost of a selection, or 0 when a cell is already chosen.
        return 20;
    }


}
