/*
 * Server-side loot cache spawner. After InitialWaitTime of frame time, it gathers the
 * SceneLocationMarkers that match GroupKeys, once, and then, on a countdown, places drop caches
 * filled from LootTree at random markers. Each delay is SecondsPerSpawn divided by the player
 * count, and with no players nothing happens. Caches it has spawned are kept in _spawnedList,
 * which is checked against SpawnedLimit and MinimumSpawnCount.
 */
using UnityEngine;
using System.Collections.Generic;

public class SceneLocationGroupSpawner : HurtMonoBehavior
{
    float _nextSpawn;
    List<GameObject> _spawnedList;
    public List<KeyObject> GroupKeys;
    public bool ChildToSelf = true;
    public float SecondsPerSpawn = 5f;
    public float SpawnedLimit = 10f;
    public float InitialWaitTime = 60f;
    public int MinimumSpawnCount = 20;
    List<SceneLocationMarker> _lootSpawnPoints;
    public Vector3 Offset;

    float _spawnedTime;

    bool _hasSearched;
    public LootTree LootTree;
    public int SpawnSourceLevel;
    public ERarity SpawnSourceRarity;

    private void Awake()
    {
        _spawnedList = new List<GameObject>();
        _lootSpawnPoints = new List<SceneLocationMarker>();
    }

    private void Update()
    {
        if (!uLink.Network.isServer)
            return;

        if (_spawnedTime < InitialWaitTime)
        {
            _spawnedTime += Time.deltaTime;
            return;
        }

        if (!_hasSearched)
            FindObjectsInScene();

        int denominator = GameManager.Instance.GetPlayerCount();

        // With zero players the method returns before the countdown moves, so the timer pauses
        // instead of building up a backlog.
        if (denominator == 0)
            return;

        _nextSpawn -= Time.deltaTime;


        // Each pass is one spawn slot, so a long frame can run several passes. For example,
        // SecondsPerSpawn 5 with 2 players adds 2.5 seconds per pass. While fewer than
        // MinimumSpawnCount caches exist, the timer is set to 0.1 instead, which ends the loop;
        // the next attempt comes 0.1 seconds later.
        while (_nextSpawn < 0f)
        {
            _spawnedList.RemoveAll((x) => x == null || !x.activeSelf);
            if (_spawnedList.Count<SpawnedLimit)
                SpawnItem();

            float nextSpawnDelay = SecondsPerSpawn / denominator;
            _nextSpawn += nextSpawnDelay;
            if (_spawnedList.Count < MinimumSpawnCount)
                _nextSpawn = .1f;
        }
    }

    void FindObjectsInScene()
    {
        _hasSearched = true;
        SceneLocationMarker[] markers = FindObjectsOfType<SceneLocationMarker>();
        for (int i=0;i<markers.Length;i++)
        {
            // With an empty GroupKeys list, only markers without a group key are taken. Otherwise
            // a marker is taken when its key is in GroupKeys.
            if ((GroupKeys.Count == 0 && markers[i].GroupKey == null) || GroupKeys.Contains(markers[i].GroupKey))
                _lootSpawnPoints.Add(markers[i]);
        }
    }

    /// <summary>
    /// Makes up to 10 tries at random markers. A try needs ground within 10 units below the marker
    /// on mask 0x200000, no collider on mask 0x2000 within 3 units of the hit point, and a loot
    /// roll that returns at least one item. If creating the cache fails, the method logs an error
    /// and stops trying.
    /// </summary>
    private void SpawnItem()
    {
        if (LootTree == null || _lootSpawnPoints.Count == 0)
            return;

        for (int i=0;i<10;i++)
        {
            SceneLocationMarker marker = _lootSpawnPoints.Random();

            Vector3 origin = marker.transform.position;

            RaycastHit hit;
            if (!Physics.Raycast(origin, Vector3.down, out hit, 10f, 0x200000))
                continue;
            Debug.DrawLine(origin, hit.point, Color.red, 5f);

            bool found = false;
            // found becomes true as soon as the sphere returns any collider at all.
            Collider[] colliders = Physics.OverlapSphere(hit.point, 3f, 0x2000);
            for (int c = 0; c < colliders.Length; c++)
            {
                found = true;
            }
            if (found) continue;

            // Yay we found an empty spot, spawn a cache here
            Quaternion rot = Quaternion.Euler(0f, UnityEngine.Random.Range(0, 360), 0f);
            Vector3 position = hit.point + Offset;

            SpawnEventSourceData data = new SpawnEventSourceData((ushort)SpawnSourceLevel, SpawnSourceRarity, position);

            List<ItemObject> lootTable = new List<ItemObject>(LootCalculator.Instance.RollConfig(LootTree, data));

            if (lootTable.Count < 1)
                continue;

            Inventory cache = InventoryUtilities.CreateDropCache(position, rot);

            if (cache == null)
            {
                Debug.LogError("Failed to instantiate cache object!");
                return;
            }

            _spawnedList.Add(cache.gameObject);

            if (cache.transform.parent == null && ChildToSelf)
                cache.transform.parent = transform;

            // Capacity is set to its maximum before the rolled items are given, and trimmed after.
            cache.SetMaxCapacity();

            for (int l = 0; l < lootTable.Count; l++)
                GlobalItemManager.Instance.GiveItemWithSpill(lootTable[l], cache);

            cache.TrimCapacity();
            break;
        }
    }
}
