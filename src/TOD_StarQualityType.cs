// Token: 0x0200057F RID: 1407
public enum TOD_StarQualityType
{
	// Token: 0x04001BF6 RID: 7158
	Low,
	// Token: 0x04001BF7 RID: 7159
	Medium,
	// Token: 0x04001BF8 RID: 7160
	High
}
