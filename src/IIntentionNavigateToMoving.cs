/*
 * AI intention to navigate to a moving tracked target at an offset, with tolerance and urgency.
 */
using UnityEngine;

public interface IIntentionNavigateToMoving : IAIIntention
{
	void SetData(ITrackedObject target, Vector3 offset, float distanceTolerance, EAIIntentionUrgency urgency);
}
