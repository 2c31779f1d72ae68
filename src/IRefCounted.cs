// Token: 0x02000506 RID: 1286
public interface IRefCounted
{
	// Token: 0x06001EE4 RID: 7908
	int Acquire();

	// Token: 0x06001EE5 RID: 7909
	bool Release();
}
