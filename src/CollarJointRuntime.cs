/*
 * After animation each frame, turns the left and right collar bones to face their targets, using
 * CollarUpVec's left axis as up. It then adds a 90° twist about each bone's own up axis. Nothing
 * happens unless both bones are set and the left one is active.
 */
using UnityEngine;

public class CollarJointRuntime : HurtMonoBehavior {
    public Transform CollarL;
    public Transform CollarR;
    public Transform CollarLTarget;
    public Transform CollarRTarget;
    public Transform CollarUpVec;
	
	void LateUpdate () {
		if(CollarL!=null && CollarR!=null && CollarL.gameObject.activeInHierarchy){
			var rot = CollarL.transform.rotation;
			rot.SetLookRotation(CollarLTarget.transform.position - CollarL.transform.position, CollarUpVec.rotation * Vector3.left);
			rot = Quaternion.AngleAxis(90, rot * Vector3.up) * rot;
			CollarL.transform.rotation = rot;
			rot = CollarR.transform.rotation;
			rot.SetLookRotation(CollarRTarget.transform.position - CollarR.transform.position, CollarUpVec.rotation * Vector3.left);
			rot = Quaternion.AngleAxis(90, rot * Vector3.up) * rot;
			CollarR.transform.rotation = rot;
		}
	}
}
