/*
 * Abstract base for components that turn a tracked object into an AI relationship.
 */
using UnityEngine;

public abstract class RelationshipBuilderBase : HurtMonoBehavior, IRelationshipBuilder
{
    public abstract AIIRelationship GenerateRelationship(ITrackedObject uid);

    protected float SentimentBuilder()
    {
        return 0f;
    }
}
