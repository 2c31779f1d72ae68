using UnityEngine;

// Token: 0x020004BB RID: 1211
public interface IIntentionNavigateToMoving : IAIIntention
{
	// Token: 0x06001E2C RID: 7724
	void SetData(ITrackedObject target, Vector3 offset, float distanceTolerance, EAIIntentionUrgency urgency);
}
