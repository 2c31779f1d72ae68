/*
 * While tracking, copies the target's position, but not its rotation, onto this object in every
 * LateUpdate. StartTracking enables the component and StopTracking disables it. A destroyed target
 * stops tracking on the next frame.
 */
using UnityEngine;

[SDKScript(Full=true)]
public class TrackTransform : HurtMonoBehavior
{
    private Transform _target;
    private bool _isTracking;

    public void LateUpdate()
    {
        if (this._isTracking)
        {
            // Unity's null check is also true for a destroyed target.
            if (this._target == null)
            {
                this.StopTracking();
            }
            else
            {
                base.transform.position = this._target.position;
            }
        }
    }

    public void StartTracking(Transform target)
    {
        this._target = target;
        this._isTracking = true;
        base.enabled = true;
    }

    internal void StopTracking()
    {
        this._isTracking = false;
        this._target = null;
        base.enabled = false;
    }
}
