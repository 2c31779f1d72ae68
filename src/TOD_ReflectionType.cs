// Token: 0x02000575 RID: 1397
public enum TOD_ReflectionType
{
	// Token: 0x04001BE4 RID: 7140
	None,
	// Token: 0x04001BE5 RID: 7141
	Cubemap
}
