/*
 * Relationship with one tracked creature. When it is unseen, sentiment eases toward zero. When it
 * is seen, the tag follows the sign of sentiment, and both the position and the full,
 * time-unscaled sentimentDelta are applied.
 */
using UnityEngine;

public sealed class AIRelationshipSingularCreature : AIRelationshipSingularSimple
{
    public AIRelationshipSingularCreature(int uid, ERelationshipTag tag, float initialSentiment) : base(uid, tag, initialSentiment)
    {
    }

    public override void Tick(float deltaTime, bool isPerceived, float sentimentDelta)
    {
        CommonTick();

        _perceivedThisTick = isPerceived;
        if (!_perceivedThisTick)
        {
            // gravitate towards 0
            _sentiment = Mathf.Lerp(_sentiment, 0f, 0.0001f * 0.01f);
            return;
        }

        // The tag uses the sentiment from before this tick's delta, and zero counts as Friend.
        if (_sentiment < 0f)
            _relationshipType = ERelationshipTag.Enemy;
        else
            _relationshipType = ERelationshipTag.Friend;

        _perceiveCount++;

        var instance = Singleton<EntityTracker>.Instance.GetObjectByUID(_uid);
        // If the UID no longer resolves, position and sentiment stay unchanged, although the
        // perceive count has already risen.
        if (instance == null)
            return;

        _lastKnownPosition = instance.GetCachedPosition();

        _sentiment += sentimentDelta;
        _sentiment = Mathf.Clamp(_sentiment, -100f, 100f);
    }

    public override void HearAbout(float deltaValue)
    {
        _sentiment += deltaValue;
        _sentiment = Mathf.Clamp(_sentiment, -100f, 100f);
    }

    public override string ToString()
    {
        return string.Format("{0}:  Target: {3}   Last Position: {1}   Sentiment: {2}  Tag: {4}", GetType(),
            LastKnownPosition, CurrentSentiment, UID, _relationshipType);
    }
}
