/*
 * Player spawn point with priority, position, label and format, per-player availability checks and
 * a spawned notification.
 */
using UnityEngine;

public interface ISpawnPoint
{
	byte GetSpawnPriority();

	Vector3 GetSpawnPosition();

	bool CanSpawnPlayer(PlayerIdentity identity);

	double GetSpawnAvailableTime(PlayerIdentity identity);

	void OnPlayerSpawned(PlayerIdentity playerIdentity);

	string GetSpawnLabel();

	string GetSpawnOptionFormat();
}
