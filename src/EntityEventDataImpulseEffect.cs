/*
 * Event payload naming an owner impulse effect and a proxy impulse effect, both null by default.
 */
using UnityEngine;

using ParadoxNotion.Design;

public class EntityEventDataImpulseEffect : EntityEventData {
	[AllowDerived]
	public ImpulseEffectAsset OwnerEffect = null;
	[AllowDerived]
	public ImpulseEffectAsset ProxyEffect = null;

	public EntityEventDataImpulseEffect() {
	}

	public EntityEventDataImpulseEffect Clone() {
		EntityEventDataImpulseEffect clone = new EntityEventDataImpulseEffect();
		// Both references are assigned directly, so the clone shares the same assets.
		clone.OwnerEffect = OwnerEffect;
		clone.ProxyEffect = ProxyEffect;
		return clone;
	}
}
