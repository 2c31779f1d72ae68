// Token: 0x0200056E RID: 1390
public enum TOD_ColorRangeType
{
	// Token: 0x04001BCE RID: 7118
	Auto,
	// Token: 0x04001BCF RID: 7119
	HDR,
	// Token: 0x04001BD0 RID: 7120
	LDR
}
