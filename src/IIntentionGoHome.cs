/*
 * Root AI intention with a priority, configured with a leash distance and a leash time.
 */
using UnityEngine;

public interface IIntentionGoHome : IAIRootIntention, IAIPriorityCalculator, IAIIntention
{
	void SetData(float leashDistance, float leashTime);
}
