/*
 * Removes a networked object once the attachment point it needs has been missing often enough.
 * Each slow update looks up the cell at the rotated offset in the ConstructionManager's points of
 * the named type, and adds a strike when the cell is absent. Once strikes reach RequiredStrikes,
 * the object is net-destroyed.
 */
using UnityEngine;

public class StructureAttachmentDependency : SlowUpdater
{
	public string StructureAttachmentPointType;
	public Vector3 Offset;
	public int RequiredStrikes = 3;
	private int _strikes;

	public override void NetworkStart ()
	{
		_strikes = 0;
	}

	public override float SlowUpdate (float tickSizes)
	{
		var attachmentPointPosition = transform.position + (transform.rotation*Offset);
		var cell = ConstructionUtilities.GetCell(attachmentPointPosition);
		var attachmentPointType = AttachmentPointTypeManager.Get(StructureAttachmentPointType);
		// Strikes are only reset in NetworkStart, so misses count toward the limit even when they
		// are not consecutive.
		if (!Singleton<ConstructionManager>.Instance.AttachmentPoints[attachmentPointType].ContainsKey(cell))
		{
			_strikes++;
		}

		if (_strikes >= RequiredStrikes)
		{
			Debug.Log(string.Format("Removed dynamic object {0} due to missing attachment point at {1}", name, transform.position), gameObject);
			Singleton<HNetworkManager>.Instance.NetDestroy(networkView);

			// Returns 10 after the destroy and 0.01 on any other tick.
			return 10f;
		}
			
		return .01f;
	}

	public void OnDrawGizmosSelected()
	{
		var worldPos = transform.position + (transform.rotation*Offset);
		Gizmos.DrawWireCube(worldPos, Vector3.one*0.125f);
	}
}
