/*
 * Client instances check on each slow update whether the player's body point, offset upward by
 * PositionOffsetY, lies inside rock while the player is alive, and then ask the server by RPC to
 * confirm. The server skips admins, checks at most once every two seconds, repeats the test, then
 * calls the OnPlayerInsideRock hook, logs and posts a message and applies a shared -1000 damage
 * effect.
 */
using UnityEngine;
using Oxide.Core;

[SDKScript]
public class PlayerInsideGeometryChecker : SlowUpdater
{
	private EntityReferenceCache _refCache;

	/// <summary>
	/// Time.time of the last server check; RPCs that arrive within 2 seconds of it are dropped.
	/// </summary>
	public float LastCheck = 0f;
	public float PositionOffsetY = 1.1f;

	/// <summary>
	/// Static, so the first Awake builds it and every instance shares it.
	/// </summary>
	private static EntityEffectFluid _deathEffect;

	private void Awake()
	{
		_refCache = GetComponent<EntityReferenceCache>();

		if (_deathEffect == null)
		{
			_deathEffect =
				new EntityEffectFluid(EntityFluidEffectKeyDatabase.Instance.Damage,
						EEntityEffectFluidModifierType.AddValuePure, -1000, 0f, false, true, true,
						float.MinValue, float.MaxValue)
					.OverrideSourceData(EntityEffectSourceData.InsideRock);
		}
	}

	public override float SlowUpdate(float tickSizes)
	{
		if (uLink.Network.isServer)
		{
			return 0f;
		}

		var health = _refCache.Stats.GetFluidEffect(EntityFluidEffectKeyDatabase.Instance.Health).GetValue(true);
		var insideRock = PhysicsHelpers.IsInRockSimple(transform.position + transform.up * PositionOffsetY);

		// Only living players report, so dead bodies in rock send no RPCs.
		if (health > 0f && insideRock)
		{
			RPC("RPCConfirmInsideRock", uLink.RPCMode.Server);
		}

		return 1f;
	}

	[uLink.RPC]
	public void RPCConfirmInsideRock(uLink.NetworkMessageInfo info)
	{
		if (!uLink.Network.isServer || Time.time - LastCheck < 2) return;

		var player = _refCache.PlayerStatManager.AttachedIdentity.ConnectedSession;

		var isAdmin = player.IsAdmin;
		if (isAdmin) return;

		var isInside = PhysicsHelpers.IsInRockSimple(transform.position + transform.up * PositionOffsetY);

		// Set before the inside test, so any non-admin RPC restarts the two-second window even
		// when the player is not inside.
		LastCheck = Time.time;

		if (isInside)
		{
			Interface.CallHook("OnPlayerInsideRock", player, transform.position);
			var clan = _refCache.PlayerStatManager.AttachedIdentity.Clan;
			// Gives "tag|name", or a placeholder for players without a clan.
			var clanTag = (clan != null) ? clan.ClanTag + "|" + clan.ClanName : "##NOCLAN##";
			var message = $"Player Inside Rock. Killing: {_refCache.PlayerStatManager.AttachedIdentity.Name}({_refCache.PlayerStatManager.AttachedIdentity.SteamId}) Clan:{clanTag} Pos:{transform.position}";
			Singleton<SlackPoster>.Instance.Post(message);
			Debug.Log(message);
			_deathEffect.Apply(_refCache.Stats, EHitboxItem.None, 1f);
		}
	}
}
