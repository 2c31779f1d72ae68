/*
 * Shared state for relationships that point at a single tracked object by UID. Validity rests on
 * two flags. _currentlyValid drops whenever the UID cannot be resolved and returns once it can.
 * ForeverInvalid stays set once CommonTick sets it. Subclasses call CommonTick at the start of
 * Tick and then apply their own sentiment rules.
 */
using System;
using UnityEngine;

public abstract class AIRelationshipSingularSimple : AIIRelationship, AIIRelationshipSingular
{
    protected Vector3 _lastKnownPosition;
    protected int _perceiveCount;
    protected ERelationshipTag _relationshipType;
    protected float _sentiment;
    protected int _uid;
    protected bool _currentlyValid;
    public bool ForeverInvalid;

    protected bool _perceivedThisTick;

    public AIRelationshipSingularSimple(int uid, ERelationshipTag tag, float initialSentiment)
    {
        _relationshipType = tag;
        _uid = uid;
        _sentiment = initialSentiment;
        _currentlyValid = true;
    }

    /// <summary>
    ///     Returns the state of the relationship. If invalid, it's no longer a factor for perceiving targets.
    ///     Invalid because it went out of scope, OR it died, OR it disappeared. Any reason.
    /// </summary>
    public bool IsValid()
    {
        return _currentlyValid && !ForeverInvalid;
    }

    public bool PerceivedThisTick
    {
        get { return _perceivedThisTick; }
    }

    public int UID
    {
        get { return _uid; }
    }

    public ERelationshipTag RelationshipType
    {
        get { return _relationshipType; }
    }

    public Vector3 LastKnownPosition
    {
        get { return _lastKnownPosition; }
    }

    public float CurrentSentiment
    {
        get { return _sentiment; }
    }

    protected void CommonTick()
    {
        // Each read of Source queries the tracker again, so this method does up to two lookups. It
        // only updates the flags, and the calling Tick carries on either way.
        if (Source == null)
        {
            // Disconnected player
            _currentlyValid = false;
            return;
        }

        if (!Source.GetGameObject().activeInHierarchy)
        {
            // Dead
            ForeverInvalid = true;
            return;
        }

        _currentlyValid = true;
    }

    public ITrackedObject Source
    {
        get
        {
            // This getter has a side effect: a missing object or a missing GameObject clears
            // _currentlyValid.
            var instance = Singleton<EntityTracker>.Instance.GetObjectByUID(UID);

            // Equals(null) also catches objects that report themselves equal to null, as destroyed
            // Unity objects do.
            if (instance != null && !instance.Equals(null))
            {
                var gameObject = instance.GetGameObject();

                if (gameObject != null)
                {
                    return instance;
                }
            }

            _currentlyValid = false;
            return null;
        }
    }

    public abstract void Tick(float deltaTime, bool isPerceived, float sentimentDelta);

    public abstract void HearAbout(float deltaTime);
}
