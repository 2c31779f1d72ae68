/*
 * Relationship with one tracked non-creature object. Each Tick adds the whole sentimentDelta and
 * bumps the perceive count whether or not the object was seen. The last known position is
 * refreshed only while the object is perceived and still tracked.
 */
using UnityEngine;

public sealed class AiRelationshipSingularObject : AIRelationshipSingularSimple
{
    public AiRelationshipSingularObject(int uid, ERelationshipTag tag, float initialSentiment) : base(uid, tag, initialSentiment)
    {
    }

    public override void Tick(float deltaTime, bool isPerceived, float sentimentDelta)
    {
        CommonTick();

        _sentiment += sentimentDelta;
        _perceiveCount++;


        if (isPerceived)
        {
            // The tracked object is looked up with a null check, as in the creature
            // relationship.
            var trackedObject = Singleton<EntityTracker>.Instance.GetObjectByUID(_uid);
            if (trackedObject != null)
            {
                _lastKnownPosition = trackedObject.GetCachedPosition();
            }
        }

        // Clamping comes after both changes, so sentiment ends each tick within -100..100.
        _sentiment = Mathf.Clamp(_sentiment, -100f, 100f);
    }

    public override void HearAbout(float deltaValue)
    {
        _sentiment += deltaValue;
        _sentiment = Mathf.Clamp(_sentiment, -100f, 100f);
    }

    public override string ToString()
    {
        return string.Format("{0}:  Target: {3}   Last Position: {1}   Sentiment: {2}   Tag: {4}", GetType(),
            LastKnownPosition, CurrentSentiment, UID, _relationshipType);
    }
}
