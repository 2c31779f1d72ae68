/*
 * Server-controlled no-build sphere: SetRadius resizes every child SphereCollider and repeats the
 * size to clients through a buffered RPC that replaces any earlier one, and DelayedDestroy
 * network-destroys the zone after a given time.
 */
using UnityEngine;
using uLink;

[SDKScript]
public class NoBuildZoneSphere : HurtMonoBehavior
{
	private void Awake()
	{
		this._colliders = base.GetComponentsInChildren<SphereCollider>();
		if (this._colliders == null || this._colliders.Length == 0)
		{
			Debug.LogError("Couldn't find sphere collider on NoBuildZoneSphere", this);
		}
	}

	public void SetRadius(float radius)
	{
		// Clients ignore both calls; only the server changes the radius or schedules removal.
		if (!uLink.Network.isServer)
		{
			return;
		}
		foreach (SphereCollider sphereCollider in this._colliders)
		{
			sphereCollider.radius = radius;
		}
		this.RemoveRPCsByName("RPCSetRadius");
		base.RPC("RPCSetRadius", uLink.RPCMode.OthersBuffered, new object[]
		{
			radius
		});
	}

	[uLink.RPC]
	public void RPCSetRadius(float radius)
	{
		foreach (SphereCollider sphereCollider in this._colliders)
		{
			sphereCollider.radius = radius;
		}
	}

	public void DelayedDestroy(float time)
	{
		if (!uLink.Network.isServer)
		{
			return;
		}
		base.Invoke("NetDestroy", time);
	}

	private void NetDestroy()
	{
		HNetworkManager.Instance.NetDestroy(base.networkView);
	}

	private SphereCollider[] _colliders;
}
