/*
 * Tracks an object with EntityTracker in the same way as MemoryObject, but without a SlowUpdate,
 * so its cached position changes only through OnNetInstantiate or ResetEntity. OnNetInstantiate
 * resets the entity, which registers it and fires PositionChanged, then caches the position and
 * fires it a second time. OnNetDestroy deregisters it and clears _initialized. Unlike
 * MemoryObject, no server check guards the reset here.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MemoryObjectStatic : HurtMonoBehavior, IPerceivableObject, INameKeyProvider, ITrackedObject
{
    [SerializeField, LocalizationKey]
    private string _nameKey = string.Empty;
    public List<ETrackedObject> Tags;

    protected EntityStats EntityStats;

    public string NameKey
    {
        get
        {
            return this._nameKey;
        }
    }

    public ITrackedObject Owner { get; private set; }

    private bool _initialized;
    private Vector3 _lastPosition;
    private int _uid;

    private EntityReferenceCache __refCache;

    public Action<ITrackedObject> PositionChanged { get; set; }

    public void ResetUID()
    {
        // int.MinValue marks the UID as unset until the next Register.
        this._uid = int.MinValue;
    }

    public List<ETrackedObject> GetTags()
    {
        return this.Tags;
    }

    public GridPos GetGridPosition()
    {
        return EntityTracker.Instance.GetGridPos(this.GetCachedPosition());
    }

    public Vector3 GetCachedPosition()
    {
        return this._lastPosition;
    }

    public int GetUID()
    {
        return this._uid;
    }

    public GameObject GetGameObject()
    {
        // Returns null for inactive objects as well as destroyed ones.
        if (this.gameObject == null || !this.gameObject.activeInHierarchy) return null;
        return this.gameObject;
    }

    public EntityReferenceCache ReferenceCache
    {
        get
        {
            // The component is looked up or added only on first access, then reused.
            if (__refCache == null)
                __refCache = gameObject.GetOrAddComponent<EntityReferenceCache>();

            return __refCache;
        }
    }

    public EntityStats GetEntityStats()
    {
        return this.EntityStats;
    }

    protected virtual void Awake()
    {
        this.EntityStats = base.GetComponent<EntityStats>();
    }

    public void OnNetInstantiate()
    {
        this.ResetEntity();
        this._lastPosition = this.transform.position;
        this.PositionChanged(this);
    }

    public void ResetEntity(bool clearTags = false)
    {
        if (this._initialized)
        {
            // A second reset without OnNetDestroy is only logged; registration still happens
            // again.
            Debug.LogError("Tried to reset entity but it has not been disposed properly!", this.gameObject);
        }
        this._initialized = true;
        this._uid = EntityTracker.Instance.Register(this);
        this.Owner = null;
        this._lastPosition = this.transform.position;
        // This call has no null check, so PositionChanged must be set before ResetEntity runs.
        this.PositionChanged(this);
    }

    public void OnNetDestroy()
    {
        if (!this._initialized)
        {
            // Only an initialized object is deregistered, so repeated destroy calls do nothing.
            return;
        }
        this._initialized = false;
        if (EntityTracker.HasInstance())
        {
            EntityTracker.Instance.Deregister(this._uid, this);
        }
    }
}
