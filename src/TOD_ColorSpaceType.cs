// Token: 0x0200056F RID: 1391
public enum TOD_ColorSpaceType
{
	// Token: 0x04001BD2 RID: 7122
	Auto,
	// Token: 0x04001BD3 RID: 7123
	Linear,
	// Token: 0x04001BD4 RID: 7124
	Gamma
}
