/*
 * Gates a wrapped effect per entity on a raycast from the entity's centre along the sun ray
 * direction, applying or removing it on each Apply. Casts are cached per entity and redone after
 * CheckTimeLimit seconds or after a move beyond CheckDistanceLeash. Remove drops both the effect
 * and the cache entry.
 */
using System.Collections.Generic;
using UnityEngine;
using ParadoxNotion.Design;

/// <summary>
/// Performs a cast in world space for scripted Entity Effects. Separates entity casting from sky based casting, 
/// which is common in sun casting and other applications.
/// </summary>
[Name("Entity Effects/Sun Raycast")]
public class SunRaycastBiomeEntityEffect : BiomeEntityEffect {

    public LayerMask Mask;
    public bool InvertCast = false;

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
    /// Holds each entity's last cast; entries go away only in Remove.
    /// </summary>
    private Dictionary<EntityStats, RaycastEntityState> _cache = new Dictionary<EntityStats, RaycastEntityState>();

    public override void Apply(EntityStats stats, float strength)
    {
        RaycastEntityState cachedData;
        if (!_cache.TryGetValue(stats, out cachedData)) {
            cachedData = Check(stats);
            _cache.Add(stats, cachedData);
        }            

        // Either condition forces a new cast; with a limit of 1, a cast made at time 5.0 is reused
        // until the time passes 6.0.
        if ((Time.time > cachedData.CheckTime + CheckTimeLimit) 
            || (cachedData.CheckPosition - stats.transform.position).sqrMagnitude > CheckDistanceLeash * CheckDistanceLeash) {
            cachedData = Check(stats);
            _cache[stats] = cachedData;
        }

        // With InvertCast false the effect is applied when nothing blocks the ray and removed when
        // something does.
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

        Vector3 sunRay;
        // The server reads the direction from TODServer, which needs UpdateCelestials to have run;
        // clients read it from TOD_Sky.
        if (uLink.Network.isServer) {
            sunRay = Singleton<TODServer>.Instance.GetSunRayDirection();
        }
        else {
            sunRay = Singleton<TOD_Sky>.Instance.GetSunRayDirection();
        }

        RaycastHit hit;
        bool result = Physics.Raycast(checkPos, sunRay, out hit, Distance, Mask);

        if (result) {
            Debug.DrawLine(checkPos, hit.point, Color.red, CheckTimeLimit);
        }
        else {
            Debug.DrawLine(checkPos, checkPos + (sunRay * Distance), Color.blue, CheckTimeLimit);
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
