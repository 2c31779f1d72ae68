/*
 * Checks whether the placing player's binary effect state permits building here, as a construction
 * prefab validator. IsValid finds the player's EntityStats in one of two ways. On the server it
 * follows the network owner's session to the world player entity. On a client it uses the focused
 * player's stats. It then compares the effect against RestrictionMode.
 */
using UnityEngine;
using uLink;

[SDKScript(Full=true)]
public class BinaryEffectPrefabBiomeValidator : ConstructionPrefabValidatorBase
{
	public EntityBinaryEffect Effect;
	
	public BinaryEffectPrefabBiomeValidator.Mode RestrictionMode;
	
	public float RequiredBiomeStrength = 0.1f;

	public override bool IsValid()
	{
		EntityStats entityStats;
		// On the server the validator belongs to another player's prefab, so the owner is resolved
		// through its session rather than the local focus.
		if (uLink.Network.isServer)
		{
			uLink.NetworkPlayer owner = base.networkView.owner;
			PlayerSession session = Singleton<GameManager>.Instance.GetSession(owner);
			EntityReferenceCache worldPlayerEntity = session.WorldPlayerEntity;
			entityStats = RefTrackedBehavior<EntityStats>.GetByTransform(worldPlayerEntity.transform);
		}
		else
		{
			entityStats = Singleton<GameManager>.Instance.FocusedPlayerReferenceCache.Stats;
		}
		if (entityStats == null)
		{
			Debug.LogError("Failed to get stats!");
			return false;
		}
		// AllowsBuilding is valid only while the player has the effect, and PreventsBuilding only
		// while they lack it; for example, having the effect under PreventsBuilding gives true ==
		// false, which is invalid.
		return entityStats.HasBinaryEffect(this.Effect) == (this.RestrictionMode == BinaryEffectPrefabBiomeValidator.Mode.AllowsBuilding);
	}
	
	public override void AddAttachment(IConstructionAttachment attachment)
	{
	}

	public enum Mode
	{
		PreventsBuilding,
		AllowsBuilding
	}
}
