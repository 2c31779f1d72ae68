// Token: 0x0200058C RID: 1420
public enum TrapTriggerType
{
	// Token: 0x04001C1B RID: 7195
	Enter,
	// Token: 0x04001C1C RID: 7196
	Exit
}
