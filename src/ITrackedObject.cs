using System;
using System.Collections.Generic;
using UnityEngine;

// Token: 0x02000529 RID: 1321
[SDKScript]
public interface ITrackedObject
{
	// Token: 0x1700042D RID: 1069
	// (get) Token: 0x06001F54 RID: 8020
	EntityReferenceCache ReferenceCache { get; }

	// Token: 0x1700042E RID: 1070
	// (get) Token: 0x06001F55 RID: 8021
	ITrackedObject Owner { get; }

	// Token: 0x1700042F RID: 1071
	// (get) Token: 0x06001F56 RID: 8022
	// (set) Token: 0x06001F57 RID: 8023
	Action<ITrackedObject> PositionChanged { get; set; }

	// Token: 0x06001F58 RID: 8024
	int GetUID();

	// Token: 0x06001F59 RID: 8025
	Vector3 GetCachedPosition();

	// Token: 0x06001F5A RID: 8026
	GridPos GetGridPosition();

	// Token: 0x06001F5B RID: 8027
	GameObject GetGameObject();

	// Token: 0x06001F5C RID: 8028
	void ResetUID();

	// Token: 0x06001F5D RID: 8029
	List<ETrackedObject> GetTags();
}
