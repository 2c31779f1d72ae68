using UnityEngine;

/// <summary>
/// Client-side level of detail by distance: the object counts as visible while the main camera is
/// within VisibleDistance. Hidden objects can skip costly cosmetic updates.
/// </summary>
public class SimpleClientLod : MonoBehaviour
{
	public float VisibleDistance = 150f;

	public bool Visible { get; private set; } = true;

	private void Update()
	{
		Camera camera = Camera.main;
		if (camera == null)
		{
			Visible = true;
			return;
		}
		Visible = (camera.transform.position - transform.position).sqrMagnitude <= VisibleDistance * VisibleDistance;
	}
}
