/*
 * Receives player lifecycle calls (load, entity spawn, spawn option choice, kill, entity removal,
 * disconnect) and level-load hooks for a game mode. It holds a GameModeConfiguration, writes and
 * reads its state to a save through a uLink BitStream, reports whether a player is dead and builds
 * a list of items dropped from a player's storage Inventory.
 */
using System.Collections.Generic;
using uLink;

public interface IGameMode
{
	void PlayerDisconnected(PlayerSession session);

	void PlayerLoaded(PlayerSession session);

	void PlayerKilled(PlayerIdentity session, EntityEffectSourceData sourceData);

	void SetConfiguration(GameModeConfiguration gameModeConfiguration);

	GameModeConfiguration GetConfiguration();

	void PlayerEntitySpawned(PlayerSession session);

	void SpawnOptionSelected(int optionIndex, PlayerSession session);

	void OnRemovePlayerEntity(PlayerSession session);

	void OnLevelLoadedServer();

	void WriteToSave(BitStream stream);

	void ReadFromSave(BitStream stream);

	bool IsDead(PlayerIdentity identity);

	void OnLevelLoadedCommon();

	List<ItemObject> GetInventoryDrop(PlayerIdentity ident, Inventory storage, bool ignoreAmberProtected = false);
}
