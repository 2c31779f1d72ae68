// Token: 0x02000574 RID: 1396
public enum TOD_MoonPositionType
{
	// Token: 0x04001BE1 RID: 7137
	OppositeToSun,
	// Token: 0x04001BE2 RID: 7138
	Realistic
}
