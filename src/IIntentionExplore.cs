/*
 * Root AI intention with a priority that can be sent to explore a given position.
 */
using UnityEngine;

public interface IIntentionExplore : IAIRootIntention, IAIPriorityCalculator, IAIIntention
{
	void ExplicitExplore(Vector3 position);
}
