using UnityEngine;

// Token: 0x020004A1 RID: 1185
[SDKScript]
public interface IIconEffect
{
	// Token: 0x06001DED RID: 7661
	RenderTexture Blit(RenderTexture source, RenderTexture destination);

	// Token: 0x06001DEE RID: 7662
	void Initialise();

	// Token: 0x06001DEF RID: 7663
	int GetPriority();

	// Token: 0x06001DF0 RID: 7664
	float GetFPS();
}
