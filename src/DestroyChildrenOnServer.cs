/*
 * On the server, destroys every child object; on any peer, it then removes this component.
 */
using UnityEngine;
using uLink;

[SDKScript]
public class DestroyChildrenOnServer : HurtMonoBehavior
{
	void Awake()
	{
		if (uLink.Network.isServer)
		{
			foreach(Transform child in transform)
			{
				Destroy(child.gameObject);
			}
		}
		Destroy(this);
	}
}
