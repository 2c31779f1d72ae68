using UnityEngine;

// Token: 0x020004B4 RID: 1204
public interface IIntentionExplore : IAIRootIntention, IAIPriorityCalculator, IAIIntention
{
	// Token: 0x06001E1D RID: 7709
	void ExplicitExplore(Vector3 position);
}
