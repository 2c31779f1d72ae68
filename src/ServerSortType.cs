using System;

// Token: 0x02000558 RID: 1368
public enum ServerSortType
{
	// Token: 0x04001B78 RID: 7032
	Name,
	// Token: 0x04001B79 RID: 7033
	Ip,
	// Token: 0x04001B7A RID: 7034
	Ping,
	// Token: 0x04001B7B RID: 7035
	Players,
	// Token: 0x04001B7C RID: 7036
	Map,
	// Token: 0x04001B7D RID: 7037
	Version
}
