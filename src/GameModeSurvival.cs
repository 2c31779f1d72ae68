/*
 * Runs the server side of the survival game mode: respawn choices, deaths, loot drops on death,
 * the spawn window and sleepers. PlayerKilled records a death key, pushes the respawn time to the
 * client and either queues the player in _awaitingSpawnWindow or opens the window at once.
 * SlowUpdate then opens queued windows once their time passes. SpawnOptionSelected routes the
 * player's choice through StartRespawn and RespawnSpawnPoint. Death keys persist through
 * WriteToSave and ReadFromSave, and IsDead falls back to saved player state bytes when no live
 * entity or sleeper exists.
 */
using System;
using System.Collections.Generic;
using Oxide.Core;
using uLink;
using UnityEngine;
using Steamworks;

public class GameModeSurvival : GameModeBase<GameModeSurvivalConfiguration>, IProxyResolutionCallback
{
	/// <summary>
	/// Pairs of player and Time.time deadline, added by PlayerKilled and drained by SlowUpdate;
	/// entries are not unique per player.
	/// </summary>
	private List<KeyValuePair<PlayerIdentity, float>> _awaitingSpawnWindow = new List<KeyValuePair<PlayerIdentity, float>>();
	/// <summary>
	/// Latest death description key per player, read by BuildOpenWindowStream and written to the
	/// save.
	/// </summary>
	private Dictionary<PlayerIdentity, string> _playerDeathInfo = new Dictionary<PlayerIdentity, string>();

	/// <summary>
	/// Index 0 spawns at a random point, 1 at the best home spawn and 2 at the best home spawn with
	/// a bed buyback; a hook returning non-null cancels the respawn entirely.
	/// </summary>
	public override void SpawnOptionSelected(int index, PlayerSession session)
	{
        if (Interface.CallHook("OnPlayerRespawn", session) != null) return;

        PlayerIdentity pi = session.Identity;

        switch (index)
		{
			case 0:
				SpawnRandom(pi);
				break;
			case 1:
				SpawnHome(pi, false);
				break;
			case 2:
				SpawnHome(pi, true);
				break;

		}

        // The hook is raised only when a WorldPlayerEntity exists after the switch. An index outside
        // 0..2 spawns nothing, and a SpawnHome call that returns early may also leave none.
        if (session.WorldPlayerEntity != null)
            Interface.CallHook("OnPlayerRespawned", session, session.WorldPlayerEntity.Transform.position);
    }

	public void SpawnHome(PlayerIdentity playerIdentity, bool buyBack)
	{
		// If no best spawn exists the call does nothing, so the player stays without an entity.
		ISpawnPoint spawnPoint = PlayerSpawnManager.Instance.GetBestSpawn(playerIdentity);
		if (spawnPoint == null)
		{
			return;
		}

		if (buyBack)
		{
			//We check if this spawn point is a bed with a tryBuyback function
			BedMachineServer bms = spawnPoint as BedMachineServer;
			if (bms != null)
			{
				bms.Buyback();
			}
		}

		// Cooldown and permission checks happen inside RespawnSpawnPoint, which may still refuse
		// the spawn.
		RespawnSpawnPoint(playerIdentity, spawnPoint);
	}

	private void SpawnRandom(PlayerIdentity playerIdentity)
	{
		ISpawnPoint spawnPoint = PlayerSpawnManager.Instance.GetRandomPlayerSpawnPoint();

		// Structures near the target are preloaded before the entity is created so the player does
		// not spawn ahead of them.
		Vector3 position = spawnPoint.GetSpawnPosition();
		ConstructionManager.Instance.ForcePreloadPlayerStructures(playerIdentity, position);

		StartRespawn(playerIdentity, position);

		EntityReferenceCache worldPlayerEntity = playerIdentity.ConnectedSession.WorldPlayerEntity;
		// StartRespawn turned the equip override on; it is switched off again here once the entity
		// exists.
		worldPlayerEntity.EquipHandlerSim.SetEquipOverride(false);
		// Tells every client to place the respawned entity at the spawn position with no rotation.
		worldPlayerEntity.PlayerStatManager.RPC("NetRespawn", RPCMode.All, position, Quaternion.identity);

		spawnPoint.OnPlayerSpawned(playerIdentity);
	}

