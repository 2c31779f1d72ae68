using UnityEngine;

// Token: 0x020004AD RID: 1197
public interface IIntentionAttackCharacterDirected : IAIIntention
{
	// Token: 0x06001E07 RID: 7687
	void SetData(ITrackedObject target, Vector3 dir);
}
