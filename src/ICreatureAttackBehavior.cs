/*
 * Splits a creature attack into server and client calls, a pre-attack step and a begin/end pair
 * for constant attacks, and carries a list of entity effects.
 */
using System.Collections.Generic;
using UnityEngine;

public interface ICreatureAttackBehavior
{
	List<IEntityEffect> EntityEffects { get; set; }

	bool AttackServer(Vector3 target, Vector3 targetVelocity = default(Vector3));

	void AttackClient(Vector3 target, Vector3 targetVelocity = default(Vector3), bool doAnimation = true);

	void PreAttack(Vector3 target, Vector3 targetVelocity);

	void BeginConstantAttack();

	bool EndConstantAttack();
}
