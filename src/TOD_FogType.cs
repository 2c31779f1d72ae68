// Token: 0x02000572 RID: 1394
public enum TOD_FogType
{
	// Token: 0x04001BD9 RID: 7129
	None,
	// Token: 0x04001BDA RID: 7130
	Color,
	// Token: 0x04001BDB RID: 7131
	Directional
}
