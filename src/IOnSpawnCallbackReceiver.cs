// Token: 0x020004EB RID: 1259
public interface IOnSpawnCallbackReceiver
{
	// Token: 0x06001EBB RID: 7867
	void OnSpawned(float level);
}
