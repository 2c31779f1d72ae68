/*
 * AI attack intention set up with a tracked target and a direction vector.
 */
using UnityEngine;

public interface IIntentionAttackCharacterDirected : IAIIntention
{
	void SetData(ITrackedObject target, Vector3 dir);
}
