/// <summary>
/// Base class for effects that are applied to and removed from an EntityStats target. It adds
/// overloads that pass EntityEffectSourceData.None, a source key that defaults to the effect
/// itself, a team-based friendly fire check and a plain reference count.
/// </summary>
[AOTClone(TypeOverride = typeof(IEntityEffect), PublicOnly = true, RecursiveClone = true, DoCopy = false)]
public abstract class EntityEffectBase : IEntityEffect, IRefCounted
{
    protected object _sourceKey;

    public abstract float Apply(EntityStats target, EntityEffectSourceData sourceData, EHitboxItem hitbox = EHitboxItem.None, float weight = 1f);

    public abstract void Remove(EntityStats target, EntityEffectSourceData sourceData, EHitboxItem hitbox = EHitboxItem.None);

    public void SetSourceKey(object state)
    {
        _sourceKey = state;
    }

    protected object GetSourceKey()
    {
        // Without a key set through SetSourceKey, the effect instance itself serves as the key.
        return _sourceKey ?? this;
    }
    
    public bool CheckFriendlyFire(bool checkHostileFire, EntityEffectSourceData sourceData, EntityStats target)
    {
        // The team check runs only when friendly fire is off, checkHostileFire is not set,
        // and the source is a different object than the target.
        if (!checkHostileFire && !Singleton<GameManager>.Instance.ServerConfig.FriendlyFire && sourceData.EntitySource != null && sourceData.EntitySource != target.gameObject)
        {
            EntityReferenceCache byTransform = RefTrackedBehavior<EntityReferenceCache>.GetByTransform(target.transform);
            EntityReferenceCache byTransform2 = RefTrackedBehavior<EntityReferenceCache>.GetByTransform(sourceData.EntitySource.transform);
            // Blocks the effect only when both objects have cached references and share the same
            // team id, and a shared team id of 0 does not block.
            if (byTransform != null && byTransform2 != null && byTransform.PlayerStatManager.TeamId != 0 && byTransform.PlayerStatManager.TeamId == byTransform2.PlayerStatManager.TeamId) {
                return false;
            }
        }
        return true;
    }

    public float Apply(EntityStats target, EHitboxItem hitbox = EHitboxItem.None, float weight = 1f)
    {
        return Apply(target, EntityEffectSourceData.None, hitbox, weight);
    }

    public void Remove(EntityStats target, EHitboxItem hitbox = EHitboxItem.None)
    {
        Remove(target, EntityEffectSourceData.None, hitbox);
    }

    public abstract EntityFluidEffectKey GetEffectKey();

    private int _refCount;

    public int Acquire()
    {
        _refCount++;
        return _refCount;
    }

    /// <summary>
    /// Returns true once the count drops to zero or below. The count is not clamped, so extra
    /// releases drive it negative.
    /// </summary>
    public bool Release()
    {
        _refCount--;
        return (_refCount <= 0);
    }
}
