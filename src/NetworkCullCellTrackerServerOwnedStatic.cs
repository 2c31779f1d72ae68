/*
 * On the server, puts a networked object into the culling group for its position once, at
 * instantiation, and never moves it afterwards.
 */
using UnityEngine;

[SDKScript]
public class NetworkCullCellTrackerServerOwnedStatic : HurtMonoBehavior
{
	private Transform _transform;

	public void Awake()
	{
		_transform = transform;
	}

	public void OnNetInstantiate()
	{
		if (!uLink.Network.isServer)
		{
			return;
		}

		var pos = _transform.position;
		var group = NetworkCullManager.Instance.GetGroupByPosition(pos);
		HNetworkManager.Instance.SetObjectGroup(networkView, group);
	}
}
