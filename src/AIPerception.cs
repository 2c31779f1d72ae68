/*
 * Builds and maintains one creature's relationships with the things it perceives. Each SlowUpdate
 * clears the perception buffer and tests every tracked player against the attached sensors through
 * AttemptPerception. RefreshRelationships then decays creature relationships that were not
 * perceived in that pass and drops those flagged ForeverInvalid. Perceive is the shared entry
 * point: it asks the IRelationshipBuilder for a new relationship the first time a UID is seen and
 * otherwise ticks the existing one. It raises enemy or food callbacks only for UIDs not already in
 * the buffer. The file also holds FixedSizedQueue, a queue that trims itself to a maximum length
 * on Enqueue.
 */
using System;
using System.Collections.Generic;


using Hurtworld;

using UnityEngine;


public class AIPerception : SlowUpdaterRefTracked<AIPerception>
{
    // Fields
    public bool IsDebug;
    /// <summary>
    /// UIDs perceived since the last SlowUpdate began. Perceive uses it to avoid repeat callbacks,
    /// and RefreshRelationships uses it to tell which relationships were not seen.
    /// </summary>
    private List<int> _culledPerceptionBuffer;
    private Dictionary<string, AIIRelationship> _groupRelationships;
    /// <summary>
    /// Largest Range among the sensors found in Awake, or zero if there are none.
    /// </summary>
    private float _maxRange;
    private IRelationshipBuilder _relationshipBuilder;
    private ISensor[] _sensors;
    /// <summary>
    /// Relationships keyed by the perceived object's UID. The GetRelationship overloads and
    /// GetNearestRelationships read only this map, not the group map.
    /// </summary>
    private Dictionary<int, AIIRelationship> _singularRelationships;
    private Transform _transform;
    /// <summary>
    /// Created on first use in RefreshRelationships and reused, so removals can be collected
    /// without modifying the dictionary while it is being enumerated.
    /// </summary>
    private List<int> _removalBuffer;
    public float ThinkSpeed = 1f;

    // Methods
    public List<int> GetCurrentPerceptionBuffer()
    {
        return this._culledPerceptionBuffer;
    }

    public AIRelationshipPlace GetRelationship(GridPos gridPos)
    {
        return null;
    }

    /// <summary>
    /// Skips the sensor test in AttemptPerception and perceives the target directly.
    /// </summary>
    public AIIRelationship ForcePercieve(IPerceivableObject target)
    {
        return this.Perceive(target);
    }

    /// <summary>
    /// _removalBuffer is checked for null because it is only created by the first
    /// RefreshRelationships call.
    /// </summary>
    public void ResetInternal()
    {
        this._groupRelationships.Clear();
        this._singularRelationships.Clear();
        this._culledPerceptionBuffer.Clear();
        if (this._removalBuffer != null)
        {
            this._removalBuffer.Clear();
        }
    }

