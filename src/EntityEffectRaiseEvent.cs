/*
 * Wraps a single entity event as an effect that raises it on the target when applied or, after
 * RaiseOnRemove is called, only when removed. It passes null source data to HandleEvent, has no
 * effect key and ignores source keys.
 */
using ParadoxNotion.Design;

[SDKScript]
public class EntityEffectRaiseEvent : IEntityEffect, IRefCounted
{
    private readonly EntityEventData _eventData;
    private bool _raiseOnRemove;
    
    public EntityEffectRaiseEvent(EntityEventData eventData)
    {
        _eventData = eventData;
    }

    /// <summary>
    /// Returns this so the call can be chained onto the constructor.
    /// </summary>
    public EntityEffectRaiseEvent RaiseOnRemove()
    {
        _raiseOnRemove = true;
        return this;
    }

    public float Apply(EntityStats target, EHitboxItem hitbox = EHitboxItem.None, float weight = 1f)
    {
        Apply(target, null, hitbox, weight);
        // The result is always 0.
        return 0f;
    }

    public void Remove(EntityStats target, EHitboxItem hitbox = EHitboxItem.None)
    {
        Remove(target, null, hitbox);
    }

    public float Apply(EntityStats target, EntityEffectSourceData sourceData, EHitboxItem hitbox = EHitboxItem.None, float weight = 1f)
    {
        if (!_raiseOnRemove)
        {
            target.HandleEvent(_eventData, null);
        }
        return 0f;
    }

    public void Remove(EntityStats target, EntityEffectSourceData sourceData, EHitboxItem hitbox = EHitboxItem.None)
    {
        if (_raiseOnRemove)
        {
            target.HandleEvent(_eventData, null);
        }
    }

    public void SetSourceKey(object state)
    {
    }

    public EntityFluidEffectKey GetEffectKey()
    {
        return null;
    }

    public IEntityEffect Clone()
    {
        // Clones the event data and copies the raise-on-remove flag. The clone's reference count
        // starts at zero.
        return new EntityEffectRaiseEvent(_eventData.TryClone()) { _raiseOnRemove = _raiseOnRemove };
    }

    private int _refCount;

    public int Acquire()
    {
        _refCount++;
        return _refCount;
    }

    public bool Release()
    {
        _refCount--;
        return (_refCount <= 0);
    }
}
