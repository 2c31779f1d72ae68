/*
 * Tetherable physics object exposing its rigidbody, tether point and network view, and notified of
 * forces.
 */
using UnityEngine;

[SDKScript]
public interface IPhysicsTetherable
{
	Rigidbody GetRigidbody();

	Vector3 GetTetherPosition();

	HNetworkView GetNetworkView();

	void NotifyForce(Vector3 tetherableForce);
}
