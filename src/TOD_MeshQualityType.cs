// Token: 0x02000573 RID: 1395
public enum TOD_MeshQualityType
{
	// Token: 0x04001BDD RID: 7133
	Low,
	// Token: 0x04001BDE RID: 7134
	Medium,
	// Token: 0x04001BDF RID: 7135
	High
}
