// Token: 0x020004FC RID: 1276
[SDKScript]
public interface IPlayerDisconnectedCallback
{
	// Token: 0x06001ED8 RID: 7896
	void OnPlayerDisconnect(PlayerSession session);
}
