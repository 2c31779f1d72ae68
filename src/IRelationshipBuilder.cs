/// <summary>
/// Builds an AI relationship toward a tracked object.
/// </summary>
public interface IRelationshipBuilder
{
	AIIRelationship GenerateRelationship(ITrackedObject uid);
}
