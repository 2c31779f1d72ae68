using System;
using UnityEngine;

// Token: 0x02000563 RID: 1379
[Serializable]
[SDKScript]
public struct Spawn
{
	// Token: 0x04001BA6 RID: 7078
	public Vector3 Position;

	// Token: 0x04001BA7 RID: 7079
	public float Range;
}
