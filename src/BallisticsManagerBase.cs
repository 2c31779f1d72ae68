/*
 * Defines the projectile scatter patterns and the abstract ballistics singleton whose client and
 * server subclasses resolve instant hits and spawn projectiles. Scatter offsets are built once per
 * pattern and projectile count, then served from a two-level cache. Offsets are unit-scale x and y
 * values that the attack configuration multiplies into Euler angles, so patterns hold no degrees
 * themselves. The event-hint and projectile methods here throw unless a subclass overrides them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using uLink;
using UnityEngine.Networking;

public enum EProjectileScatterPattern {
    Single,
    Fan,
    DistrubtedCircle,
    VerticalFan,
    HorizontalFan
}

public abstract class BallisticsManagerBase : Singleton<BallisticsManagerBase> {
    /// <summary>
    /// φ ≈ 1.618; GenerateDistributedCircle divides a full turn by its square, which gives about
    /// 137.5 degrees between successive points.
    /// </summary>
    public static float GoldenRatio = (float)(Math.Sqrt(5.0) + 1.0) / 2f;
    /// <summary>
    /// Outer key is the pattern, inner key the projectile count; GetScatterPattern fills it lazily
    /// and nothing here removes entries.
    /// </summary>
    public Dictionary<EProjectileScatterPattern, Dictionary<int, List<Vector3>>> _scatterPatternCache = new Dictionary<EProjectileScatterPattern, Dictionary<int, List<Vector3>>>();

    public abstract void FireInstant(Vector3 origin, Quaternion quaternion, CharacterAttackInstantSettings castSettings, EntityReferenceCache effects, int eventIndex, ImpactDataContext hit);

    public virtual void WriteEventHints(uLink.BitStream bitStream, int messsageTime) {
        throw new NotImplementedException();
    }

    public virtual void ReadEventHints(NetworkEntityManagerPlayerServer networkEntityManagerPlayerServer, uLink.BitStream stream, int messageTime) {
        throw new NotImplementedException();
    }

    public virtual void FireProjectile(Vector3 camPosition, Quaternion camDirection, CharacterAttackProjectileCastSettings InstantAttackSettings, EntityReferenceCache _refCache, EntityFluidEffectKey PrimaryType, EffectsContainer AttackEffects, float powerScale, int eventIndex, int eventHash, IInitializeProjectileCallback callback = null, ItemObject sourceItem = null) {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Each cast throws InvalidCastException when the singleton is the other subclass, so Client is
    /// only usable where the client manager is installed and Server only where the server manager
    /// is.
    /// </summary>
    public BallisticsManagerClient Client() {
        return (BallisticsManagerClient)this;
    }

    public BallisticsManagerServer Server() {
        return (BallisticsManagerServer)this;
    }

    /// <summary>
    /// Returns the cached list itself, not a copy, so a caller that edits it changes every later
    /// shot with the same pattern and count.
    /// </summary>
    public List<Vector3> GetScatterPattern(EProjectileScatterPattern pattern, int projectileCount) {
        Dictionary<int, List<Vector3>> patternData;
        if (!_scatterPatternCache.TryGetValue(pattern, out patternData)) {
            patternData = new Dictionary<int, List<Vector3>>();
            _scatterPatternCache[pattern] = patternData;
        }

        List<Vector3> data;
        if (!patternData.TryGetValue(projectileCount, out data)) {
            data = GeneratePattern(pattern, projectileCount);
            patternData[projectileCount] = data;
        }

        return data;
    }



    /// <summary>
    /// Offsets are in a unit range: the fans span -0.5 to 0.5, so 3 projectiles give -0.5, 0, 0.5.
    /// Fan uses the same offsets as HorizontalFan.
    /// </summary>
    private List<Vector3> GeneratePattern(EProjectileScatterPattern pattern, int projectileCount) {
        var result = new List<Vector3>(projectileCount);
        // Single, or any pattern with one projectile, yields zero offsets, which also keeps the
        // fans from dividing by projectileCount - 1 = 0. A count of 0 yields an empty list.
        if (pattern == EProjectileScatterPattern.Single || projectileCount == 1) {
            for (var i = 0; i < projectileCount; i++) {
                result.Add(Vector3.zero);
            }
            return result;
        }

        if (pattern == EProjectileScatterPattern.DistrubtedCircle) {
            GenerateDistributedCircle(projectileCount, result);
        }

        // VerticalFan spreads along x, which FireProjectile turns into pitch; with 2 projectiles
        // the step is 1 / 1, giving -0.5 and 0.5.
        if (pattern == EProjectileScatterPattern.VerticalFan) {
            for (var i = 0; i < projectileCount; i++) {
                result.Add(new Vector3(-0.5f + (1.0f / (projectileCount - 1)) * i, 0, 0));
            }
        }

        if (pattern == EProjectileScatterPattern.HorizontalFan || pattern == EProjectileScatterPattern.Fan) {
            for (var i = 0; i < projectileCount; i++) {
                result.Add(new Vector3(0, -0.5f + (1.0f / (projectileCount - 1)) * i, 0));
            }
        }

        return result;
    }

    /// <summary>
    /// Point i sits at radius CalcRadius(i, n) and angle 2π·i/φ², a golden-angle spiral that fills
    /// the unit disc evenly. forwardFacing puts the disc in the x–y plane, otherwise in x–z. Points
    /// are appended to whatever the list already holds.
    /// </summary>
    public static void GenerateDistributedCircle(int projectileCount, List<Vector3> result, bool forwardFacing = true) {
        for (var i = 1; i <= projectileCount; i++) {
            var radius = (float)CalcRadius(i, projectileCount);
            var heading = Math.PI * 2 * i / (GoldenRatio * GoldenRatio);
            result.Add(forwardFacing
                ? new Vector3(radius * Mathf.Cos((float) heading), radius * Mathf.Sin((float) heading), 0)
                : new Vector3(radius * Mathf.Cos((float) heading), 0, radius * Mathf.Sin((float) heading)));
        }
    }

    /// <summary>
    /// Index runs 1..total, so the last point lands on radius 1; with total 4, index 1 gives
    /// sqrt(0.5)/sqrt(3.5) ≈ 0.38.
    /// </summary>
    private static double CalcRadius(int index, int total) {
        return Math.Sqrt(index - 0.5f) / Math.Sqrt(total - 0.5f);
    }
}
