// Enforces Antilag rules, tracks orphaned Antilag hints

using System.Collections.Generic;
using UnityEngine;

[SDKScript]
public class EventHitboxHint
{
    public NetworkEntityManagerBase SourceObject;
    public EHitboxItem Hitbox;
    public int TargetEntityTime;
    public HNetworkViewID TargetView;
    public byte ProjectionAge;
    public int LaunchTime;
    public int Hash;
    public float ExpireTime;
    public HitboxHistoryManager HitboxManager;
    public EHitboxItem ServerHitbox;
    public Transform ServerTransform;
    public Vector3 AntilagPosition;
    public Quaternion AntilagRotation;
    public GameObject ServerHitboxConfig;
    public RaycastHit ValidatedHit;
    public bool Consumed;
    public int EventIndex;
    public HitboxIdentifier HitboxIdentifier;
    public Vector3 ImpactPositionEntityOffset; // position the client is colliding with in their hitboxes

    public override string ToString()
    {
        return $"Source: {SourceObject.gameObject.name}, Hitbox: {Hitbox}, Target: {HitboxManager.gameObject.name}, ProjectionAge: {ProjectionAge}, Hash: {Hash}, EventIndex: {EventIndex}";
    }
}

/// <summary>
/// Server store of client hit hints, looked up by hash and expired after about 5 seconds.
/// </summary>
public class AntilagHintManager : SingletonSlowUpdater<AntilagHintManager>
{
    private const float EVENT_HINT_EXPIRE_TIME = 5;
    /// <summary>
    /// Zero means the projection age must match exactly.
    /// </summary>
    private const int AGE_CAST_ALLOWANCE = 0;

    private readonly Dictionary<int, EventHitboxHint> _hintLookup = new Dictionary<int, EventHitboxHint>();
    private readonly Queue<EventHitboxHint> _expireQueue = new Queue<EventHitboxHint>();

    public EventHitboxHint GetHint(int hash, int projectionAge = 0)
    {

        EventHitboxHint hint;

        if (this._hintLookup.TryGetValue(hash, out hint))
        {
            // A hint that is consumed or has a mismatched age returns null. A missing hash also
            // returns null.
            if (Mathf.Abs(hint.ProjectionAge - projectionAge) <= AGE_CAST_ALLOWANCE && !hint.Consumed)
            {
                if (hint.HitboxManager != null)
                {
                    // This is where we update our hitbox data to where the server thinks it should have been when the shot was fired
                    // Where we call the antilag rewind calculations
                    hint.HitboxManager.PrepareRewind(hint.ServerHitbox, hint.TargetEntityTime, out hint.AntilagPosition, out hint.AntilagRotation, out hint.ServerHitboxConfig, out hint.ServerTransform, out hint.HitboxIdentifier);
                }
            }
            else
                return null;
        }
        return hint;
    }

    public override float SlowUpdate(float tickSizes)
    {
        // Reports how many hints expired, multiplied by the expiry time. This is zero when nothing
        // expired.
        return this.ExpireEvents() * AntilagHintManager.EVENT_HINT_EXPIRE_TIME;
    }

    private int ExpireEvents()
    {
        int expiredCount = 0;
        // The queue is ordered by insert time, and each hint gets the same lifetime, so it can
        // stop at the first hint that has not expired.
        while (this._expireQueue.Count > 0 && this._expireQueue.Peek().ExpireTime < Time.time)
        {
            EventHitboxHint dequeued = _expireQueue.Dequeue();
            EventHitboxHint queued;
            // A later hint with the same hash overwrites the entry in the dictionary, so only the
            // entry that is still this queued hint is removed and released.
            if (this._hintLookup.TryGetValue(dequeued.Hash, out queued) && ReferenceEquals(queued, dequeued))
            {
                this._hintLookup.Remove(dequeued.Hash);
                Singleton<ClassInstancePool>.Instance.ReleaseInstanceExplicit<EventHitboxHint>(queued);
            }
            expiredCount++;
        }
        return expiredCount;
    }

