// Token: 0x0200055F RID: 1375
[SDKEnum]
public enum SkyboxModifierType
{
	// Token: 0x04001B9F RID: 7071
	Add,
	// Token: 0x04001BA0 RID: 7072
	Multiply
}
