using System;
using UnityEngine;

// Token: 0x02000512 RID: 1298
public interface ISensor
{
	// Token: 0x17000421 RID: 1057
	// (get) Token: 0x06001EF3 RID: 7923
	float Range { get; }

	// Token: 0x06001EF4 RID: 7924
	void SetRotation(Quaternion rotation);

	// Token: 0x06001EF5 RID: 7925
	bool CanPerceive(Vector3 position, float magnitude);

	// Token: 0x06001EF6 RID: 7926
	void ResetInternal();
}
