/*
 * Relationship with a fixed grid location. Sentiment starts at 0, drifts at a per-second rate in
 * Tick, jumps in HearAbout, and both paths clamp it to -100..100.
 */
using UnityEngine;

public class AIRelationshipPlace : AIIRelationship
{
    private readonly ERelationshipTag _relationshipType;
    private float _sentiment;

    private int _timesVisited;
    private GridPos gridPosition;

    public AIRelationshipPlace(GridPos gridPos, ERelationshipTag initialTag)
    {
        gridPosition = gridPos;
        _relationshipType = initialTag;
    }

    public ERelationshipTag RelationshipType
    {
        get { return _relationshipType; }
    }

    public float CurrentSentiment
    {
        get { return _sentiment; }
    }

    public Vector3 LastKnownPosition
    {
        // The position is converted from the stored GridPos on every read.
        get { return gridPosition.ToVector3(); }
    }

    public void Tick(float deltaTime, bool isPerceived, float sentimentDelta)
    {
        _sentiment += sentimentDelta*deltaTime;

        if (isPerceived)
            _timesVisited++;

        _sentiment = Mathf.Clamp(_sentiment, -100f, 100f);
    }

    public void HearAbout(float deltaValue)
    {
        _sentiment += deltaValue;
        _sentiment = Mathf.Clamp(_sentiment, -100f, 100f);
    }

    public override string ToString()
    {
        return string.Format("{0}: Position: {1}   Sentiment: {2}   Times Visited: {3}", GetType(),
            LastKnownPosition, CurrentSentiment, _timesVisited);
    }
}
