/*
 * Client-side view of a bed spawn point, filled only by the server's SyncData RPC and read by the
 * bed window. The owner, primary flag and respawn time are stored, and then Invalidated is raised
 * so listeners redraw. SetSpawn asks the server to make this bed the player's spawn.
 */
using UnityEngine;
using uLink;
using UnityEngine.UI;

public class BedMachineClient : HurtMonoBehavior, IMachine
{
	public bool Powered { get; set; } //FAKE
	public bool IsPrimary;
	public string OwnerName;
	public string OwnerId;
	public Text ProxyName;
	/// <summary>
	/// Looked up or created in Awake; the IMachine properties below read through it.
	/// </summary>
	private EntityReferenceCache _refCache;

	/// <summary>
	/// Local Time.time at which respawn becomes available, for comparison with Time.time on this
	/// client.
	/// </summary>
	public float TimeSpawnAvailable;
	public VoidEventHandler Invalidated { get; set; }
	public Inventory Storage { get { return _refCache.Storage; } }
	public EntityStats Stats { get { return _refCache.Stats; } }
	public IUsable Usable { get { return _refCache.UsableServer; } }
	public IUsableClient UsableClient { get { return _refCache.UsableClient; } }
	public void TogglePoweredClient()//FAKE
	{
	}

	public void Awake()
	{
		_refCache = gameObject.GetOrAddComponent<EntityReferenceCache>();
	}

	[RPC]
	public void SyncData(bool isPrimary, string ownerName, string ownerId, float respawnAvaiableTimeDelta)
	{
		IsPrimary = isPrimary;
		OwnerName = ownerName;
		OwnerId = ownerId;
		//need to sync in a way that isn't affected by disconnected clients
		var timeToSpawn = respawnAvaiableTimeDelta - (float)uLink.NetworkTime.serverTime;
		TimeSpawnAvailable = timeToSpawn + Time.time;

		Invalidated?.Invoke();
	}

	public void SetSpawn()
	{
		this.RPC("SetSpawnServer", uLink.RPCMode.Server);
	}

	public bool IsMine()
	{
		// OwnerId is the owner's SteamId as a string, and empty when the bed has no owner.
		return OwnerId == Singleton<GameManager>.Instance.LocalIdentifier.ToString();
	}
}
