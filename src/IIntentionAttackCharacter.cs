using UnityEngine;

// Token: 0x020004AC RID: 1196
public interface IIntentionAttackCharacter : IAIIntention
{
	// Token: 0x06001E05 RID: 7685
	void SetData(IPerceivableObject target);
}
