using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Attacks are split into server and client halves; AttackClient can skip the animation through
/// doAnimation, which defaults to true.
/// </summary>
public interface ICreatureAttackBehavior
{
	// Token: 0x170001EC RID: 492
	// (get) Token: 0x0600004F RID: 79
	// (set) Token: 0x06000050 RID: 80
	List<IEntityEffect> EntityEffects { get; set; }

	// Token: 0x06000051 RID: 81
	bool AttackServer(Vector3 target, Vector3 targetVelocity = default(Vector3));

	// Token: 0x06000052 RID: 82
	void AttackClient(Vector3 target, Vector3 targetVelocity = default(Vector3), bool doAnimation = true);

	// Token: 0x06000053 RID: 83
	void PreAttack(Vector3 target, Vector3 targetVelocity);

	// Token: 0x06000054 RID: 84
	void BeginConstantAttack();

	// Token: 0x06000055 RID: 85
	bool EndConstantAttack();
}
