// Token: 0x02000557 RID: 1367
public enum ServerSortState
{
	// Token: 0x04001B74 RID: 7028
	Off,
	// Token: 0x04001B75 RID: 7029
	Ascending,
	// Token: 0x04001B76 RID: 7030
	Descending
}
