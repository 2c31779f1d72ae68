using System.Collections.Generic;
using UnityEngine;

// Token: 0x0200052D RID: 1325
[SDKScript]
public interface IUsable
{
	// Token: 0x06001F64 RID: 8036
	void StartTouch(WorldItemInteractServer usedBy);

	// Token: 0x06001F65 RID: 8037
	void EndTouch(WorldItemInteractServer usedBy);

	// Token: 0x06001F66 RID: 8038
	bool IsAllowed(WorldItemInteractServer player);

	// Token: 0x06001F67 RID: 8039
	Vector3 GetPosition();

	// Token: 0x06001F68 RID: 8040
	bool HoldToUse();

	// Token: 0x06001F69 RID: 8041
	IEnumerator<WorldItemInteractServer> GetCurrentlyUsingEnumerator();

	// Token: 0x06001F6A RID: 8042
	HNetworkView GetNetworkView();

	// Token: 0x06001F6B RID: 8043
	string GetName();
}
