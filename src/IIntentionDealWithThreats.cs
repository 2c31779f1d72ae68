using UnityEngine;

// Token: 0x020004AE RID: 1198
public interface IIntentionDealWithThreats : IAIRootIntention, IAIPriorityCalculator, IAIIntention
{
	// Token: 0x06001E09 RID: 7689
	void SetTargetExplicit(int target);
}
