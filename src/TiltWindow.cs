/*
 * Tilts the object toward the mouse: the pointer is mapped to -1..1 around screen center, eased
 * toward, and applied as pitch and yaw on top of the starting rotation.
 */
using UnityEngine;

public class TiltWindow : MonoBehaviour {

	Transform mTrans;
	Quaternion mStart;
	public Vector2 range = new Vector2(5f, 3f);
	Vector2 mRot = Vector2.zero;
   
	void Start () {
		mTrans = transform;
		mStart = mTrans.localRotation;
	}
	
	void Update () {
		Vector3 mp = Input.mousePosition;
		float halfWidth = Screen.width * 0.5f;
		float halfHeight = Screen.height * 0.5f;
		float x = Mathf.Clamp((mp.x - halfWidth) / halfWidth, -1f, 1f);
		float y = Mathf.Clamp((mp.y - halfHeight) / halfHeight, -1f, 1f);
		mRot = Vector2.Lerp(mRot, new Vector2(x, y), Time.deltaTime * 5f);
		// range is in degrees: the pointer at the right edge yaws up to 5, at the top edge pitches
		// to -3.
		mTrans.localRotation = mStart * Quaternion.Euler(-mRot.y * range.y, mRot.x * range.x, 0f);
	}
}
