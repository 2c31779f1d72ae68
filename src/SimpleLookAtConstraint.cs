/*
 * Each frame points this object's forward axis at Target, using UpVectorTarget's up, or world up
 * when there is none.
 */
using UnityEngine;

[SDKScript]
public class SimpleLookAtConstraint : MonoBehaviour
{
	public Transform Target;
	public Transform UpVectorTarget;
	
	private void Update ()
	{
		Vector3 lookAt = Target.position - transform.position;
		transform.rotation = Quaternion.LookRotation(lookAt, UpVectorTarget == null ? Vector3.up : UpVectorTarget.up);
	}
}
