// Token: 0x02000583 RID: 1411
public enum TOD_StarsPositionType
{
	// Token: 0x04001C06 RID: 7174
	Static,
	// Token: 0x04001C07 RID: 7175
	Rotating
}