	public override void PlayerKilled(PlayerIdentity identity, EntityEffectSourceData source)
	{
		if (!Network.isServer || identity == null)
		{
			return;
		}

		if (GameManager.Instance.ServerConfig.ChatDeathMessagesEnabled)
		{
			ChatManagerServer.Instance.SendChatMessage(new PlayerDeathMessage(identity.Name, identity.SteamId.m_SteamID, source));
		}

		// An explicit description key on the source wins; otherwise the key is derived from the
		// killing entity.
		_playerDeathInfo[identity] = !string.IsNullOrEmpty(source.SourceDescriptionKey) ? source.SourceDescriptionKey : GameManager.Instance.GetDescriptionKey(source.EntitySource);

		//Only want to change respawning behaviors if the idenity has a session
		if (identity.ConnectedSession != null)
		{
			float ntTime = (float)NetworkTime.serverTime;
			// The delay is the smaller of the two settings, so with the defaults of 8 and 30 it is
			// 8 seconds.
			float respawnTime = Mathf.Min(Configuration.MaxRespawnTime, Configuration.BaseRespawnTime);
			// The client receives an absolute server time: dying at server time 100 with an 8
			// second delay sends 108.
			PlayerSpawnManager.Instance.RPC("RPCUpdateRespawnTime", identity.ConnectedSession.Player, ntTime + respawnTime);

			//Player still had a WorldPlayerEntity
			if (identity.ConnectedSession.WorldPlayerEntity != null)
			{
				// A player still holding a live entity gets the window only after the delay, via
				// SlowUpdate.
				_awaitingSpawnWindow.Add(new KeyValuePair<PlayerIdentity, float>(identity, Time.time + respawnTime));

				DoInventoryDrop(identity, identity.ConnectedSession.WorldPlayerEntity.Storage);
			}
			//Player was sleeping when they died, spawn window can open immediately
			else if (identity.Sleeper != null)
			{
				DoInventoryDrop(identity, identity.Sleeper.OfflinePlayerInventory);

				// A sleeper death has no entity to wait on, so the window opens immediately.
				BitStreamPooled bitStream = BuildOpenWindowStream(identity);
				PlayerSpawnManager.Instance.OpenSpawnWindow(identity.ConnectedSession.Player, bitStream);
			}
		}
		//When killed offline
		else if (identity.Sleeper != null)
		{
			// Offline deaths still drop the sleeper's inventory, but no window is opened since
			// there is no client.
			DoInventoryDrop(identity, identity.Sleeper.OfflinePlayerInventory);
		}
		else
		{
			Debug.LogError("Player died but it was an unexpected case!");
		}
	}

	/// <summary>
	/// Layout: bool hasCustomisation [customisation], bool dead, and if dead: death key string,
	/// bool hasBestSpawn [int amber stock or -1, float available time, string label]; the client
	/// must read fields in this exact order.
	/// </summary>
	private BitStreamPooled BuildOpenWindowStream(PlayerIdentity identity)
	{
		BitStreamPooled stream = HNetworkManager.Instance.BitStreamPool.GetNonBufferedRPCLease();
		bool hasCustomisation = identity.Customisation != null;
		stream.Stream.WriteBoolean(hasCustomisation);
		if (hasCustomisation)
		{
			stream.Stream.Write(identity.Customisation);
		}

		bool dead = IsDead(identity);
		stream.Stream.WriteBoolean(dead);
		if (dead == true)
		{
			// Empty string when no death key was recorded for this player.
			stream.Stream.WriteString(GetPlayerDeathKey(identity));

			ISpawnPoint bestPoint = PlayerSpawnManager.Instance.GetBestSpawn(identity);
			if (bestPoint != null)
			{
				stream.Stream.WriteBoolean(true);
				//return bed to write buyback info
				BedMachineServer asBed = bestPoint as BedMachineServer;
				if (asBed != null)
				{
					stream.Stream.WriteInt32(asBed.GetAmberStocks());
				}
				else
				{
					//-1 indicates it isn't a bed, game mode will need to prepare special handling
					stream.Stream.WriteInt32(-1);
				}

				stream.Stream.WriteSingle((float)bestPoint.GetSpawnAvailableTime(identity));
				stream.Stream.WriteString(bestPoint.GetSpawnLabel());
			}
			else
			{
				stream.Stream.WriteBoolean(false);
			}
		}

		return stream;
	}

