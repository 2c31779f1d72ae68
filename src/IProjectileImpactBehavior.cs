using System.Collections.Generic;
using UnityEngine;

// Token: 0x02000504 RID: 1284
public interface IProjectileImpactBehavior
{
	// Token: 0x1700040E RID: 1038
	// (get) Token: 0x06001EDF RID: 7903
	// (set) Token: 0x06001EE0 RID: 7904
	IList<IEntityEffect> EntityEffects { get; set; }

	// Token: 0x06001EE1 RID: 7905
	Vector3 ImpactServer(HitInfo hitInfo, Vector3 velocity, GameObject source, int eventHash);

	// Token: 0x06001EE2 RID: 7906
	Vector3 ImpactClient(HitInfo hit, Vector3 velocity, GameObject source = null);
}
