using UnityEngine;

// Token: 0x020004AB RID: 1195
public interface IIntentionAttack : IAIIntention
{
	// Token: 0x06001E03 RID: 7683
	void SetData(IPerceivableObject target);
}
