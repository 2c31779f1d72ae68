using System;
using UnityEngine;

// Token: 0x02000590 RID: 1424
[Serializable]
[SDKScript]
public struct VehicleExitPosition
{
	// Token: 0x04001C2C RID: 7212
	public Vector3 Position;

	// Token: 0x04001C2D RID: 7213
	public bool CastToGround;
}
