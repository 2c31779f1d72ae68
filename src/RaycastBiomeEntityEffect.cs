/*
 * Applies or removes a wrapped effect per entity, based on a physics raycast from the entity's
 * centre along the fixed Direction. Results are cached per entity and cast again only when the
 * cached result is older than CheckTimeLimit seconds or the entity has moved beyond
 * CheckDistanceLeash. Remove takes the wrapped effect off and drops the cache entry.
 */
using System.Collections.Generic;
using UnityEngine;
using ParadoxNotion.Design;

/// <summary>
/// Performs a cast in world space for scripted Entity Effects. Separates entity casting from sky based casting, 
/// which is common in sun casting and other applications.
/// </summary>
[Name("Entity Effects/Naive Raycast")]
public class RaycastBiomeEntityEffect : BiomeEntityEffect {

    public LayerMask Mask;
    public bool InvertCast = false;

    public Vector3 Direction = new Vector3(0.0f, -1.0f, 0.0f);
    public float Distance = 100.0f;

    public float CheckTimeLimit = 1.0f;
    public float CheckDistanceLeash = 1.0f;

    private struct RaycastEntityState
    {
        public float CheckTime;
        public Vector3 CheckPosition;
        public bool Result;
    }

    /// <summary>
    /// Stores each entity's last cast result, time and position; entries are dropped only in
    /// Remove.
    /// </summary>
    private Dictionary<EntityStats, RaycastEntityState> _cache = new Dictionary<EntityStats, RaycastEntityState>();

    public override void Apply(EntityStats stats, float strength)
    {
        RaycastEntityState cachedData;
        if (!_cache.TryGetValue(stats, out cachedData)) {
            cachedData = Check(stats);
            _cache.Add(stats, cachedData);
        }            

        // The leash is compared squared: with a leash of 1, moving more than 1 unit since the last
        // cast triggers a new one.
        if ((Time.time > cachedData.CheckTime + CheckTimeLimit) 
            || (cachedData.CheckPosition - stats.transform.position).sqrMagnitude > CheckDistanceLeash * CheckDistanceLeash) {
            cachedData = Check(stats);
            _cache[stats] = cachedData;
        }

        // With InvertCast false the effect applies when the ray hits nothing within Distance; with
        // InvertCast true it applies only on a hit.
        if (cachedData.Result == InvertCast) {
            Effect.Apply(stats, EHitboxItem.None, strength);
        }
        else {
            Effect.Remove(stats, EHitboxItem.None);
        }
    }

    private RaycastEntityState Check(EntityStats stats)
    {
        Vector3 checkPos = stats.GetWorldspaceCentre();

        RaycastHit hit;
        bool result = Physics.Raycast(checkPos, Direction, out hit, Distance, Mask);

        if (result) {
            // The debug lines stay visible for CheckTimeLimit, the same span as a cached result:
            // red up to the hit point, blue for a miss.
            Debug.DrawLine(checkPos, hit.point, Color.red, CheckTimeLimit);
        }
        else {
            Debug.DrawLine(checkPos, checkPos + (Direction * Distance), Color.blue, CheckTimeLimit);
        }

        return new RaycastEntityState() {
            CheckPosition = checkPos,
            CheckTime = Time.time,
            Result = result
        };
    }

    public override void Remove(EntityStats stats)
    {
        Effect.Remove(stats, EHitboxItem.None);
        _cache.Remove(stats);
    }
}
