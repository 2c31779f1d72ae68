using System;
using UnityEngine;

// Token: 0x02000541 RID: 1345
[Serializable]
[SDKScript]
public struct MeshTransform
{
	// Token: 0x04001B59 RID: 7001
	public Mesh Mesh;

	// Token: 0x04001B5A RID: 7002
	public Vector3 Offset;

	// Token: 0x04001B5B RID: 7003
	public Vector3 Rotation;

	// Token: 0x04001B5C RID: 7004
	public Vector3 Scale;
}
