// Token: 0x02000540 RID: 1344
public interface IWorldItemInteracter
{
	// Token: 0x17000440 RID: 1088
	// (get) Token: 0x06001FC0 RID: 8128
	PlayerIdentity OwnerIdentity { get; }
}
