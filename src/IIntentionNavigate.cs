/*
 * AI navigation intention to a target position whose path can be recalculated toward a new
 * position.
 */
using UnityEngine;

public interface IIntentionNavigate : IAIIntention
{
	Vector3 Target { get; }

	void RecalculatePath(Vector3 targetPosition);

	void SetData(Vector3 targetPosition, float distanceTolerance, EAIIntentionUrgency urgency, params bool[] parameters);
}
