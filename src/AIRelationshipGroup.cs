/*
 * Tracks an AI's feeling toward a group identified by a string ID rather than by one tracked
 * object, so Source is always null. Sentiment starts at the given value, and both update paths
 * keep it within -100 to 100.
 */
using System;
using UnityEngine;

public class AIRelationshipGroup : AIIRelationship, AIIRelationshipPlural
{
    protected string _groupID;
    protected Vector3 _lastKnownPosition;
    protected int _perceiveCount;
    protected ERelationshipTag _relationshipType;
    protected float _sentiment;

    public AIRelationshipGroup(string groupID, ERelationshipTag tag, float initialSentiment)
    {
        _sentiment = initialSentiment;
        _relationshipType = tag;
        _groupID = groupID;
    }

    public ITrackedObject Source
    {
        get { return null; }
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

    public void Tick(float deltaTime, bool isPerceived, float sentimentDelta)
    {
        // Tick treats sentimentDelta as a rate per second. From 95, a delta of 20 over 0.5 s gives
        // 105, which is clamped to 100. The isPerceived flag is not consulted.
        _sentiment += sentimentDelta*deltaTime;
        _sentiment = Mathf.Clamp(_sentiment, -100f, 100f);
    }

    public void HearAbout(float deltaValue)
    {
        // HearAbout applies the change once, without scaling it by time.
        _sentiment += deltaValue;
        _sentiment = Mathf.Clamp(_sentiment, -100f, 100f);
    }

    public override string ToString()
    {
        return string.Format("{0}:   GroupID: {1}   Relationship Type: {4}   Sentiment: {2}   Last Pos: {3}", GetType(),
            _groupID, _sentiment, LastKnownPosition, _relationshipType);
    }
}
