using UnityEngine;

// Token: 0x02000520 RID: 1312
public interface ISpawnPoint
{
	// Token: 0x06001F3A RID: 7994
	byte GetSpawnPriority();

	// Token: 0x06001F3B RID: 7995
	Vector3 GetSpawnPosition();

	// Token: 0x06001F3C RID: 7996
	bool CanSpawnPlayer(PlayerIdentity identity);

	// Token: 0x06001F3D RID: 7997
	double GetSpawnAvailableTime(PlayerIdentity identity);

	// Token: 0x06001F3E RID: 7998
	void OnPlayerSpawned(PlayerIdentity playerIdentity);

	// Token: 0x06001F3F RID: 7999
	string GetSpawnLabel();

	// Token: 0x06001F40 RID: 8000
	string GetSpawnOptionFormat();
}
