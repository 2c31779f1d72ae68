using UnityEngine;

// Token: 0x02000542 RID: 1346
public struct OriginalGameObjectState
{
	// Token: 0x04001B5D RID: 7005
	public Vector3 Position;

	// Token: 0x04001B5E RID: 7006
	public Quaternion Rotation;

	// Token: 0x04001B5F RID: 7007
	public Transform Parent;

	// Token: 0x04001B60 RID: 7008
	public bool DestroyOnReset;
}
