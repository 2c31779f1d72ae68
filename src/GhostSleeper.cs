/*
 * Stands in for an offline player's stored inventory in the world and removes itself over the
 * network once that same player spawns again.
 */
using Steamworks;
using UnityEngine;
using BitStream = uLink.BitStream;

[SDKScriptAttribute]
public class GhostSleeper : HurtMonoBehavior, IPlayerSpawnedCallback
{
	[SerializeField]
	private ulong _linkedSteamId;
	public Inventory Storage;
	private void OnNetInstantiate()
	{
		Singleton<GameManager>.Instance.OnPlayerSpawned.Add(this);
	}

	private void OnNetDestroy()
	{
		Singleton<GameManager>.Instance.OnPlayerSpawned.Remove(this);
	}

	public void LinkPlayer(PlayerIdentity player)
	{
		_linkedSteamId = player.SteamId.m_SteamID;
		// Skips the position, present only when the flag is false, and the rotation before reading
		// inventory items.
		BitStream bitStream = new BitStream(player.PlayerStateByes, false);
		if (!bitStream.ReadBoolean())
			bitStream.ReadVector3();
		bitStream.ReadQuaternion();
		Storage.SetMaxCapacity();
		Storage.ReadItemsFromStream(bitStream);
	}

	public void OnPlayerSpawned(PlayerSession player)
	{
		if (_linkedSteamId == player.SteamId.m_SteamID)
		{
			Singleton<HNetworkManager>.Instance.NetDestroy(networkView);
		}
	}
}
