// Token: 0x02000567 RID: 1383
public enum TOD_AmbientType
{
	// Token: 0x04001BB5 RID: 7093
	None,
	// Token: 0x04001BB6 RID: 7094
	Color,
	// Token: 0x04001BB7 RID: 7095
	Gradient,
	// Token: 0x04001BB8 RID: 7096
	Spherical
}
