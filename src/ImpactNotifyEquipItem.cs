/*
 * On the server, resolves HitStats the same way as the effects behavior and then forwards the
 * whole context to an IItemNotifyImpact on the source's equipped root item, logging when none is
 * found.
 */
using UnityEngine;

public class ImpactNotifyEquipItem : BaseImpactBehavior
{
	public override void ImpactServer(ImpactDataContext context)
	{
		HitInfo hitInfo = context.HitInfo;
		Vector3 point = hitInfo.Point;
		Vector3 normal = hitInfo.Normal;
		context.HitStats = ((context.HitboxIdentifier == null) ? null : context.HitboxIdentifier.Stats) ?? RefTrackedBehavior<EntityStats>.GetByTransform(context.HitInfo.Transform);
		// This expects SourceRefCache to be set and to have an active equip session with a root
		// item.
		IItemNotifyImpact listener = context.SourceRefCache.EquipHandlerServer.EquipSession.RootItem.GetComponentByInterface<IItemNotifyImpact>();
		if (listener != null)
		{
			listener.NotifyImpact(context);
		}
		else
		{
			Debug.Log("No notify interface found");
		}
	}
}
