// Token: 0x020004E4 RID: 1252
public interface INameKeyProvider
{
	// Token: 0x170003F9 RID: 1017
	// (get) Token: 0x06001EB3 RID: 7859
	string NameKey { get; }
}
