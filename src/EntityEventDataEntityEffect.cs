/*
 * Event payload pairing a fluid event type with an entity effect; Clone copies the type and passes
 * the effect through TryClone.
 */
using UnityEngine;

using ParadoxNotion.Design;

[SDKScript] public class EntityEventDataEntityEffect : EntityEventData {
	public EEntityFluidEventType	Type;
	[AllowDerived]
	public IEntityEffect			Effect;

	public EntityEventDataEntityEffect() {
	}

	public EntityEventDataEntityEffect Clone() {
		EntityEventDataEntityEffect clone = new EntityEventDataEntityEffect();
		clone.Type = Type;
		clone.Effect = Effect.TryClone();
		return clone;
	}
}