    public void ReadEventHints(NetworkEntityManagerPlayerServer entityManager, uLink.BitStream stream, int messageTime)
    {
        var count = stream.ReadByte();
        for (var i = 0; i < count; i++)
        {
            var eventHint = Singleton<ClassInstancePool>.Instance.GetNewInstance<EventHitboxHint>();
            eventHint.TargetView = new HNetworkViewID(stream);
            // The byte holds a signed offset from −128 to +127 ticks from the message time.
            eventHint.TargetEntityTime = messageTime + (stream.ReadByte() - 128);
            var hitAndSlot = stream.ReadUInt16();
            // The low 8 bits hold the hitbox and the high 8 bits hold the event index.
            eventHint.Hitbox = (EHitboxItem)(hitAndSlot & 0xFF);
            eventHint.EventIndex = hitAndSlot >> 8;
            eventHint.SourceObject = entityManager;
            eventHint.ProjectionAge = stream.ReadByte();
            eventHint.ImpactPositionEntityOffset = stream.ReadUInt32().UnPackVectorFromUInt();
            eventHint.LaunchTime = messageTime - eventHint.ProjectionAge;
            // Adding 1 to the launch time must match the hash the projectile side computes, or
            // lookups will miss.
            eventHint.Hash = CalculateHash(eventHint.LaunchTime + 1, entityManager.networkView.viewID.Id, eventHint.EventIndex);
            eventHint.ExpireTime = Time.time + EVENT_HINT_EXPIRE_TIME;
            eventHint.Consumed = false;
            var view = Singleton<HNetworkManager>.Instance.FindView(eventHint.TargetView);
            // A hint whose view is unknown is dropped without being released to the pool.
            if (view == null)
            {
                try
                {
                    Debug.Log($"Network view not found for antilag hint\n{eventHint}");
                }
                catch (System.Exception ex)
                {
                    Debug.LogError($"Error occured trying to write networkView not found error\n{ex}");
                }
            }
            else
            {
                var targetEntityManager = RefTrackedBehavior<NetworkEntityManagerBase>.GetByTransform(view.transform);
                if (targetEntityManager != null)
                {
                    // Limits the rewind to at most AntilagRewindAllowance ticks before the
                    // target's current time, and never ahead of it.
                    eventHint.TargetEntityTime = Mathf.Clamp(eventHint.TargetEntityTime, targetEntityManager.EntityTime - GameManager.Instance.ServerConfig.AntilagRewindAllowance, targetEntityManager.EntityTime);
                }
                eventHint.HitboxManager = view.GetComponent<HitboxHistoryManager>();
                if (eventHint.HitboxManager != null)
                {
                    // An unknown hitbox falls back to the default one.
                    eventHint.ServerHitbox = !eventHint.HitboxManager.HasHitbox(eventHint.Hitbox) ? eventHint.HitboxManager.DefaultHitbox : eventHint.Hitbox;
                }
                AddHint(eventHint);
            }
        }
    }

    public static int CalculateHash(int time, int viewId, int eventIndex)
    {
        // Packs time into 11 bits, view into 11 and event into 8. Negative inputs give negative
        // parts, and values that differ by 2048 collide.
        var hash = time % 2048 + ((viewId % 2048) << 11) + ((eventIndex % 256) << 22); // 2048 * 2048 * 256 = exactly 30 bits
        // Zero is reserved as the invalid hash, so it is moved to 1.
        if (hash == 0)
        {
            Debug.Log("Created a projectile hash with a value of 0 (invalid) so incrementing");
            hash++;
        }
        return hash;
    }

    private void AddHint(EventHitboxHint hint)
    {
        this._hintLookup[hint.Hash] = hint;
        this._expireQueue.Enqueue(hint);
    }
}
