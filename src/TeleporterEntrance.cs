/*
 * When an object with a network entity manager in its ancestors enters this trigger, the linked
 * exit is told to teleport it. The coroutine runs on the exit, so it is tied to the exit's
 * lifetime.
 */
using UnityEngine;

[StripComponentOnClient]
public class TeleporterEntrance : HurtMonoBehavior
{
	public float Cooldown;

	public float TeleportTime;

	public TeleporterExit TargetTeleporterExit;

	public void OnTriggerEnter( Collider other ) {
		var otherManager = other.transform.GetComponentInAncestors<NetworkEntityManagerBase>();
		if (otherManager == null)
		{
			return;
		}

		// Without an exit, entering objects are ignored.
		if (TargetTeleporterExit == null)
		{
			return;
		}

		TargetTeleporterExit.StartCoroutine( TargetTeleporterExit.TeleportObject( otherManager ) );
	}
}
