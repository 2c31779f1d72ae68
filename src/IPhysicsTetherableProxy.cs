/*
 * Proxy side of a tetherable, giving its visual transform and an offset.
 */
using UnityEngine;

[SDKScript]
public interface IPhysicsTetherableProxy
{
	Transform GetVisualTransform();

	Vector3 GetTransformOffset();
}
