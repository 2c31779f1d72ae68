/*
 * Keeps a pack topped up. Each slow update removes destroyed or inactive members. After
 * RespawnDelay seconds below MaxPackSize, it spawns one member at the pack's position on every
 * one-second tick until the pack is full.
 */
using System.Collections.Generic;
using UnityEngine;

public class AIPack : SlowUpdater
{
    public SpawnObjectBuilder MemberSpawnConfig;
    public int MaxPackSize = 6;
    public float RespawnDelay = 90f;

    private int _population;
    private float _timeTillRespawn = 999f;
    private List<GameObject> _packObjects = new List<GameObject>();
    public override float SlowUpdate(float tickSizes)
    {
        UpdatePopulation();
        // Only an exactly full pack resets the timer, and the first spawn waits the initial 999 s.
        if (_population == MaxPackSize)
        {
            _timeTillRespawn = RespawnDelay;
        }
        _timeTillRespawn -= tickSizes;
        if (_timeTillRespawn > 0)
        {
            return 1;
        }
        TryRespawn();
        return 1f;
    }

    private void TryRespawn()
    {
        var newPackMember = MemberSpawnConfig.Spawn(transform.position, Quaternion.identity, 1);
        _packObjects.Add(newPackMember);
    }

    private void UpdatePopulation()
    {
        for (int i = 0; i < _packObjects.Count; i++)
        {
            var individual = _packObjects[i];
            if (individual == null || !individual.activeInHierarchy)
            {
                _packObjects.RemoveAt(i);
                // Stepping the index back keeps the element that shifted into slot i from being
                // skipped.
                i--;
            }
        }
        _population = _packObjects.Count;
    }
}
