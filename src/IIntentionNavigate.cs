using UnityEngine;

// Token: 0x020004BA RID: 1210
public interface IIntentionNavigate : IAIIntention
{
	// Token: 0x170003E6 RID: 998
	// (get) Token: 0x06001E29 RID: 7721
	Vector3 Target { get; }

	// Token: 0x06001E2A RID: 7722
	void RecalculatePath(Vector3 targetPosition);

	// Token: 0x06001E2B RID: 7723
	void SetData(Vector3 targetPosition, float distanceTolerance, EAIIntentionUrgency urgency, params bool[] parameters);
}
