/*
 * Runs the server side of a fuel-powered ownership stake. It tracks which players, or for clan
 * totems which clans, are authorised, burns one fuel item from inventory slot 0 every
 * TimePerResource seconds, and starts a decay countdown that net-destroys the stake once fuel is
 * gone. Every state change goes through InvalidateServer, which recomputes the deauth time,
 * replaces the buffered UpdateStateClient RPC and refreshes the map marker. NetworkStart claims
 * the stake's ownership cell and subscribes to clan and level events, and OnNetDestroy undoes
 * both. Territory control totems skip fuel, decay and the map marker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using uLink;

public class OwnershipStakeServer : SlowUpdaterRefTracked<OwnershipStakeServer>, IComponentSerializable, IItemUpdateSubscriber
{
	/// <summary>
	/// With StakeDeauthTime at 432000 this is 21600 seconds per fuel item, so 20 items last the
	/// whole StakeDeauthTime.
	/// </summary>
	public static float TimePerResource
	{
		get
		{
			if (uLink.Network.isClient)
			{
				UnityEngine.Debug.LogError("Accessing TimePerResource but we are client!");
			}
			return OwnershipStakeServer.StakeDeauthTime / 20f;
		}
	}

	/// <summary>
	/// Length of the decay phase: with the default values, max(21600 / 2, 300) = 10800 seconds.
	/// </summary>
	public static float DestroyTime
	{
		get
		{
			return Math.Max(OwnershipStakeServer.TimePerResource / 2f, OwnershipStakeServer.UnderAttackCooldownTime);
		}
	}

	/// <summary>
	/// The map marker is fetched only for stakes that are not territory control totems; every later
	/// marker use checks that flag first.
	/// </summary>
	private void Awake()
	{
		this._usableBase = gameObject.GetComponentByInterface<IUsable>();
		this._storage = gameObject.GetComponent<Inventory>();
		this._storage.Invalidated += new Inventory.InvalidatedEventHandler(this.StorageOnInvalidated);
		if (!this.IsTerritoryControlTotem)
		{
			this._mapMarkerObject = base.GetComponent<MapMarkerObject>();
		}
	}

	/// <summary>
	/// A stake whose position is inside rock is net-destroyed as soon as it starts.
	/// </summary>
	public override void Start()
	{
		base.Start();
		if (PhysicsHelpers.IsInRock(base.transform.position, false))
		{
			UnityEngine.Debug.LogWarning(string.Format("ownership stake detected in rock!\ndestroying stake @ {0}", base.transform.position));
			Singleton<HNetworkManager>.Instance.NetDestroy(base.networkView);
		}
	}

	/// <summary>
	/// Resets all authorisation and timer state to that of a fresh stake with a full
	/// TimePerResource countdown. It then claims this position's ownership cell and subscribes to
	/// clan and level-load events, which OnNetDestroy removes.
	/// </summary>
	protected override void NetworkStart()
	{
		this.MinBuildRank = EClanRank.Recruit;
		this.AuthorizedPlayers.Clear();
		this.AuthorizedClans.Clear();
		this._authedClansBuffer.Clear();
		this.TerritoryName = string.Empty;
		this.TimeTilNextResource = OwnershipStakeServer.TimePerResource;
		this.TimeTilDeauth = OwnershipStakeServer.TimePerResource * 20f;
		this.DestroyTimer = 0f;
		Singleton<ConstructionManager>.Instance.OwnershipCells[ConstructionUtilities.GetOwnershipCell(base.transform.position)] = this;
		this.IsDestroying = false;
		this._storage.Enabled = true;
		this._storage.Invalidate(false);
		this.RecalculateDeauthTime();
		this.InvalidateServer();
		SingletonSlowUpdater<ClanManager>.Instance.OnClanmemberAdded += new Action<Clan, PlayerIdentity>(this.OnClanChanged);
		SingletonSlowUpdater<ClanManager>.Instance.OnClanmemberRemoved += new Action<Clan, PlayerIdentity>(this.OnClanChanged);
		SingletonSlowUpdater<ClanManager>.Instance.OnClanDisbanded += new Action<Clan>(this.OnClanDisbanded);
		Singleton<GameManager>.Instance.OnLevelLoadFinish += new Action(this.OnLevelLoadFinish);
	}

	/// <summary>
	/// Unhooks the inventory handler added in Awake.
	/// </summary>
	protected override void OnDestroy()
	{
		base.OnDestroy();
		if (this._storage != null && !this._storage.Equals(null))
		{
			this._storage.Invalidated -= new Inventory.InvalidatedEventHandler(this.StorageOnInvalidated);
		}
	}

	/// <summary>
	/// Runs on every inventory invalidation. If slot 0 now holds a different item, it moves the
	/// GlobalItemManager subscription from the old fuel item to the new one, so ItemUpdated and
	/// ItemDestroyed follow the current fuel. It then rebroadcasts state while the object is
	/// active.
	/// </summary>
	private void StorageOnInvalidated(Inventory sender)
	{
		ItemObject fuelItem = this._fuelItem;
		this._fuelItem = this._storage.GetSlot(0);
		if (fuelItem == this._fuelItem)
		{
			return;
		}
		if (fuelItem != null)
		{
			Singleton<GlobalItemManager>.Instance.UnSubscribeToItem(this, fuelItem);
		}
		if (this._fuelItem != null)
		{
			Singleton<GlobalItemManager>.Instance.SubscribeToItem(this, this._fuelItem);
		}
		if (gameObject.activeSelf)
		{
			this.InvalidateServer();
		}
	}

	/// <summary>
	/// Seconds until fuel runs out: every item except the one being burned is worth a full
	/// TimePerResource, plus what is left of the current one. For example, a stack of 3 with 5000 s
	/// left gives 2 × 21600 + 5000 = 48200. Without fuel it mirrors DestroyTimer, which counts down
	/// from zero during decay.
	/// </summary>
	private void RecalculateDeauthTime()
	{
		if (this._fuelItem == null)
		{
			this.TimeTilDeauth = this.DestroyTimer;
			return;
		}
		this.TimeTilDeauth = (float)(this._fuelItem.StackSize - 1) * OwnershipStakeServer.TimePerResource + this.TimeTilNextResource;
	}

	/// <summary>
	/// Called with the elapsed tick time. The returned value is handed back to the slow updater:
	/// 0.1 while running, 5 after net-destroying, and 0 for territory control totems, which only
	/// track attack status.
	/// </summary>
	public override float SlowUpdate(float tickSizes)
	{
		this.UpdateUnderAttackStatus();
		if (this.IsTerritoryControlTotem)
		{
			return 0f;
		}
		this.RecalculateDeauthTime();
		this._fuelItem = this._storage.GetSlot(0);
		// An empty slot or empty stack starts decay; InvalidateServer runs only on this
		// transition, so clients receive the change once.
		if (this._fuelItem == null || this._fuelItem.StackSize <= 0)
		{
			if (!this.IsDestroying)
			{
				this.IsDestroying = true;
				this.InvalidateServer();
			}
		}
		// Once decaying, this branch returns before the else below, so nothing in this method
		// clears IsDestroying. Storage stays disabled and player authorisations are wiped on every
		// tick. DestroyTimer runs from 0 down to -DestroyTime, which is 10800 s with default
		// values, before the stake is net-destroyed.
		if (this.IsDestroying)
		{
			this.DestroyTimer -= tickSizes;
			// The clamp caps a restored timer at DestroyTime, so decay lasts at most twice
			// DestroyTime.
			this.DestroyTimer = Math.Min(this.DestroyTimer, OwnershipStakeServer.DestroyTime);
			this.AuthorizedPlayers.Clear();
			this._storage.Enabled = false;
			if (this.DestroyTimer < -OwnershipStakeServer.DestroyTime)
			{
				Singleton<HNetworkManager>.Instance.NetDestroy(base.networkView);
				return 5f;
			}
			return 0.1f;
		}
		else
		{
			this.IsDestroying = false;
			this.DestroyTimer = 0f;
		}
		// While fuelled, the countdown is clamped to at most one TimePerResource. When it reaches
		// zero, one item is consumed and the countdown restarts.
		this.TimeTilNextResource -= tickSizes;
		this.TimeTilNextResource = Math.Min(this.TimeTilNextResource, OwnershipStakeServer.TimePerResource);
		if (this.TimeTilNextResource <= 0f && this._fuelItem != null)
		{
			this._fuelItem.ReduceStackSize(1);
			this.TimeTilNextResource = OwnershipStakeServer.TimePerResource;
			this.InvalidateServer();
		}
		return 0.1f;
	}

	/// <summary>
	/// Compares IsUnderAttack with the cached flag and fires OnUnderAttackChanged when the two
	/// differ.
	/// </summary>
	private void UpdateUnderAttackStatus()
	{
		bool underAttack = this.IsUnderAttack();
		if (underAttack != this._isUnderAttack && this.OnUnderAttackChanged != null)
		{
				this._isUnderAttack = underAttack;
				this.OnUnderAttackChanged();
		}
	}

	/// <summary>
	/// Resolves the clan GUIDs read by DeSerializeForSave into Clan objects and skips GUIDs with no
	/// matching clan. AuthorizedClans is a set, so running this again adds no duplicates.
	/// </summary>
	private void OnLevelLoadFinish()
	{
		foreach (string clanGuid in this._authedClansBuffer)
		{
			Clan clan = SingletonSlowUpdater<ClanManager>.Instance.GetClan(clanGuid);
			if (clan != null)
			{
				this.AuthorizedClans.Add(clan);
			}
		}
		this.InvalidateServer();
		this._storage.Invalidate(false);
	}

	/// <summary>
	/// Rebroadcasts only if the disbanded clan was authorised here.
	/// </summary>
	private void OnClanDisbanded(Clan clan)
	{
		if (this.AuthorizedClans.Remove(clan))
		{
			this.InvalidateServer();
		}
	}

	/// <summary>
	/// A membership change in an authorised clan changes who may see the map marker, so only the
	/// marker is refreshed.
	/// </summary>
	private void OnClanChanged(Clan clan, PlayerIdentity player)
	{
		if (this.AuthorizedClans.Contains(clan))
		{
			this.InvalidateMarker();
		}
	}

	/// <summary>
	/// Client request to authorise the sender; it is ignored for players without authority or while
	/// the stake is decaying.
	/// </summary>
	[uLink.RPC]
	public void AuthorizeServer(uLink.NetworkMessageInfo info)
	{
		if (!this.HasAuthority(info.sender) || this.IsDestroying)
		{
			return;
		}
		GameObject playerEntity = GameManagerUtilities.GetPlayerEntity(info.sender);
		if (playerEntity != null)
		{
			PlayerIdentity identity = Singleton<GameManager>.Instance.GetIdentity(info.sender);
			this.Authorize(identity, playerEntity);
		}
	}

	/// <summary>
	/// Removes the sender's authorisation under the same checks as AuthorizeServer.
	/// </summary>
	[uLink.RPC]
	public void DeauthorizeServer(uLink.NetworkMessageInfo info)
	{
		if (!this.HasAuthority(info.sender) || this.IsDestroying)
		{
			return;
		}
		GameObject playerEntity = GameManagerUtilities.GetPlayerEntity(info.sender);
		if (playerEntity != null)
		{
			PlayerIdentity identity = Singleton<GameManager>.Instance.GetIdentity(info.sender);
			this.Deauthorize(identity, playerEntity);
		}
	}

	/// <summary>
	/// A non-null result from the OnPlayerDeauthorize hook cancels the call. Clan totems remove the
	/// caller's whole clan and require Officer rank or higher through CheckClanPrivilege. Personal
	/// stakes remove only the caller, tell their client it is no longer authorised and refresh
	/// their stake spawn authorisation.
	/// </summary>
	public void Deauthorize(PlayerIdentity identity, GameObject ownerEntity)
	{
		if (Oxide.Core.Interface.CallHook("OnPlayerDeauthorize", identity.ConnectedSession, ownerEntity, this) != null)
		{
			return;
		}
		if (this.IsClanTotem)
		{
			if (!OwnershipStakeServer.CheckClanPrivilege(identity))
			{
				return;
			}
			Clan clan = identity.Clan;
			this.DeAuthClan(clan);
			this.InvalidateServer();
		}
		else
		{
			if (!this.AuthorizedPlayers.Contains(identity))
			{
				return;
			}
			this.AuthorizedPlayers.Remove(identity);
			this.InvalidateServer();
			this.RPC("SyncTerritoryStatus", identity.ConnectedSession.Player, new object[]
			{
				false
			});
			Singleton<PlayerSpawnManager>.Instance.InvalidateStakeAuth(identity);
		}
		Oxide.Core.Interface.CallHook("OnPlayerDeauthorized", identity.ConnectedSession, ownerEntity, this);
	}

	/// <summary>
	/// Does nothing for a clan that is not authorised. Otherwise it tells each fully connected
	/// member their status is false and refreshes their spawn authorisation; members who are not
	/// connected are skipped.
	/// </summary>
	private void DeAuthClan(Clan clan)
	{
		if (!this.AuthorizedClans.Contains(clan))
		{
			return;
		}
		this.AuthorizedClans.Remove(clan);
		this.InvalidateServer();
		foreach (ulong memberId in clan.GetMemebers())
		{
			PlayerIdentity identity = Singleton<GameManager>.Instance.GetIdentity(memberId);
			if (!identity.FullyConnected())
			{
				continue;
			}
			this.RPC("SyncTerritoryStatus", identity.ConnectedSession.Player, new object[]
			{
				false
			});
			Singleton<PlayerSpawnManager>.Instance.InvalidateStakeAuth(identity);
		}
	}

	/// <summary>
	/// A non-null OnPlayerAuthorize hook result cancels the call. Clan totems add the caller's clan
	/// unless they have none or it is already present. A territory control totem first deauthorises
	/// every current clan and resets MinBuildRank, so it holds one clan at a time. Personal stakes
	/// add just the caller. Finally the caller receives their door status, computed without the
	/// empty-stake allowance.
	/// </summary>
	public void Authorize(PlayerIdentity identity, GameObject ownerEntity)
	{
		if (Oxide.Core.Interface.CallHook("OnPlayerAuthorize", identity.ConnectedSession, ownerEntity, this) != null)
		{
			return;
		}
		if (this.IsClanTotem)
		{
			if (identity.Clan == null)
			{
				return;
			}
			if (this.AuthorizedClans.Contains(identity.Clan))
			{
				return;
			}
			if (this.IsTerritoryControlTotem)
			{
				// The set is copied because DeAuthClan removes from it during the loop, and a
				// HashSet cannot be changed while enumerated.
				List<Clan> previousClans = this.AuthorizedClans.ToList<Clan>();
				foreach (Clan clan in previousClans)
				{
					this.DeAuthClan(clan);
				}
				this.MinBuildRank = EClanRank.Recruit;
			}
			this.AuthorizedClans.Add(identity.Clan);
			if (this.OnClanAuthorized != null)
			{
				this.OnClanAuthorized(identity.Clan);
			}
			foreach (ulong memberId in identity.Clan.GetMemebers())
			{
				PlayerIdentity memberIdentity = Singleton<GameManager>.Instance.GetIdentity(memberId);
				Singleton<PlayerSpawnManager>.Instance.InvalidateStakeAuth(memberIdentity);
			}
		}
		else
		{
			this.AuthorizedPlayers.Add(identity);
			Singleton<PlayerSpawnManager>.Instance.InvalidateStakeAuth(identity);
		}
		this.InvalidateServer();
		this.RPC("SyncTerritoryStatus", identity.ConnectedSession.Player, new object[]
		{
			this.IsDoorAuthorized(identity, false)
		});
		Oxide.Core.Interface.CallHook("OnPlayerAuthorized", identity.ConnectedSession, ownerEntity, this);
	}

	/// <summary>
	/// Requires a clan and a rank of at least Officer; each failure sends the player an alert and
	/// returns false.
	/// </summary>
	private static bool CheckClanPrivilege(PlayerIdentity identity)
	{
		if (identity.Clan == null)
		{
			Singleton<AlertManager>.Instance.ComplexTextNotificationServer(identity.ConnectedSession.Player, "Alerts/NoClan", new string[0]);
			return false;
		}
		if (identity.Clan.GetClanRank(identity) < EClanRank.Officer)
		{
			Singleton<AlertManager>.Instance.ComplexTextNotificationServer(identity.ConnectedSession.Player, "Alerts/InsuficientRank", new string[0]);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Recomputes TimeTilDeauth, then broadcasts newline-joined clan or player names (a null name
	/// becomes empty), the territory name, both timers, TimePerResource and the build rank as a
	/// byte. It also refreshes the map marker and raises OnAuthChange.
	/// </summary>
	public void InvalidateServer()
	{
		this.RecalculateDeauthTime();
		var names = this.IsClanTotem ? string.Join("\n", (from x in this.AuthorizedClans select x.ClanName ?? string.Empty).ToArray<string>()) : string.Join("\n", (from x in this.AuthorizedPlayers select x.Name ?? string.Empty).ToArray<string>());
		// Removing the earlier buffered call means clients that connect later receive only the
		// latest state, and the buffer does not grow with every update.
		base.RemoveRPCsByName("UpdateStateClient");
		this.RPC("UpdateStateClient", uLink.RPCMode.OthersBuffered, new object[]
		{
			names,
			this.TerritoryName,
			this.TimeTilNextResource,
			this.TimeTilDeauth,
			OwnershipStakeServer.TimePerResource,
			(byte)this.MinBuildRank
		});
		this.InvalidateMarker();
		if (this.OnAuthChange != null)
		{
			this.OnAuthChange();
		}
	}

	/// <summary>
	/// Replies only to the sender with their door-authorisation status, ignoring the empty-stake
	/// allowance. A call arriving on a client is logged but not stopped.
	/// </summary>
	[uLink.RPC]
	public void RPCGetTerritoryStatus(uLink.NetworkMessageInfo info)
	{
		if (!uLink.Network.isServer)
		{
			UnityEngine.Debug.LogError("This should not be called from the client!");
		}
		if (!this.HasAuthority(info.sender))
		{
			UnityEngine.Debug.LogError("Player attempted to do something they are not allowed: 24");
			return;
		}
		PlayerIdentity identity = Singleton<GameManager>.Instance.GetIdentity(info.sender);
		if (identity == null)
		{
			UnityEngine.Debug.LogError("Player had no identity!", this);
			return;
		}
		this.RPC("SyncTerritoryStatus", info.sender, new object[]
		{
			this.IsDoorAuthorized(identity, false)
		});
	}

	/// <summary>
	/// Any player with authority may rename; the name passes through
	/// ChatManagerServer.CleanupGeneral before it is broadcast.
	/// </summary>
	[uLink.RPC]
	public void ChangeTerritoryNameServer(string newName, uLink.NetworkMessageInfo info)
	{
		if (!this.HasAuthority(info.sender))
		{
			return;
		}
		this.TerritoryName = ChatManagerServer.CleanupGeneral(newName);
		this.InvalidateServer();
	}

	/// <summary>
	/// Save layout: an Int32 count, then that many clan GUID strings or UInt64 Steam IDs depending
	/// on IsClanTotem, then the territory name, TimeTilNextResource, DestroyTimer and MinBuildRank
	/// as Int16. TimeTilDeauth is not saved because InvalidateServer recomputes it.
	/// </summary>
	public void SerializeForSave(uLink.BitStream stream)
	{
		if (this.IsClanTotem)
		{
			stream.WriteInt32(this.AuthorizedClans.Count);
			foreach (Clan clan in this.AuthorizedClans)
			{
				stream.WriteString(clan.ClanGuid);
			}
		}
		else
		{
			stream.WriteInt32(this.AuthorizedPlayers.Count);
			foreach (PlayerIdentity playerIdentity in this.AuthorizedPlayers)
			{
				stream.WriteUInt64(playerIdentity.SteamId.m_SteamID);
			}
		}
		stream.WriteString(this.TerritoryName);
		stream.WriteSingle(this.TimeTilNextResource);
		stream.WriteSingle(this.DestroyTimer);
		stream.WriteInt16((short)this.MinBuildRank);
	}

	/// <summary>
	/// Reads the SerializeForSave layout, so IsClanTotem must match the saved stake. Clan GUIDs are
	/// only buffered until OnLevelLoadFinish, and player IDs with no identity are dropped.
	/// </summary>
	public void DeSerializeForSave(uLink.BitStream stream)
	{
		int count = stream.ReadInt32();
		if (this.IsClanTotem)
		{
			for (int i = 0; i < count; i++)
			{
				this._authedClansBuffer.Add(stream.ReadString());
			}
		}
		else
		{
			for (int j = 0; j < count; j++)
			{
				PlayerIdentity identity = Singleton<GameManager>.Instance.GetIdentity(stream.ReadUInt64());
				if (identity != null && !this.AuthorizedPlayers.Contains(identity))
				{
					this.AuthorizedPlayers.Add(identity);
				}
			}
		}
		this.TerritoryName = stream.ReadString();
		this.TimeTilNextResource = stream.ReadSingle();
		this.DestroyTimer = stream.ReadSingle();
		this.MinBuildRank = (EClanRank)stream.ReadInt16();
		this.InvalidateServer();
		this._storage.Invalidate(false);
	}

	/// <summary>
	/// Server-only cleanup: releases the ownership cell, deregisters the marker, drops the fuel
	/// subscription, refreshes spawn authorisation for every affected player and removes the event
	/// handlers added in NetworkStart.
	/// </summary>
	protected override void OnNetDestroy()
	{
		base.OnNetDestroy();
		if (!uLink.Network.isServer)
		{
			return;
		}
		// A failed cell removal is logged only for a stake that was not decaying.
		if (!Singleton<ConstructionManager>.Instance.OwnershipCells.Remove(ConstructionUtilities.GetOwnershipCell(base.transform.position)) && !this.IsDestroying)
		{
			UnityEngine.Debug.LogError("Failed to remove ownership stake from ConstructionManager.OwnershipCells", this);
		}
		if (!this.IsTerritoryControlTotem)
		{
			Singleton<MapManagerServer>.Instance.DeregisterMarker(this._mapMarkerObject.Data);
		}
		if (this._fuelItem != null)
		{
			Singleton<GlobalItemManager>.Instance.UnSubscribeToItem(this, this._fuelItem);
		}
		if (this.IsClanTotem)
		{
			foreach (Clan clan in this.AuthorizedClans)
			{
				foreach (ulong memberId in clan.GetMemebers())
				{
					PlayerIdentity identity = Singleton<GameManager>.Instance.GetIdentity(memberId);
					Singleton<PlayerSpawnManager>.Instance.InvalidateStakeAuth(identity);
				}
			}
		}
		else
		{
			foreach (PlayerIdentity identity in this.AuthorizedPlayers)
			{
				Singleton<PlayerSpawnManager>.Instance.InvalidateStakeAuth(identity);
			}
		}
		SingletonSlowUpdater<ClanManager>.Instance.OnClanmemberAdded -= new Action<Clan, PlayerIdentity>(this.OnClanChanged);
		SingletonSlowUpdater<ClanManager>.Instance.OnClanmemberRemoved -= new Action<Clan, PlayerIdentity>(this.OnClanChanged);
		SingletonSlowUpdater<ClanManager>.Instance.OnClanDisbanded -= new Action<Clan>(this.OnClanDisbanded);
		Singleton<GameManager>.Instance.OnLevelLoadFinish -= new Action(this.OnLevelLoadFinish);
	}

	/// <summary>
	/// Dead players never have authority. Otherwise the network view's owner does, and anyone else
	/// needs the usable component to allow their server interaction reference.
	/// </summary>
	private bool HasAuthority(uLink.NetworkPlayer player)
	{
		GameObject playerEntity = GameManagerUtilities.GetPlayerEntity(player);
		PlayerStatManager statManager = playerEntity.GetComponent<PlayerStatManager>();
		return !statManager.Dead && (!(this.networkView.owner != player) || this._usableBase.IsAllowed(statManager.RefCache.InteractServer));
	}

	/// <summary>
	/// Called through the GlobalItemManager subscription when the fuel stack changes; updates for
	/// any other item are logged and ignored.
	/// </summary>
	public void ItemUpdated(ItemObject item)
	{
		if (item != this._fuelItem)
		{
			UnityEngine.Debug.LogError("Got an ItemUpdated update for an item that wasn't our fuel item?");
			return;
		}
		this.RecalculateDeauthTime();
		this.InvalidateServer();
	}

	public void ItemDestroyed(ItemObject item)
	{
		if (item != this._fuelItem)
		{
			UnityEngine.Debug.LogError("Got an ItemDestroyed update for an item that wasn't our fuel item?");
			return;
		}
		this.RecalculateDeauthTime();
		this.InvalidateServer();
	}

	/// <summary>
	/// Rebuilds the marker data: visible to every member of each authorised clan, or to the
	/// authorised players, labelled with the territory name and expiring when fuel runs out. During
	/// decay it becomes global and red, with MaxDistance set to UnderAttackCooldownTime.
	/// </summary>
	public void InvalidateMarker()
	{
		if (this.IsTerritoryControlTotem)
		{
			return;
		}
		MapMarkerData data = this._mapMarkerObject.Data;
		data.Global = this.IsDestroying;
		data.AuthorisedPlayers.Clear();
		if (this.IsClanTotem)
		{
			foreach (Clan clan in this.AuthorizedClans)
			{
				if (clan == null)
				{
					continue;
				}
				foreach (ulong memberId in clan.GetMemebers())
				{
					PlayerIdentity identity = Singleton<GameManager>.Instance.GetIdentity(memberId);
					if (identity != null)
					{
						data.AuthorisedPlayers.Add(identity);
					}
				}
			}
		}
		else
		{
			foreach (PlayerIdentity identity in this.AuthorizedPlayers)
			{
				data.AuthorisedPlayers.Add(identity);
			}
		}
		data.Label = this.TerritoryName;
		data.Color = ((!this.IsDestroying) ? Color.white : Color.red);
		float expireTime = (!this.IsTerritoryControlTotem) ? ((float)uLink.NetworkTime.serverTime + this.TimeTilDeauth) : -1f;
		// Expiry during decay uses the remaining decay time; e.g. DestroyTime 10800 and
		// DestroyTimer -800 give 10000 s.
		data.ExpireTime = ((!this.IsDestroying) ? expireTime : ((float)uLink.NetworkTime.serverTime + Mathf.Abs(OwnershipStakeServer.DestroyTime + this.DestroyTimer)));
		data.MaxDistance = ((!this.IsDestroying) ? float.MaxValue : OwnershipStakeServer.UnderAttackCooldownTime);
		this._mapMarkerObject.InvalidateAuth();
		this._mapMarkerObject.InvalidateInfrequent();
	}

	/// <summary>
	/// Every rejection still calls InvalidateServer, which resends the unchanged MinBuildRank. The
	/// sender needs authority, a clan, strict door authorisation and a clan rank at least as high
	/// as both the current and the requested minimum, so nobody can request a rank above their own.
	/// </summary>
	[RPC]
	public void RPCSetBuildPermissionRank(byte rankIndex, uLink.NetworkMessageInfo info)
	{
		if (!this.HasAuthority(info.sender))
		{
			this.InvalidateServer();
			return;
		}
		EClanRank requestedRank = (EClanRank)rankIndex;
		if (requestedRank < EClanRank.Recruit)
		{
			this.InvalidateServer();
			return;
		}
		PlayerIdentity identity = Singleton<GameManager>.Instance.GetIdentity(info.sender);
		if (identity == null || identity.Clan == null)
		{
			this.InvalidateServer();
			return;
		}
		EClanRank clanRank = identity.Clan.GetClanRank(identity);
		if (!this.IsDoorAuthorized(identity, true))
		{
			this.InvalidateServer();
			return;
		}
		if (this.MinBuildRank > clanRank || clanRank < requestedRank)
		{
			Singleton<AlertManager>.Instance.GenericTextNotificationServer("Alerts/Insufficient clan rank", info.sender);
			this.InvalidateServer();
			return;
		}
		this.MinBuildRank = requestedRank;
		this.InvalidateServer();
	}

	/// <summary>
	/// On clan totems this tests membership of any authorised clan by Steam ID, or returns true for
	/// a clanless totem when allowOnEmpty is set. On personal stakes it tests set membership, and
	/// allowOnEmpty has no effect.
	/// </summary>
	public bool IsDoorAuthorized(PlayerIdentity identity, bool allowOnEmpty = true)
	{
		if (this.IsClanTotem)
		{
			if (allowOnEmpty && this.AuthorizedClans.Count == 0)
			{
				return true;
			}
			using (HashSet<Clan>.Enumerator clanEnumerator = this.AuthorizedClans.GetEnumerator())
			{
				while (clanEnumerator.MoveNext())
				{
					if (clanEnumerator.Current.GetMemebers().Contains(identity.SteamId.m_SteamID))
					{
						return true;
					}
				}
			}
			return false;
		}
		return this.AuthorizedPlayers.Contains(identity);
	}

	/// <summary>
	/// Clan totems also require a clan rank of at least MinBuildRank unless ignoreRank is set; a
	/// player without a clan fails that check.
	/// </summary>
	public bool IsBuildAuthorized(PlayerIdentity identity, bool ignoreRank = false)
	{
		if (this.IsClanTotem)
		{
			bool rankAllowed = ignoreRank || (identity.Clan != null && identity.Clan.GetClanRank(identity) >= this.MinBuildRank);
			return this.IsDoorAuthorized(identity, true) && rankAllowed;
		}
		return this.IsDoorAuthorized(identity, true);
	}

	/// <summary>
	/// True for 300 seconds after the last TriggerAttack; the initial -99999 keeps a new stake out
	/// of that window.
	/// </summary>
	public bool IsUnderAttack()
	{
		return this._lastTimeUnderAttack + OwnershipStakeServer.UnderAttackCooldownTime > UnityEngine.Time.time;
	}

	/// <summary>
	/// Fires the change event at once instead of waiting for the next slow update.
	/// </summary>
	public void TriggerAttack()
	{
		this._lastTimeUnderAttack = UnityEngine.Time.time;
		this.UpdateUnderAttackStatus();
	}

	[UnityEngine.ContextMenu("Dump Authed Clans")]
	public void DumpAuthedClans()
	{
		string dump = string.Format("dumping {0} authed clans", this.AuthorizedClans.Count);
		using (HashSet<Clan>.Enumerator clanEnumerator = this.AuthorizedClans.GetEnumerator())
		{
			while (clanEnumerator.MoveNext())
			{
				dump += string.Format("\n{0}", clanEnumerator.Current.ClanName);
			}
		}
		UnityEngine.Debug.Log(dump);
	}

	[UnityEngine.ContextMenu("Dump Authed Players")]
	public void DumpAuthedPlayers()
	{
		string dump = string.Format("dumping {0} authed players", this.AuthorizedPlayers.Count);
		using (HashSet<PlayerIdentity>.Enumerator playerEnumerator = this.AuthorizedPlayers.GetEnumerator())
		{
			while (playerEnumerator.MoveNext())
			{
				dump += string.Format("\n{0}", playerEnumerator.Current.SteamId);
			}
		}
		UnityEngine.Debug.Log(dump);
	}

	/// <summary>
	/// Personal-stake authorisations; clan totems check AuthorizedClans instead.
	/// </summary>
	public readonly HashSet<PlayerIdentity> AuthorizedPlayers = new HashSet<PlayerIdentity>();

	public HashSet<Clan> AuthorizedClans = new HashSet<Clan>();

	/// <summary>
	/// Same value as the literal 20 used for fuel items per StakeDeauthTime.
	/// </summary>
	public const int ResourceMax = 20;

	/// <summary>
	/// Seconds a full fuel supply lasts; TimePerResource and DestroyTime derive from it.
	/// </summary>
	public static float StakeDeauthTime = 432000f;

	/// <summary>
	/// Clan GUIDs loaded from a save that wait for OnLevelLoadFinish.
	/// </summary>
	private List<string> _authedClansBuffer = new List<string>();

	public bool IsTerritoryControlTotem;

	public bool IsClanTotem;

	public string TerritoryName;

	/// <summary>
	/// Seconds until the next fuel item is consumed; kept at or below TimePerResource while
	/// running.
	/// </summary>
	public float TimeTilNextResource;

	public float TimeTilDeauth;

	/// <summary>
	/// Zero while fuelled; counts down towards -DestroyTime during decay.
	/// </summary>
	public float DestroyTimer;

	public bool IsDestroying;

	private IUsable _usableBase;

	private Inventory _storage;

	private ItemObject _fuelItem;

	private MapMarkerObject _mapMarkerObject;

	public Action OnAuthChange;

	public Action<Clan> OnClanAuthorized;

	public Action OnUnderAttackChanged;

	/// <summary>
	/// Lowest clan rank allowed to build on a clan totem; reset to Recruit on network start and on
	/// a territory takeover.
	/// </summary>
	public EClanRank MinBuildRank;

	private bool _isUnderAttack;

	public const float UnderAttackCooldownTime = 300f;

	private float _lastTimeUnderAttack = -99999f;
}
