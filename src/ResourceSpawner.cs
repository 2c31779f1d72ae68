/*
 * Spawns network objects at random ground points around this object on the server, every
 * SecondsPerSpawn, while fewer than SpawnedLimit of them are alive. Update keeps the timer and
 * prunes the list of live spawns. SpawnItem picks one of Objects, resolves its
 * NetworkInstantiateConfig through the runtime database, and tries up to 10 random points,
 * optionally weighting acceptance by the height of the hit. Points come from a circle of
 * SpawnRange or from SpawnBounds, and both are offset by this object's position.
 */
using System;
using uLink;
using UnityEngine;
using System.Collections.Generic;

public class ResourceSpawner : HurtMonoBehavior
{

    public GameObject[] Objects;
    public float SecondsPerSpawn = 5;
    public float SpawnRange = 2000;
    public bool UseRange;
    public Bounds SpawnBounds = new Bounds();
    public float SpawnedLimit = 10;
    private float _nextSpawn;
    public bool ChildToSelf = true;
    private List<GameObject> _spawnedList = new List<GameObject>();
    public bool RandomRotation;
    public bool UseProbabilty;
    public float TargetHeight;
    public float LowestProbabiltyHeight;
    public float LowestProbability;
    public bool LimitToNavMesh;

    void OnDrawGizmosSelected()
    {
        // Shows the spawn area in the editor: a sphere of SpawnRange when UseRange is set,
        // otherwise the SpawnBounds box.
        Gizmos.color = Color.green;
        if (UseRange)
            Gizmos.DrawWireSphere(transform.position, SpawnRange);
        else
            Gizmos.DrawWireCube(SpawnBounds.center, SpawnBounds.size);
    }

    public void OnNetInstantiate()
    {
    }

    void Update()
    {
        if (!uLink.Network.isServer)
            return;
        _nextSpawn -= Time.deltaTime;
        // A long frame can run several spawn intervals in one Update, so the loop catches up. It
        // ends only when SecondsPerSpawn is positive.
        while (_nextSpawn < 0)
        {
            // Objects that were destroyed or turned inactive are dropped first, so they free their
            // slots under SpawnedLimit.
            _spawnedList.RemoveAll(x => x == null || !x.activeSelf);
            if (_spawnedList.Count < SpawnedLimit)
            {
                SpawnItem();
            }
            _nextSpawn += SecondsPerSpawn;
        }
    }

    void SpawnItem()
    {
        if (Objects == null || Objects.Length == 0) return;
        NetworkInstantiateConfig config = Objects[UnityEngine.Random.Range(0, Objects.Length)].GetComponent<NetworkInstantiateConfig>();
        // Objects without a NetworkInstantiateConfig are skipped, and no other entry is tried on
        // that tick.
        if (config == null) return;
        config = Singleton<RuntimeHurtDB>.Instance.ResolveProxy(config) as NetworkInstantiateConfig;
        for (int tries = 0; tries < 10; tries++)
        {
            Vector2 position = UnityEngine.Random.insideUnitCircle * SpawnRange;
            if (!UseRange)
            {
                // Bounds z becomes the 2D y, because the point is later used as x/z on the
                // ground.
                position = new Vector2(SpawnBounds.center.x + UnityEngine.Random.Range(-SpawnBounds.extents.x, SpawnBounds.extents.x), SpawnBounds.center.z + UnityEngine.Random.Range(-SpawnBounds.extents.z, SpawnBounds.extents.z));
            }
            RaycastHit hit;
            // Casts from height 1000 straight down for 2000 units against the single layer in the
            // mask.
            if (UnityEngine.Physics.Raycast(new Vector3(position.x, 1000f, position.y) + transform.position, Vector3.down, out hit, 2000f, 1 << 21))
            {
                Debug.DrawLine(new Vector3(position.x, 1000f, position.y) + transform.position, hit.point, Color.red, 5);
                GroundMarker marker = hit.collider.gameObject.GetComponent<GroundMarker>();
                if (marker != null)
                {
                    // The height of the hit is mapped from LowestProbabiltyHeight to TargetHeight
                    // onto LowestProbability to 1, clamped at both ends. For example, with heights
                    // 0 and 100, LowestProbability 0.2 and a hit at 50, this gives 0.6.
                    float probability = Mathf.Lerp(LowestProbability, 1, Mathf.InverseLerp(LowestProbabiltyHeight, TargetHeight, hit.point.y));
                    if (UnityEngine.Random.value <= probability || !UseProbabilty)
                    {
                        Quaternion rotation = RandomRotation || true ? Quaternion.Euler(0, UnityEngine.Random.Range(0, 360), 0) : Quaternion.identity;
                        Vector3 pos = hit.point;
                        GameObject go = Singleton<HNetworkManager>.Instance.NetInstantiate(uLink.NetworkPlayer.server, config, pos, rotation, GameManager.GetSceneTime(), ushort.MaxValue, false);
                        // A null result is still added to the list, and the next prune in Update
                        // removes it.
                        _spawnedList.Add(go);
                        // Only unparented objects are put under the spawner, so a parent set
                        // during instantiation is kept.
                        if (go != null && go.transform.parent == null && ChildToSelf)
                            go.transform.parent = transform;
                        break;
                    }
                }
            }
        }
    }
}
