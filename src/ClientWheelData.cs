using UnityEngine;

[SDKScript]
[System.Serializable]
public class ClientWheelData
{
	public Transform ColliderTransform;			//Data source for wheels
	public Transform RendererTransform;			//Rendered transform of wheels and tires
	public WheelCache WheelCache = new WheelCache();
	public float Radius = 0.1f;
	public float MaxRadius = 1f;

	public bool IsFront;
	public bool Flip;

	public void SetRadius( float radius )
	{
		// Clamped to the range 0 to MaxRadius: 1.5 with a MaxRadius of 1 gives 1, and a negative
		// value gives 0.
		Radius = Mathf.Clamp( radius, 0f, MaxRadius );
	}
}
