using System.Collections.Generic;
using uLink;

// Token: 0x0200049A RID: 1178
public interface IGameMode
{
	// Token: 0x06001DB7 RID: 7607
	void PlayerDisconnected(PlayerSession session);

	// Token: 0x06001DB8 RID: 7608
	void PlayerLoaded(PlayerSession session);

	// Token: 0x06001DB9 RID: 7609
	void PlayerKilled(PlayerIdentity session, EntityEffectSourceData sourceData);

	// Token: 0x06001DBA RID: 7610
	void SetConfiguration(GameModeConfiguration gameModeConfiguration);

	// Token: 0x06001DBB RID: 7611
	GameModeConfiguration GetConfiguration();

	// Token: 0x06001DBC RID: 7612
	void PlayerEntitySpawned(PlayerSession session);

	// Token: 0x06001DBD RID: 7613
	void SpawnOptionSelected(int optionIndex, PlayerSession session);

	// Token: 0x06001DBE RID: 7614
	void OnRemovePlayerEntity(PlayerSession session);

	// Token: 0x06001DBF RID: 7615
	void OnLevelLoadedServer();

	// Token: 0x06001DC0 RID: 7616
	void WriteToSave(BitStream stream);

	// Token: 0x06001DC1 RID: 7617
	void ReadFromSave(BitStream stream);

	// Token: 0x06001DC2 RID: 7618
	bool IsDead(PlayerIdentity identity);

	// Token: 0x06001DC3 RID: 7619
	void OnLevelLoadedCommon();

	// Token: 0x06001DC4 RID: 7620
	List<ItemObject> GetInventoryDrop(PlayerIdentity ident, Inventory storage, bool ignoreAmberProtected = false);
}
