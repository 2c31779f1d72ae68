/*
 * Trap triggered by a collider.
 */
using UnityEngine;

[SDKScript]
public interface ITrap
{
	void TriggerTrap(Collider other);
}
