/*
 * On the server, makes the AI perception of each tracked object within AudibleRange of the impact
 * point perceive the source entity.
 */
using System.Collections.Generic;
using UnityEngine;

public class ImpactBehaviorAlertCreatures : BaseImpactBehavior
{
	public float AudibleRange = 100f;

	public override void ImpactServer(ImpactDataContext context)
	{
		// The list is unsorted, which is fine because every entry is visited; entries without a
		// perception are skipped.
		List<ITrackedObject> nearestNeighboursUnsorted = Singleton<EntityTracker>.Instance.GetNearestNeighboursUnsorted(context.HitInfo.Point, AudibleRange);
		for (int i = 0; i < nearestNeighboursUnsorted.Count; i++)
		{
			AIPerception perception = nearestNeighboursUnsorted[i].ReferenceCache.Perception;
			if (perception != null)
			{
				perception.ForcePercieve(context.SourceEntity);
			}
		}
	}
}