	private Vector3 GetRandomSpawnAveragePosition()
	{
		// Sums every registered spawn point position and divides by the registry count; with no
		// points it returns Vector3.zero instead of dividing by zero.
		Dictionary<Transform, PlayerSpawnPoint>.Enumerator spawnPoints = PlayerSpawnPoint.GetEnumerator();
		if (!spawnPoints.MoveNext())
		{
			return Vector3.zero;
		}
		Vector3 positionSum = spawnPoints.Current.Key.position;
		while (spawnPoints.MoveNext())
		{
			positionSum += spawnPoints.Current.Key.position;
		}
		return positionSum / PlayerSpawnPoint.GetObjectCount();
	}

	#region Loot Dropping

	/// <summary>
	/// Collects the items to drop per the loot mode and, only when there are any, moves them into a
	/// loot cache.
	/// </summary>
	public void DoInventoryDrop(PlayerIdentity id, Inventory inventory)
	{
		List<ItemObject> itemDrops = GetInventoryDrop(id, inventory, false);

		if (itemDrops.Count > 0)
		{
			CreateItemDrop(inventory, itemDrops, id);
		}
	}

	/// <summary>
	/// Errors during collection are logged, not thrown, so the caller still gets whatever items
	/// were gathered before the failure.
	/// </summary>
	public override List<ItemObject> GetInventoryDrop(PlayerIdentity id, Inventory inventory, bool ignoreAmberProtected)
	{
		List<ItemObject> itemDrops = new List<ItemObject>();
		try
		{
			switch (Configuration.LootMode)
			{
				case EServerPlayerLootMode.Everything:
					// Every slot from 0 up to Capacity is considered.
					DropItems(inventory, itemDrops, false, 0, inventory.Capacity, ignoreAmberProtected);
					break;
				case EServerPlayerLootMode.BackpackOnly:
					// Slots below UISlotOffset are scanned first, then the slots from UISlotOffset
					// to Capacity.
					DropItems(inventory, itemDrops, true, 0, inventory.UISlotOffset - 1, ignoreAmberProtected);
					DropItems(inventory, itemDrops, false, inventory.UISlotOffset, inventory.Capacity, ignoreAmberProtected);
					break;
				case EServerPlayerLootMode.BackpackOnlyPlusOne:
					DropItems(inventory, itemDrops, true, 0, inventory.UISlotOffset - 1, ignoreAmberProtected);
					DropItems(inventory, itemDrops, false, inventory.UISlotOffset, inventory.Capacity, ignoreAmberProtected);
					// The PlusOne, PlusTwo and PlusThree modes additionally take 1, 2 or 3 random
					// secured items from the lower slots.
					GetRandomSecuredItems(inventory, itemDrops, 1);
					break;
				case EServerPlayerLootMode.BackpackOnlyPlusTwo:
					DropItems(inventory, itemDrops, true, 0, inventory.UISlotOffset - 1, ignoreAmberProtected);
					DropItems(inventory, itemDrops, false, inventory.UISlotOffset, inventory.Capacity, ignoreAmberProtected);
					GetRandomSecuredItems(inventory, itemDrops, 2);
					break;
				case EServerPlayerLootMode.BackpackOnlyPlusThree:
					DropItems(inventory, itemDrops, true, 0, inventory.UISlotOffset - 1, ignoreAmberProtected);
					DropItems(inventory, itemDrops, false, inventory.UISlotOffset, inventory.Capacity, ignoreAmberProtected);
					GetRandomSecuredItems(inventory, itemDrops, 3);
					break;
				case EServerPlayerLootMode.DestroyAll:
					// Items are cleared outright, so the returned list stays empty and no cache is
					// spawned.
					InventoryUtilities.ClearItems(inventory);
					break;
			}
		}
		catch (Exception ex)
		{
			Debug.LogError("Exception when dropping items " + ex.Message + " " + ex.StackTrace);
		}
		return itemDrops;
	}

