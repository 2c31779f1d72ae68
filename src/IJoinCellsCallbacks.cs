// Token: 0x020004D5 RID: 1237
public interface IJoinCellsCallbacks
{
	// Token: 0x06001E77 RID: 7799
	void OnAfterLeavingGroup(int cell);

	// Token: 0x06001E78 RID: 7800
	void OnBeforeJoinGroup(int cell);

	// Token: 0x06001E79 RID: 7801
	void OnAfterJoinGroup(int cell);
}
