// Token: 0x020004FB RID: 1275
[SDKScript]
public interface IPlayerDiedCallback
{
	// Token: 0x06001ED7 RID: 7895
	void OnPlayerDied(EntityReferenceCache cache);
}
