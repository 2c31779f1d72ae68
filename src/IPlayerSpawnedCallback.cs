// Token: 0x020004FF RID: 1279
[SDKScript]
public interface IPlayerSpawnedCallback
{
	// Token: 0x06001ED9 RID: 7897
	void OnPlayerSpawned(PlayerSession session);
}
