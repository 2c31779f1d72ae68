/*
 * Root AI intention with its own priority that can be given an explicit int target.
 */
using UnityEngine;

public interface IIntentionDealWithThreats : IAIRootIntention, IAIPriorityCalculator, IAIIntention
{
	void SetTargetExplicit(int target);
}
