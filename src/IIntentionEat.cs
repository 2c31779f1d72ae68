using UnityEngine;

// Token: 0x020004B0 RID: 1200
internal interface IIntentionEat : IAIIntention
{
	// Token: 0x06001E0B RID: 7691
	void SetData(IPerceivableObject foodItemToEat);
}
