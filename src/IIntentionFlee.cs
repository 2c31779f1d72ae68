using UnityEngine;

// Token: 0x020004B6 RID: 1206
public interface IIntentionFlee : IAIIntention
{
	// Token: 0x06001E21 RID: 7713
	void SetData(ITrackedObject enemy, Vector3 velocity, int distToFlee);
}
