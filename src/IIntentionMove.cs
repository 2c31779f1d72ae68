/*
 * AI move intention taking a target position, distance tolerance, urgency and extra bool flags.
 */
using UnityEngine;

public interface IIntentionMove : IAIIntention
{
	void SetData(Vector3 targetPosition, float distanceTolerance, EAIIntentionUrgency urgency, params bool[] parameters);
}