    /// <summary>
    /// Results are keyed by squared distance; equal distances get a small step (0.01, larger at
    /// long range) added until the key is unique, because SortedList rejects duplicate keys.
    /// </summary>
    public SortedList<float, AIIRelationshipSingular> GetNearestRelationships(ERelationshipTag objectClass, float range)
    {
        SortedList<float, AIIRelationshipSingular> sortedList = new SortedList<float, AIIRelationshipSingular>();
        using (Dictionary<int, AIIRelationship>.Enumerator enumerator = this._singularRelationships.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                KeyValuePair<int, AIIRelationship> current = enumerator.Current;
                // Entries are filtered by RelationshipType and each match is cast to
                // AIIRelationshipSingular, so the cast throws if a matching entry does not
                // implement that type.
                if (current.Value.RelationshipType == objectClass)
                {
                    AIIRelationshipSingular relationship = (AIIRelationshipSingular) current.Value;
                    ITrackedObject source = relationship.Source;
                    // Equals(null) also filters Unity objects that have been destroyed but are
                    // still referenced through the interface.
                    if (source != null && !source.Equals(null))
                    {
                        float sqrMagnitude = (current.Value.LastKnownPosition - this._transform.position).sqrMagnitude;
                        while (sortedList.ContainsKey(sqrMagnitude))
                        {
                            sqrMagnitude = sqrMagnitude + Mathf.Max(0.01f, sqrMagnitude * 1e-6f);
                        }
                        sortedList.Add(sqrMagnitude, relationship);
                    }
                }
            }
        }
        return sortedList;
    }

    /// <summary>
    /// Returns true as soon as any sensor accepts the event; with no sensors it is always false.
    /// </summary>
    public bool CanPerceiveEvent(Vector3 position, float volume = 1f)
    {
        for (int i = 0; i < this._sensors.Length; i++)
        {
            if (this._sensors[i].CanPerceive(position, volume))
            {
                return true;
            }
        }
        return false;
    }

    public List<AIIRelationship> GetAllRelationships()
    {
        List<AIIRelationship> relationships = new List<AIIRelationship>(this._singularRelationships.Values);
        relationships.AddRange(this._groupRelationships.Values);
        return relationships;
    }

    public AIIRelationship GetRelationship(ITrackedObject target)
    {
        // Returns null instead of throwing when the UID has no singular relationship; the int
        // overload below works the same way.
        if (this._singularRelationships.ContainsKey(target.GetUID()))
        {
            return this._singularRelationships[target.GetUID()];
        }
        return null;
    }

    public AIIRelationship GetRelationship(int target)
    {
        if (this._singularRelationships.ContainsKey(target))
        {
            return this._singularRelationships[target];
        }
        return null;
    }

    public AIIRelationship GetRelationship(GameObject target)
    {
        ITrackedObject trackedObject = target.GetComponentByInterface<ITrackedObject>();
        if (trackedObject == null)
        {
            return null;
        }
        return this.GetRelationship(trackedObject);
    }

    public AIIRelationship ForcePercieve(GameObject go)
    {
        IPerceivableObject target = go.GetComponentByInterface<IPerceivableObject>();
        if (target == null)
        {
            Debug.LogWarning("Attempted a ForcePerception on {0} but it doesn't have any tracking on it.");
            return null;
        }
        return this.ForcePercieve(target);
    }

    /// <summary>
    /// Returns null both when there is no relationship and when the relationship is not a T.
    /// </summary>
    public T GetRelationship<T>(ITrackedObject target) where T : class, AIIRelationship
    {
        return this.GetRelationship(target) as T;
    }

    public void Awake()
    {
        this._transform = base.GetComponent<Transform>();
        this._singularRelationships = new Dictionary<int, AIIRelationship>();
        this._groupRelationships = new Dictionary<string, AIIRelationship>();
        this._relationshipBuilder = gameObject.GetComponentByInterface<IRelationshipBuilder>();
        // Sensors are gathered once here, so sensors added afterwards are not consulted.
        this._sensors = gameObject.GetComponentsByInterfaceInChildren<ISensor>(false);
        this._culledPerceptionBuffer = new List<int>();
        for (int i = 0; i < this._sensors.Length; i++)
        {
            if (this._sensors[i].Range > this._maxRange)
            {
                this._maxRange = this._sensors[i].Range;
            }
        }
    }

    protected override void OnNetInstantiate()
    {
        base.OnNetInstantiate();
        // Clears all state so a newly network-instantiated object starts with no relationships or
        // perceptions.
        this._singularRelationships.Clear();
        this._groupRelationships.Clear();
        this._culledPerceptionBuffer.Clear();
    }

    public override float SlowUpdate(float tickSizes)
    {
        float playerCount;
        // Cleared before the player pass so the repeat-callback check starts fresh for this pass.
        this._culledPerceptionBuffer.Clear();
        playerCount = 0f;
        using (Dictionary<Transform, PlayerStatManager>.Enumerator trackedInstances = RefTrackedBehavior<PlayerStatManager>.GetEnumerator())
        {
            while (trackedInstances.MoveNext())
            {
                KeyValuePair<Transform, PlayerStatManager> current = trackedInstances.Current;
                if (this.IsDebug)
                {
                    Debug.DrawLine(this._transform.position, current.Key.position, new Color(0.5f, 0.5f, 0.5f, 0.5f));
                }
                if (current.Value == null)
                {
                    continue;
                }
                // Players are tested at full volume, and AttemptPerception lowers it for
                // crouching.
                this.AttemptPerception(current.Value.RefCache.PerceivableObject, 1f);
                playerCount += 1f;
            }
        }
        // Runs after the player pass so RefreshRelationships can see which UIDs were perceived in
        // it.
        this.RefreshRelationships();
        // The return value grows with player count and is capped: 0 players gives 1, 25 players
        // give 2.5 + 1 = 3.5, and 100 or more players give 11.
        return Math.Min(playerCount / 10f, 10f) + 1f;
    }

    public void AttemptPerception(IPerceivableObject trackedObject, float volume = 1)
    {
        if (trackedObject == null || trackedObject.Equals(null))
        {
            return;
        }
        if (trackedObject.ReferenceCache == null)
        {
            return;
        }
        CharacterMotorSimple motor = trackedObject.ReferenceCache.Motor;
        if (motor != null)
        {
            // A crouching target is perceived at a fifth of the volume, so 1 becomes 0.2. For the
            // hearing sensor this shrinks the squared distance limit by the same factor.
            volume = volume * ((!motor.State.IsCrouching) ? 1f : 0.2f);
        }
        if (this.CanPerceiveEvent(trackedObject.ReferenceCache.Transform.position, volume))
        {
            this.Perceive(trackedObject);
        }
    }

    private AIIRelationship Perceive(IPerceivableObject trackedObject)
    {
        AIIRelationship relationship;
        if (trackedObject == null || trackedObject.Equals(null))
        {
            Debug.LogError(string.Format("Attempting to perceive null trackedObject", new object[0]));
            return null;
        }
        int uid = trackedObject.GetUID();
        if (!this._singularRelationships.ContainsKey(uid))
        {
            // The builder may return null. In that case nothing is stored, and the next perception
            // of this UID tries to build again.
            relationship = this._relationshipBuilder.GenerateRelationship(trackedObject);
            if (relationship != null)
            {
                this._singularRelationships.Add(uid, relationship);
                if (relationship.RelationshipType == ERelationshipTag.Enemy)
                {
                        // First-time callbacks fire only when a relationship is created and
                        // stored, before the per-perception callbacks below.
                        this.OnEnemyPerceivedFirstTime?.Invoke(trackedObject);
                }
                else if (relationship.RelationshipType == ERelationshipTag.Food)
				{
						this.OnFoodPerceivedFirstTime?.Invoke(trackedObject);
				}
            }
        }
        else
        {
            relationship = this._singularRelationships[uid];
            // Sentiment decays toward zero by a thousandth of itself per perception, and not at
            // all near zero. Sentiment 50 gives a delta of -0.05, -200 gives +0.2, and 5 gives 0
            // because its magnitude is under 10.
            float sentimentDelta = -(relationship.CurrentSentiment / 1000f);
            if (Mathf.Abs(relationship.CurrentSentiment) < 10f)
            {
                sentimentDelta = 0f;
            }
            relationship.Tick(this.ThinkSpeed, true, sentimentDelta);
        }
        if (relationship != null)
        {
            // Because of the buffer check, repeat perceptions of the same UID before the next
            // SlowUpdate clears the buffer raise this callback only once.
            if ((relationship.RelationshipType == ERelationshipTag.Enemy && this.OnEnemyPerceived != null) && !this._culledPerceptionBuffer.Contains(trackedObject.GetUID()))
            {
                this.OnEnemyPerceived.Invoke(trackedObject);
            }
            if ((relationship.RelationshipType == ERelationshipTag.Food && this.OnFoodPerceived != null) && !this._culledPerceptionBuffer.Contains(trackedObject.GetUID()))
            {
                this.OnFoodPerceived.Invoke(trackedObject);
            }
        }
        // The UID is added even when no relationship was built, so it still counts as perceived
        // until the buffer is next cleared.
        this._culledPerceptionBuffer.Add(trackedObject.GetUID());
        return relationship;
    }

    private void RefreshRelationships()
    {
        if (this._removalBuffer == null)
        {
            this._removalBuffer = new List<int>();
        }
        else
        {
            this._removalBuffer.Clear();
        }
        using (Dictionary<int, AIIRelationship>.Enumerator enumerator = this._singularRelationships.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                KeyValuePair<int, AIIRelationship> current = enumerator.Current;
                // Only creature relationships are decayed or removed here; other relationship
                // kinds in the map are left untouched.
                AIRelationshipSingularCreature relationship = current.Value as AIRelationshipSingularCreature;
                if (relationship != null)
                {
                    if (relationship.ForeverInvalid)
                    {
                        this._removalBuffer.Add(relationship.UID);
                    }
                    // Relationships not perceived in this pass are ticked with the frame delta,
                    // false and zero sentiment change, unlike the ThinkSpeed tick in Perceive.
                    if (!this._culledPerceptionBuffer.Contains(relationship.UID))
                    {
                        current.Value.Tick(Time.deltaTime, false, 0f);
                    }
                }
            }
        }
        // Removal happens after enumeration because changing a Dictionary while enumerating it
        // throws.
        for (int i = 0; i < this._removalBuffer.Count; i++)
        {
            this._singularRelationships.Remove(this._removalBuffer[i]);
        }
    }

    private void OnDrawGizmosSelected()
    {
        if (!this.IsDebug)
        {
            return;
        }
        List<AIIRelationship> relationships = this.GetAllRelationships();
        foreach (AIIRelationship relationship in relationships)
        {
            if (relationship is AIRelationshipSingularCreature)
            {
                // The colour runs from red at sentiment -1 to green at 1. Color.Lerp clamps, so
                // values beyond that range stay fully red or fully green.
                Debug.DrawLine(this._transform.position, relationship.LastKnownPosition, Color.Lerp(Color.red, Color.green, (relationship.CurrentSentiment + 1f) / 2f));
            }
            if (relationship is AiRelationshipSingularObject)
            {
                if (relationship.RelationshipType == ERelationshipTag.Uncategorised)
                {
                    Debug.DrawLine(this._transform.position, relationship.LastKnownPosition, new Color(0.2f, 0.2f, 0.2f, 0.2f));
                }
                else
                {
                    Debug.DrawLine(this._transform.position, relationship.LastKnownPosition, Color.blue);
                }
            }
            if (relationship is AIRelationshipPlace)
            {
                Debug.DrawLine(this._transform.position, relationship.LastKnownPosition * 50f, new Color(0.2f, 0.2f, 0.2f, 1f));
            }
        }
    }

    /// <summary>
    /// Returns the first LineOfSight among the sensors, or null if there is none; GetHearingSensor
    /// does the same for HearingSensor.
    /// </summary>
    public LineOfSight GetLineOfSightSensor()
    {
        for (int i = 0; i < this._sensors.Length; i++)
        {
            LineOfSight sensor = this._sensors[i] as LineOfSight;
            if (sensor != null)
            {
                return sensor;
            }
        }
        return null;
    }

    public HearingSensor GetHearingSensor()
    {
        for (int i = 0; i < this._sensors.Length; i++)
        {
            HearingSensor sensor = this._sensors[i] as HearingSensor;
            if (sensor != null)
            {
                return sensor;
            }
        }
        return null;
    }
    public Action<IPerceivableObject> OnEnemyPerceived { get; set; }

    public Action<IPerceivableObject> OnFoodPerceived { get; set; }

    public Action<IPerceivableObject> OnFoodPerceivedFirstTime { get; set; }

    public Action<IPerceivableObject> OnEnemyPerceivedFirstTime { get; set; }
}

/// <summary>
/// Enqueue hides the base method with new, so trimming only happens when the call is made through a
/// FixedSizedQueue reference; calls through a Queue&lt;T&gt; reference skip it.
/// </summary>
public class FixedSizedQueue<T> : Queue<T>
{
    // Fields
    private readonly object syncObject = new object();

    // Methods
    public FixedSizedQueue(int size)
    {
        this.Size = size;
    }

    /// <summary>
    /// Adds first, then drops the oldest items until Count is at most Size. With Size 5, a sixth
    /// Enqueue removes the item that was added first.
    /// </summary>
    public new void Enqueue(T obj)
    {
        base.Enqueue(obj);
        lock (this.syncObject)
        {
            while (base.Count > this.Size)
            {
                base.Dequeue();
            }
        }
    }

    // Properties
    public int Size { get; private set; }
}
