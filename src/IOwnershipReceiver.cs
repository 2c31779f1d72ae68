// Token: 0x020004EE RID: 1262
public interface IOwnershipReceiver
{
	// Token: 0x06001EBF RID: 7871
	void SetOwner(PlayerIdentity owner);
}
