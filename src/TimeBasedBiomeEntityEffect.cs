using System.Collections.Generic;
using UnityEngine;
using ParadoxNotion.Design;

/// <summary>
/// Bends Entity Effect strength over the normalized graph of Game Time. Graph goes from 0-1, scaled to 1 day of time.
/// Don't edit entity effect inside this object.
/// </summary>
[Name("Entity Effects/Time Based")]
public class TimeBasedBiomeEntityEffect : BiomeEntityEffect, IProxyResolutionCallback {
    /// <summary>
    /// The default flat curve at 1 leaves strength unchanged across the whole day.
    /// </summary>
    public AnimationCurve TimeMultiplier = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));

    public override void Apply(EntityStats stats, float strength)
    {
        // An unassigned effect is skipped silently here. Only proxy resolution logs a warning for
        // it.
        if (Effect == null) {
            return;
        }

        float time = Singleton<TimeManager>.Instance.GetBiasedTime();
        // Maps 0..24 hours onto the curve's 0..1 axis. For example, 18:00 becomes 0.75.
        float timeScaled = time / 24.0f;

        float weight = TimeMultiplier.Evaluate(timeScaled);

        Effect.Apply(stats, EHitboxItem.None, weight * strength);
    }

    public override void Remove(EntityStats stats)
    {
        if (Effect == null) {
            return;
        }

        Effect.Remove(stats, EHitboxItem.None);
    }

    /// <summary>
    /// Hides the base method, so it runs only when called through this type or the interface.
    /// </summary>
    public new void ResolveProxyReferences()
    {
        if (Effect == null) {
            Debug.LogWarning("Effect was null on TimeBasedBiomeEntityEffect!");
            return;
        }

        Singleton<RuntimeHurtDB>.Instance.ResolveProxyReferencesForObject(Effect);
    }
}
