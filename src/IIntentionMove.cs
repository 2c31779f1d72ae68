using UnityEngine;

// Token: 0x020004B9 RID: 1209
public interface IIntentionMove : IAIIntention
{
	// Token: 0x06001E27 RID: 7719
	void SetData(Vector3 targetPosition, float distanceTolerance, EAIIntentionUrgency urgency, params bool[] parameters);
}
