// Token: 0x02000509 RID: 1289
public interface IResetable
{
	// Token: 0x06001EE8 RID: 7912
	void Reset();
}
