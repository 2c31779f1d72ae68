// Token: 0x0200050F RID: 1295
[SDKScript]
public interface IRuntimeDBIndexed
{
	// Token: 0x06001EEF RID: 7919
	void SetId(int Id);

	// Token: 0x06001EF0 RID: 7920
	int GetId();
}