	private void CreateItemDrop(Inventory sourceStorage, List<ItemObject> itemList, PlayerIdentity identity)
	{
		if (itemList.Count == 0)
		{
			return;
		}

		// The cache appears one unit above the source inventory with its rotation.
		GameObject cacheObject = HNetworkManager.Instance.NetInstantiate(Singleton<RuntimeAssetManager>.Instance.RefList.PlayerLootCache, sourceStorage.transform.position + Vector3.up * 1f, sourceStorage.transform.rotation, GameManager.GetSceneTime(), 65535);
		Rigidbody body = cacheObject.GetComponent<Rigidbody>();

		body.velocity = Vector3.zero;

		Inventory lootCache = cacheObject.GetComponent<Inventory>();

		// Capacity is maximised before items move in and trimmed afterwards so the cache ends
		// sized to its contents.
		lootCache.SetMaxCapacity();
		//Hack, column count is set by container handler after instantiation
		lootCache.ColumnCount = sourceStorage.ColumnCount;

		foreach (ItemObject item in itemList)
		{
			if (item == null)
			{
				continue;
			}

			// Each item is given to the cache first and only then removed from the source; null
			// entries are skipped.
			lootCache.GiveItemServer(item, 0, int.MaxValue, false, true);
			InventoryUtilities.RemoveItem(sourceStorage, item);
		}

		lootCache.Invalidate(false);
		lootCache.TrimCapacity();

		MapMarkerObject mapMarkerObject = cacheObject.GetComponent<MapMarkerObject>();
		// The map marker is private to the dead player and expires 600 seconds of server time
		// after creation.
		mapMarkerObject.Data.Global = false;
		mapMarkerObject.InvalidationMode = MapMarkerObject.ENetworkInvalidationMode.ServerNetworked;
		mapMarkerObject.Data.AuthorisedPlayers.Clear();
		mapMarkerObject.Data.AuthorisedPlayers.Add(identity);
		const int secondsToLive = 10 * 60;
		mapMarkerObject.Data.ExpireTime = (float)(NetworkTime.serverTime + secondsToLive);
		mapMarkerObject.InvalidateAuth();
	}

	private void GetRandomSecuredItems(Inventory storage, List<ItemObject> appendResultsTo, int count)
	{
		var itemList = new List<ItemObject>();
		// Only slots below UISlotOffset are candidates; locked, untakeable, non-anchor cells of
		// multi-cell items and empty stacks are skipped.
		for (int i = 0; i < storage.UISlotOffset; i++)
		{
			if (storage.IsReadOnly(i) || !storage.CanTake(i))
			{
				continue;
			}
			if (storage.GetSlotOffset(i) != Coord.Zero)
			{
				continue;
			}

			ItemObject slot = storage.GetSlot(i);

			if (slot == null || slot.StackSize == 0)
			{
				continue;
			}

			// Only items that would not normally drop on death count as secured.
			if (!slot.GetWillDropOnDeath())
			{
				itemList.Add(slot);
			}
		}

		Debug.Log($"Found {itemList.Count} secured items, rolling {count}");
		// Picks without replacement: with 5 candidates and count 2, two distinct items are removed
		// and appended; fewer candidates than count just takes them all.
		for (int i = 0; i < count && itemList.Count > 0; i++)
		{
			int roll = UnityEngine.Random.Range(0, itemList.Count);
			ItemObject item = itemList[roll];
			itemList.RemoveAt(roll);
			InventoryUtilities.RemoveItem(storage, item);
			appendResultsTo.Add(item);
		}
	}

