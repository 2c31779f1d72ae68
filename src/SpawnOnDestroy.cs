/*
 * When destroyed over the network, the server spawns Object here with identity rotation. The spawn
 * happens only if Probability exceeds a random value in [0,1].
 */
using System;
using UnityEngine;
using uLink;

public class SpawnOnDestroy : HurtMonoBehavior
{
	public SpawnObjectBuilder Object;

	public float Probability = 1f;

	public SpawnOnDestroy()
	{
	}

	public void OnNetDestroy()
	{
		if (uLink.Network.isServer && this.Object != null && this.Probability > UnityEngine.Random.value)
		{
			this.Object.Spawn(transform.position, Quaternion.identity, 1);
		}
	}
}
