using UnityEngine;

/// <summary>
/// Zero transform.
/// </summary>
public class ZeroTransform : HurtMonoBehavior
{
	Transform _transform;

	// Use this for initialization
	void Start ()
	{
		_transform = transform;
	}

	/// <summary>
	/// Runs after Update and animation, so any local offset applied this frame is undone before
	/// rendering. Rotation and scale are left untouched.
	/// </summary>
	void LateUpdate ()
	{
		_transform.localPosition = Vector3.zero;
	}
}
