// Token: 0x0200052F RID: 1327
public interface IUsesSpawnWindow
{
	// Token: 0x06001F79 RID: 8057
	SpawnWindowBase GetSpawnWindow();
}