	/// <summary>
	/// Walks slots in [minSlot, maxSlot) clamped to the inventory, appending droppable items and
	/// converting amber protection into dropped amber.
	/// </summary>
	private void DropItems(Inventory inventory, List<ItemObject> itemList, bool deathDropOnly, int minSlot, int maxSlot, bool ignoreAmberProtected)
	{
		ItemGeneratorAsset amber = Singleton<RuntimeAssetManager>.Instance.RefList.AmberItem;
		int amberToDrop = 0;
		for (int i = minSlot; i < maxSlot; i++)
		{
			if (i < 0 || i >= inventory.Capacity)
			{
				continue;
			}
			if (inventory.IsReadOnly(i) || !inventory.CanTake(i))
			{
				continue;
			}
			if (inventory.GetSlotOffset(i) != Coord.Zero)
			{
				continue;
			}
			ItemObject slot = inventory.GetSlot(i);

			if (slot == null || slot.StackSize == 0)
			{
				continue;
			}

			// Vanity items never drop.
			if (slot.IsVanity())
			{
				continue;
			}

			if (slot.Generator != null && slot.Generator.DataProvider.IsSlotType(ESlotType.HeavySlot))
			{
				// Heavy slot items are dropped straight into the world rather than added to the
				// cache list.
				inventory.DropSlot(inventory.GetSlotIndex(slot), Vector3.up);
				continue;
			}

			if (!slot.GetWillDropOnDeath())
			{
				ItemComponentAmberProtectionStorage protectionStorage = slot.GetComponent<ItemComponentAmberProtectionStorage>();
				// Amber-protected items stay with the player: their protection is cleared instead
				// of the item dropping, unless the caller asked to ignore them or the item has no
				// amber value.
				if (protectionStorage != null && protectionStorage.IsProtected != 0)
				{
					if (ignoreAmberProtected)
					{
						continue;
					}

					ItemComponentDataProvider dataProvider = slot.GetComponent<ItemComponentDataProvider>();

					if (dataProvider != null && dataProvider.AmberValue <= 0)
					{
						continue;
					}

					// Bit 2 of IsProtected marks protection whose cost is refunded as dropped
					// amber.
					if ((protectionStorage.IsProtected & 2) != 0)
					{
						amberToDrop += slot.GetDataProvider().GetProtectionCost();
					}

					protectionStorage.IsProtected = 0;
					protectionStorage.Invalidate(slot, false);
					continue;
				}
			}
			// Items reaching here drop, including non-dropping items that carry no active
			// protection.
			itemList.Add(slot);
		}

		// The burn percent is taken off the total: 100 amber at 0.25 leaves 75.
		amberToDrop -= Mathf.FloorToInt(amberToDrop * GameManager.Instance.ServerConfig.AmberProtectionBurnPercent);

		// Amber is created in stacks until the total is covered, each loop subtracting the stack
		// size actually produced.
		while (amberToDrop > 0)
		{
			ItemObject amberitem = GlobalItemManager.Instance.CreateItem(amber, amberToDrop);

			itemList.Add(amberitem);
			amberToDrop -= amberitem.StackSize;
		}
	}

	#endregion

	/// <summary>
	/// Returns 0 off the server and 1 otherwise; the index steps back after each removal so no
	/// entry is skipped.
	/// </summary>
	public override float SlowUpdate(float tickSizes)
	{
		if (!Network.isServer)
		{
			return 0;
		}

		float time = Time.time;
		for (int i = 0; i < _awaitingSpawnWindow.Count; i++)
		{
			KeyValuePair<PlayerIdentity, float> entry = _awaitingSpawnWindow[i];
			PlayerIdentity identity = entry.Key;
			// Entries for players who left are dropped without opening a window.
			if (identity == null || identity.ConnectedSession == null)
			{
				_awaitingSpawnWindow.RemoveAt(i);
				i--;
				continue;
			}

			if (entry.Value < time)
			{
				BitStreamPooled bitStream = BuildOpenWindowStream(identity);
				PlayerSpawnManager.Instance.OpenSpawnWindow(identity.ConnectedSession.Player, bitStream);
				_awaitingSpawnWindow.RemoveAt(i);
				i--;
			}
		}
		return 1;
	}

	private string GetPlayerDeathKey(PlayerIdentity identity)
	{
		string deathKey;
		if (!_playerDeathInfo.TryGetValue(identity, out deathKey))
		{
			return string.Empty;
		}

		return deathKey;
	}

	/// <summary>
	/// Reuses a dead player's existing entity or spawns a new one; a live entity means a duplicate
	/// request and nothing changes.
	/// </summary>
	private void StartRespawn(PlayerIdentity identity, Vector3 spawnPosition)
	{
		if (!Network.isServer)
		{
			return;
		}

		if (identity.ConnectedSession.WorldPlayerEntity != null && !IsDead(identity))
		{
			Debug.LogError("Duplicate respawn request for " + identity);
			return;
		}

		var player = identity.ConnectedSession.WorldPlayerEntity;
		if (player == null)
		{
			player = PlayerSpawnManager.Instance.SpawnPlayerEntity(identity.ConnectedSession.Player, spawnPosition);
		}

		if (player == null)
		{
			Debug.LogError("Failed to find WorldPlayerEntity!");
			return;
		}

		player.EquipHandlerSim.SetEquipOverride(true);

		var statManager = player.PlayerStatManager;
		// Bumping LifeIndex marks a new life before stats are reinitialised.
		statManager.LifeIndex++;

		player.Stats.ReInitialize(false);
	}

