using UnityEngine;

// Token: 0x02000519 RID: 1305
[SDKScript]
public interface ISlowUpdatable
{
	// Token: 0x06001F2E RID: 7982
	float GetThinksPerSecond();

	// Token: 0x06001F2F RID: 7983
	float SlowUpdate(float tickSizes);

	// Token: 0x06001F30 RID: 7984
	MonoBehaviour GetBehavior();
}
