// Token: 0x020004F9 RID: 1273
[SDKScript]
public interface IPlayerConnectedCallback
{
	// Token: 0x06001ED5 RID: 7893
	void OnPlayerConnect(PlayerSession session);
}
