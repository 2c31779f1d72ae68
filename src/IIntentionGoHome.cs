using UnityEngine;

// Token: 0x020004B7 RID: 1207
public interface IIntentionGoHome : IAIRootIntention, IAIPriorityCalculator, IAIIntention
{
	// Token: 0x06001E23 RID: 7715
	void SetData(float leashDistance, float leashTime);
}
