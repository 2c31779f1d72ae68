// Token: 0x0200055B RID: 1371
public enum SimpleWindowPlacementType
{
	// Token: 0x04001B90 RID: 7056
	None,
	// Token: 0x04001B91 RID: 7057
	SidebarLeft,
	// Token: 0x04001B92 RID: 7058
	SidebarRight,
	// Token: 0x04001B93 RID: 7059
	Floating,
	// Token: 0x04001B94 RID: 7060
	DynamicFloating,
	// Token: 0x04001B95 RID: 7061
	WorldEventPanel
}
