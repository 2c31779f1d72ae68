/*
 * Reference-counted list of entity effects; when Release brings the count to zero or below, each
 * effect goes back to the class instance pool.
 */
using System.Collections.Generic;
using UnityEngine;

public class EffectsContainer : IRefCounted {
    public readonly List<IEntityEffect> Effects = new List<IEntityEffect>();
    private int _refCount;

    public int Acquire() {
        _refCount += 1;
        return _refCount;
    }

    public bool Release() {
        _refCount -= 1;

        // Release returns true only when it reset the container.
        var shouldReset = _refCount <= 0;
        if (shouldReset) {
            Reset();
        }

        return shouldReset;
    }

    void Reset() {
        for (int i = 0; i < Effects.Count; i++) {
            Singleton<ClassInstancePool>.Instance.ReleaseInstance(Effects[i]);
        }
        Effects.Clear();
    }
}
