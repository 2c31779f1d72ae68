/*
 * Server trigger that gives a fixed set of items to a player at most once per life, optionally
 * only while they are young enough.
 */
using System.Collections.Generic;
using UnityEngine;
using uLink;

[SDKScript]
public class GiveItemTrigger : HurtMonoBehavior
{
	public ItemGeneratorAsset[] ItemCodes;
	public int[] Counts;
	public float AliveExpiryTime = -1;

	/// <summary>
	/// The LifeIndex for which each player was last handled.
	/// </summary>
	readonly Dictionary<PlayerStatManager, int> _lastLiveGiven = new Dictionary<PlayerStatManager, int>();

	public void OnTriggerEnter(Collider hitCollider)
	{
		if (uLink.Network.isServer && hitCollider.transform.parent != null)
		{
			var playerStatManager = PlayerStatManager.GetByTransform(hitCollider.transform.parent);
			if (playerStatManager != null)
			{
				var last = 0;
				if (!_lastLiveGiven.TryGetValue(playerStatManager, out last) || last != playerStatManager.LifeIndex)
				{
					// A negative AliveExpiryTime turns off the age check. A player who is too old
					// is still recorded, so they get nothing for the rest of that life.
					if (AliveExpiryTime < 0 ||  playerStatManager.RefCache.Stats.GetFluidEffect(EntityFluidEffectKeyDatabase.Instance.TimeAlive).GetValue() < AliveExpiryTime)
					{
						GiveItems(playerStatManager);
					}
					_lastLiveGiven[playerStatManager] = playerStatManager.LifeIndex;
				}

			}
		}
	}

	void GiveItems(PlayerStatManager player)
	{
		for (int i = 0; i < ItemCodes.Length; i++)
		{
			// Counts is read by the same index, so it needs at least as many entries as ItemCodes.
			player.RefCache.Storage.GiveItemServer(GlobalItemManager.Instance.CreateItem(ItemCodes[i], Counts[i]));
		}
	}
}
