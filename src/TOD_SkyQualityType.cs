// Token: 0x0200057D RID: 1405
public enum TOD_SkyQualityType
{
	// Token: 0x04001BF2 RID: 7154
	PerVertex,
	// Token: 0x04001BF3 RID: 7155
	PerPixel
}
