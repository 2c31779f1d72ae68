/// <summary>
/// Contract with one Tick taking a time delta, a perceived flag and a sentiment delta.
/// </summary>
public interface AIIRelationshipPlural
{
	void Tick(float delta, bool isPerceived, float sentimentDelta);
}
