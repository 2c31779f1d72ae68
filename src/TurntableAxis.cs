// Token: 0x0200058F RID: 1423
public enum TurntableAxis
{
	// Token: 0x04001C29 RID: 7209
	X,
	// Token: 0x04001C2A RID: 7210
	Y,
	// Token: 0x04001C2B RID: 7211
	Z
}
