using UnityEngine;

/// <summary>
/// Spins its transform at a constant rate while enabled (e.g. a waiting wheel).
/// </summary>
public class SimpleConstantRotation : MonoBehaviour
{
	/// <summary>
	/// Degrees per second around each local axis.
	/// </summary>
	public Vector3 DegreesPerSecond = new Vector3(0f, 0f, -180f);

	private void Update()
	{
		transform.Rotate(DegreesPerSecond * Time.deltaTime);
	}
}
