/*
 * Exposes the current set of binary effects, an invalidation callback, a reset, and a destroying
 * flag.
 */
using System.Collections.Generic;

public interface IBinaryEffectManager
{
    System.Action Invalidated { get; set; }

    HashSet<EntityBinaryEffect> GetCurrentBinaryEffects();
    void ResetInternal();
    bool IsDestroying { get; }
}
