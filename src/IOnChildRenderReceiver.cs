using UnityEngine;

// Token: 0x020004E9 RID: 1257
[SDKScript]
public interface IOnChildRenderReceiver
{
	// Token: 0x06001EB9 RID: 7865
	void ProcessBlock(MaterialPropertyBlock block);
}
