using UnityEngine;

// Class to cache initial coordinates of wheels and predict their position effectively.
public class WheelCache {
	/// <summary>
	/// Position captured at setup; the Last fields are overwritten with each new sample.
	/// </summary>
	public Vector3 BasePosition;
	public Vector3 LastPosition;
	public bool LastGrounded;
	public float LastRotation;
	public EMaterialType LastGroundMaterial;
}
