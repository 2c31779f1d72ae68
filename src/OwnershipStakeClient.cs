/*
 * Client-side state of a territory ownership stake. The server's UpdateStateClient RPC fills it,
 * and local countdowns run between syncs. Player actions are forwarded to server RPCs. The class
 * also exposes IMachine for the machine UI framework, and static timing values derived from the
 * last synced resource interval.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class OwnershipStakeClient : SlowUpdater, IMachine
{
	public string AuthorizedPlayersClient;
	public bool IsAuthorised;
	public string TerritoryName;
	public float TimeTilNextResource;
	public float TimeTilDeauth = float.MaxValue;
	public Text ProxyName;
	/// <summary>
	/// Static, so every stake on this client shares the value from the most recent sync.
	/// </summary>
	public static float TimePerResource;
	/// <summary>
	/// At least 300. For example, a TimePerResource of 3600 gives 1800.
	/// </summary>
	public static float DestroyTime { get { return Math.Max(TimePerResource / 2, 300); } }
	/// <summary>
	/// Half of TimePerResource, kept between 300 and 1200; 3600 gives 1200.
	/// </summary>
	public static float SmokeTime { get { return Mathf.Clamp(TimePerResource / 2, 300, 1200); } }
	public EClanRank MinBuildRank;
	public bool IsClanStake;
	
	private bool _hasReceivedSync = false;
	private EntityReferenceCache _refCache;

	#region IMachine

	public bool Powered { get; set; }
	public VoidEventHandler Invalidated { get; set; }
	public Inventory Storage { get { return _refCache.Storage; } }
	public EntityStats Stats { get { return _refCache.Stats; } }
	public IUsable Usable { get { return _refCache.UsableServer; } }
	public IUsableClient UsableClient { get { return _refCache.UsableClient; } }
	public void TogglePoweredClient(){}
	public void SetBuildPermissionRank(EClanRank rank)
	{
		// The rank is sent as a byte; UpdateStateClient casts it back.
		this.RPC("RPCSetBuildPermissionRank", uLink.RPCMode.Server, (byte)rank);
	}
	#endregion


	public void Awake()
	{
		_refCache = gameObject.GetOrAddComponent<EntityReferenceCache>();
	}

	public void OnEnable()
	{
		// Countdowns pause until the next server sync after each re-enable.
		_hasReceivedSync = false;//work around for our starting sync getting missed.
	}

	[uLink.RPC]
	public void UpdateStateClient(string authorized, string territoryName, float timeTilNextResource, float timeTilDeauth, float timePerResource, byte minBuildRank)
	{
		// Server instances log an error and ignore this call, so only clients apply the sync.
		if (uLink.Network.isServer)
		{
			Debug.LogError("Received client sync on server!", this);
			return;
		}
		TimeTilNextResource = timeTilNextResource;
		TimeTilDeauth = timeTilDeauth;
		TerritoryName = territoryName;
		ProxyName.text = TerritoryName;
		AuthorizedPlayersClient = authorized;
		TimePerResource = timePerResource;
		MinBuildRank = (EClanRank)minBuildRank;
		Invalidated?.Invoke();
		_hasReceivedSync = true;
	}

	public override float SlowUpdate(float tickSizes)
	{
		if (!_hasReceivedSync) return 0;

		// The resource timer stops at zero, but the deauth timer keeps counting below zero.
		TimeTilNextResource = Mathf.Max(TimeTilNextResource - tickSizes, 0);
		TimeTilDeauth -= tickSizes;

		// Non-zero only after the first sync.
		return 2f;
	}

	public void UpdateTerritoryStatus()
	{
		this.RPC("RPCGetTerritoryStatus", uLink.RPCMode.Server);
	}

	[uLink.RPC]
	public void SyncTerritoryStatus(bool isAuth, uLink.NetworkMessageInfo info)
	{
		IsAuthorised = isAuth;
	}

	public void AuthorizeMe()
	{
		this.RPC("AuthorizeServer", uLink.RPCMode.Server);
	}

	public void SetSpawn()
	{
		// Setting and removing the spawn both call the same server RPC, with true or false.
		this.RPC("SetSpawnServer", uLink.RPCMode.Server, true);
	}

	public void RemoveSpawn()
	{
		this.RPC("SetSpawnServer", uLink.RPCMode.Server, false);
	}

	public void DeauthorizeMe() 
	{
		this.RPC("DeauthorizeServer", uLink.RPCMode.Server);
	}

	public void ChangeTerritoryName(string newName)
	{
		this.RPC("ChangeTerritoryNameServer", uLink.RPCMode.Server, newName);
	}
}
