// Stand-in for Final IK RootMotion.FinalIK.RotationLimitHinge (animation IK): a hinge limit; Apply clamps the
// local rotation about the axis to min..max degrees when useLimits is set.
using UnityEngine;

namespace RootMotion.FinalIK
{
	public class RotationLimitHinge : MonoBehaviour
	{
		public Vector3 axis = Vector3.forward;
		public bool useLimits = true;
		public float min = -45f;
		public float max = 90f;

		private Quaternion _defaultLocalRotation;
		private bool _initiated;

		public void Apply()
		{
			if (!_initiated)
			{
				_defaultLocalRotation = transform.localRotation;
				_initiated = true;
			}
			if (axis == Vector3.zero)
			{
				return;
			}
			Quaternion delta = Quaternion.Inverse(_defaultLocalRotation) * transform.localRotation;
			float angle;
			Vector3 deltaAxis;
			delta.ToAngleAxis(out angle, out deltaAxis);
			if (angle > 180f) angle -= 360f;
			angle *= Mathf.Sign(Vector3.Dot(deltaAxis, axis.normalized));
			if (useLimits)
			{
				angle = Mathf.Clamp(angle, min, max);
			}
			transform.localRotation = _defaultLocalRotation * Quaternion.AngleAxis(angle, axis);
		}
	}
}
