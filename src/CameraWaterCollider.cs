using UnityEngine;

[SDKScript(Full = true)]
public class CameraWaterCollider : MonoBehaviour, IWaterLevelProvider {
    public Rect Rect;
	/// <summary>
	/// Water surface height, offset from the object's own Y.
	/// </summary>
	public float Height = 0.0f;
	
	private float _quickCullDist = 0f;


	public void OnDrawGizmosSelected() {		
		Vector3 dist = gameObject.transform.position;
		
		Gizmos.DrawWireCube(dist + Rect.center.x0z() + Vector3.up * Height, Rect.size.x0z());
	}
	
	/// <summary>
	/// Without an UnderwaterEffectManager the component disables itself, so Update never runs.
	/// </summary>
	private void Awake() {
		if (!Singleton<UnderwaterEffectManager>.HasInstance()) {
			// No underwater manager, so no muffling, so no use
			enabled = false;
			return;
		}
		
		// The rect diagonal is a cheap outer bound used to skip distant cameras before any
		// viewport maths.
		_quickCullDist = Rect.size.magnitude;
	}
	
	private void Update() {
		Camera worldCamera = Singleton<WorldCamera>.Instance.Camera;
        Vector3 ourPos = transform.position + transform.rotation * Rect.center.x0z();
		
		Vector3 delta = ourPos - worldCamera.transform.position;
		// Distance is compared squared against the diagonal. A level of 0 is always reported so
		// the manager does not keep a stale value.
		if (delta.sqrMagnitude > _quickCullDist * _quickCullDist) {	
			// Camera isn't within the fast cull cast
			Singleton<UnderwaterEffectManager>.Instance.SetLevel(this, 0f);
			return;
		}
		
		// Before any code, obtain several pertinent data:
		
		// 1) Viewport coordinates
		Rect viewport = worldCamera.pixelRect;
		// Near-plane points at the horizontal centre of the top and bottom screen rows give the
		// vertical span the water line is measured against.
		Vector3 worldTopLeft = worldCamera.ScreenToWorldPoint(new Vector3(viewport.width / 2f, 0f, worldCamera.nearClipPlane));
		Vector3 worldBottomRight = worldCamera.ScreenToWorldPoint(
			new Vector3(viewport.width / 2f, viewport.height - 1, worldCamera.nearClipPlane));

		// 2) Camera in 2-space, but actually the X and Z
		Vector2 twoSpaceCamera = worldCamera.transform.position.xz();
		
		// 3) Our own Rect in 2-space, but off 3-space XZ components
		Rect ourArea = new Rect(transform.position.xz() + Rect.position, Rect.size);
		
		if (ourArea.Contains(twoSpaceCamera) == false) {
			// Camera isn't in area, so no sub-muffle
			Singleton<UnderwaterEffectManager>.Instance.SetLevel(this, 0f);
			return;
		}
		
		// Heights:
		float ourHeight = transform.position.y + Height;
		
		{   // Compute the percentage
			// Fraction of the near-plane height below the water line, clamped to 0..1.
			float percent = Mathf.Clamp01((ourHeight - worldTopLeft.y) / (worldBottomRight.y - worldTopLeft.y));
			
			Singleton<UnderwaterEffectManager>.Instance.SetLevel(this, percent);
		}
	}
}
