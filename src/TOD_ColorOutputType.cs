// Token: 0x0200056B RID: 1387
public enum TOD_ColorOutputType
{
	// Token: 0x04001BC3 RID: 7107
	Raw,
	// Token: 0x04001BC4 RID: 7108
	Dithered
}