	private void RespawnSpawnPoint(PlayerIdentity identity, ISpawnPoint spawnPoint)
	{
		// The point must allow this player and its available time must not be later than the
		// current server time.
		if (!spawnPoint.CanSpawnPlayer(identity))
		{
			Debug.LogError($"couldn't spawn {identity} at point {spawnPoint.GetSpawnLabel()} as CanSpawnPlayer() was false!");
			return;
		}

		//Is this spawn point on cooldown?
		if (spawnPoint.GetSpawnAvailableTime(identity) > NetworkTime.serverTime)
		{
			Debug.LogError($"couldn't spawn {identity} at point {spawnPoint.GetSpawnLabel()} as it is too early.");
			return;
		}

		Vector3 position = spawnPoint.GetSpawnPosition();
		ConstructionManager.Instance.ForcePreloadPlayerStructures(identity, position);

		StartRespawn(identity, position);

		EntityReferenceCache worldPlayerEntity = identity.ConnectedSession.WorldPlayerEntity;
		worldPlayerEntity.EquipHandlerSim.SetEquipOverride(false);
		worldPlayerEntity.PlayerStatManager.RPC("NetRespawn", RPCMode.All, position, Quaternion.identity);

		spawnPoint.OnPlayerSpawned(identity);
	}
	/// <summary>
	/// Without a configured spawn window, the player entity is spawned at a random point with no
	/// choice offered.
	/// </summary>
	public override void PlayerLoaded(PlayerSession session)
	{
		var prefab = Configuration.SpawnWindow;
		if (prefab != null)
		{
			BitStreamPooled bitStream = BuildOpenWindowStream(session.Identity);
			PlayerSpawnManager.Instance.OpenSpawnWindow(session.Player, bitStream);
		}
		else
		{
			Debug.LogWarning("spawn window in GameModeConfig was null, spawning player entity with default options");
			var spawnPosition = PlayerSpawnManager.Instance.GetRandomPlayerSpawnPoint().GetSpawnPosition();
			PlayerSpawnManager.Instance.SpawnPlayerEntity(session.Player, spawnPosition);
		}
	}

	/// <summary>
	/// Creates a sleeper at the entity's last transform when a living player's entity is removed;
	/// dead players leave none.
	/// </summary>
	public override void OnRemovePlayerEntity(PlayerSession session)
	{
		if (session.Identity == null)
		{
			Debug.LogError("session had null identity, couldn't create sleeper");
			return;
		}

		if (session.WorldPlayerEntity == null)
		{
			Debug.LogWarning("session had null worldPlayerEntity, couldn't create sleeper");
			return;
		}

		if (IsDead(session.Identity))
		{
			//Don't create sleeper if dead
			return;
		}

		SleeperServer.CreateSleeper(Configuration.GetSleeperInstantiateConfig(), session.Identity, session.WorldPlayerEntity.transform.position, session.WorldPlayerEntity.transform.rotation);
	}

	public void ResolveProxyReferences()
	{
		Configuration.SleeperPrefab.ResolvePlayerStatBuilders();
	}

