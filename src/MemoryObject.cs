/*
 * Registers a networked object with EntityTracker and reports its position through the
 * PositionChanged callback. On the server, NetworkStart calls ResetEntity, which gets a UID,
 * caches the position and fires PositionChanged once. SlowUpdate fires it again only after the
 * object has moved at least LeashDistance from the cached position. OnNetDestroy deregisters and
 * clears _initialized, so resets and destroys are meant to alternate, and subclasses extend this
 * through OnEntityReset and SlowUpdate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MemoryObject : SlowUpdater, IPerceivableObject, INameKeyProvider, ITrackedObject
{
    [LocalizationKey, SerializeField]
    private string _nameKey = string.Empty;
    public List<ETrackedObject> Tags;

    public float LeashDistance = 1f;

    private bool _initialized;

    protected Vector3 LastPosition;

    private int _uid;

    protected EntityStats EntityStats;

    public string NameKey
    {
        get
        {
            return this._nameKey;
        }
    }

    public ITrackedObject Owner { get; private set; }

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
        return this.LastPosition;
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

    public override void NetworkStart()
    {
        if (!uLink.Network.isServer) return;

        this.ResetEntity();
    }

    public void ResetEntity(bool clearTags = false)
    {
        if (this._initialized)
        {
            // A second reset without OnNetDestroy in between is only logged; it still registers
            // again for a new UID.
            Debug.LogError("Tried to reset entity but it has not been disposed properly!", this.gameObject);
        }
        this._initialized = true;
        this._uid = EntityTracker.Instance.Register(this);
        this.Owner = null;
        this.LastPosition = this.transform.position;
        // This call has no null check, so PositionChanged must be assigned before ResetEntity
        // runs.
        this.PositionChanged(this);

        OnEntityReset();
    }

    protected virtual void OnEntityReset()
    {
    }

    public override float SlowUpdate(float delta)
    {
        if (this.PositionChanged == null) return 0;
        Vector3 diffenceVector = this.transform.position - this.LastPosition;
        // Squared lengths are compared: with LeashDistance 1, a move of 0.9 (0.81) is ignored and
        // a move of 1.2 (1.44) is reported.
        if (diffenceVector.sqrMagnitude < this.LeashDistance * this.LeashDistance) return 0;

        this.LastPosition = this.transform.position;
        this.PositionChanged(this);

        return 0.2f;
    }

    public override void OnNetDestroy()
    {
        // Only an initialized object is deregistered, so repeated destroy calls do nothing.
        if (!this._initialized)
        {
            return;
        }
        this._initialized = false;
        if (EntityTracker.HasInstance())
        {
            EntityTracker.Instance.Deregister(this._uid, this);
        }
        base.OnNetDestroy();
    }

    public void SetOwner(ITrackedObject newOwner)
    {
        this.Owner = newOwner;
    }
}
