/*
 * On the server, removes a machine that loses power after having been powered at least once. Its
 * inventory is dropped first, and then the object is network-destroyed.
 */
using UnityEngine;

public class DestroyWhenUnpowered : SlowUpdater
{
	private IMachine _machine;
	private bool _firstTick;
	private bool _hasBeenPowered;
	private Inventory _inventory;

	private void Awake()
	{
		this._machine = base.gameObject.GetComponentByInterface<IMachine>();
		this._inventory = base.gameObject.GetComponent<Inventory>();
	}

	public override void NetworkStart()
	{
		this._firstTick = false;
		this._hasBeenPowered = false;
	}

	public override float SlowUpdate(float tickSizes)
	{
		// The first call after NetworkStart only sets this flag, on every peer.
		if (!this._firstTick)
		{
			this._firstTick = true;
			return 0f;
		}
		if (!uLink.Network.isServer)
		{
			return 0f;
		}
		if (this._machine.Powered)
		{
			this._hasBeenPowered = true;
		}
		else if (this._hasBeenPowered)
		{
			// A machine that was never powered is left alone, and the inventory is optional.
			if (this._inventory != null)
			{
				this._inventory.DropAll(null, false, -1f);
			}
			Singleton<HNetworkManager>.Instance.NetDestroy(base.networkView);
			return 5f;
		}
		return 0.01f;
	}
}