	/// <summary>
	/// Rebuilds missing sleepers from saved player state: dead players get a ghost sleeper, living
	/// ones a sleeper at their saved position.
	/// </summary>
	public override void OnLevelLoadedServer()
	{
		if (!Network.isServer)
		{
			return;
		}

		var identMap = GameManager.Instance.GetIdentifierMap();
		var identities = identMap.GetEnumerator();
		int sleepersCreated = 0, ghostsCreated = 0;
		while (identities.MoveNext())
		{
			// Identities that already have a sleeper or have no saved state are left alone.
			if (identities.Current.Value.Sleeper != null)
			{
				continue;
			}

			if (identities.Current.Value.PlayerStateByes == null)
			{
				continue;
			}
			
			if (IsDead(identities.Current.Value))
			{
				GameObject ghost = HNetworkManager.Instance.NetInstantiate(Singleton<RuntimeAssetManager>.Instance.RefList.GhostSleeperPrefab, Vector3.zero, Quaternion.identity, 0, 65535);
				GhostSleeper ghostSleeper = ghost.GetComponent<GhostSleeper>();
				ghostSleeper.LinkPlayer(identities.Current.Value);
				ghostsCreated++;
			}
			else
			{
				// Saved state starts with the dead flag, then position and rotation, matching the
				// read in IsDead.
				BitStream state = new BitStream(identities.Current.Value.PlayerStateByes, false);
				if (state.ReadBoolean())
				{
					//Dead? should be handled above, skip
					continue;
				}

				Vector3 position = state.ReadVector3();
				Quaternion rotation = state.ReadQuaternion();
				if (position.IsNan())
				{
					//To avoid explosion, this could be the only state we have from last time and if we died offline we should avoid creating
					Debug.LogError($"{identities.Current.Value.Name}'s position had NaN, skipping creating defensive sleeper\nid64:{identities.Current.Value.SteamId}");
					continue;
				}

				SleeperServer.CreateSleeper(Configuration.GetSleeperInstantiateConfig(), identities.Current.Value, position, rotation);
				//Defensive sleeper, used when we don't have a sleeper, such as after a server hard crash
				sleepersCreated++;
			}
		}

		// The summary is logged only when at least one sleeper was made, even if ghosts were
		// created.
		if (sleepersCreated > 0)
			Debug.Log($"Created {sleepersCreated} sleepers and {ghostsCreated} ghosts defensively");
	}

	/// <summary>
	/// Applies the configured handcraft recipe list to the player prefab's crafter and, when
	/// present, to its owner object's crafter.
	/// </summary>
	public override void OnLevelLoadedCommon()
	{
		//When maps are loaded update the player entity so that crafting works correctly
		NetworkInstantiateConfig playerInstConfig = Singleton<RuntimeAssetManager>.Instance.RefList.PlayerEntity;
		Crafter prefabCrafter = playerInstConfig.GetComponent<Crafter>();
		if(prefabCrafter != null)
		{
			prefabCrafter.RecipeLists = new RecipeList[] { Configuration.HandcraftRecipeList };
			if(playerInstConfig.OwnerObject != null)
			{
				Crafter playerCrafter = playerInstConfig.OwnerObject.GetComponent<Crafter>();
				if(playerCrafter != null)
				{
					playerCrafter.RecipeLists = new RecipeList[] { Configuration.HandcraftRecipeList };
				}
			}
		}
	}

	/// <summary>
	/// Format: UInt16 entry count, then per entry the SteamID as UInt64 and the death key string.
	/// </summary>
	public override void WriteToSave(BitStream stream)
	{
		stream.WriteUInt16((ushort)_playerDeathInfo.Count);
		var deathEntries = _playerDeathInfo.GetEnumerator();
		while (deathEntries.MoveNext())
		{
			var key = deathEntries.Current.Key.SteamId.m_SteamID;
			var value = deathEntries.Current.Value;

			stream.WriteUInt64(key);
			stream.WriteString(value);
		}
	}

	public override void ReadFromSave(BitStream stream)
	{
		ushort entries = stream.ReadUInt16();
		for (int i = 0; i < entries; i++)
		{
			// Both fields are read before the identity lookup so unknown players are skipped
			// without misaligning the stream.
			var key = stream.ReadUInt64();
			var deathKey = stream.ReadString();
			var identity = GameManager.Instance.GetIdentity(key);
			if (identity == null)
			{
				continue;
			}
			_playerDeathInfo[identity] = deathKey;
		}
	}

	/// <summary>
	/// Checks the live entity first, then the sleeper, then the first boolean of saved state;
	/// missing or unreadable state counts as alive.
	/// </summary>
	public override bool IsDead(PlayerIdentity identity)
	{
		if (identity.ConnectedSession != null && identity.ConnectedSession.WorldPlayerEntity != null)
		{
			return identity.ConnectedSession.WorldPlayerEntity.PlayerStatManager.Dead;
		}
		else if (identity.Sleeper != null)
		{
			return identity.Sleeper.IsDead;
		}

		if (identity.PlayerStateByes == null)
		{
			return false;
		}

		try
		{
			BitStream stream = new BitStream(identity.PlayerStateByes, false);
			var read = stream.ReadBoolean();
			return read;
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
		}

		return false;
	}
}
