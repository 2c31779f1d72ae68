// Token: 0x0200056A RID: 1386
public enum TOD_CloudQualityType
{
	// Token: 0x04001BBF RID: 7103
	Low,
	// Token: 0x04001BC0 RID: 7104
	Medium,
	// Token: 0x04001BC1 RID: 7105
	High
}
