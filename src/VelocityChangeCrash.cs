/*
 * Samples rigidbody velocity on a fixed timer while watching and calls CrashAll when the rate of
 * velocity change passes a squared limit. StartWatching starts the sampling coroutine, and
 * StopWatching stops every coroutine on this component.
 */
using System.Collections;
using UnityEngine;

public class VelocityChangeCrash : HurtMonoBehavior, IVehicleCrash
{
    public float TimePerUpdate = 0.1f;
    public float DeltaVelocitySqrMagLimit = 100000.0f;
    public bool DebugMode;

    private Rigidbody _rigidbody;
    private Vector3 _lastVelocity;
    private VehicleCrashManager _crashManager;
    WaitForSeconds _timer;

    void Awake()
    {
        this._rigidbody = this.GetComponent<Rigidbody>();
        this._crashManager = this.GetComponent<VehicleCrashManager>();
        // A zero interval would make the rate below divide by zero, so it is replaced with 0.01
        // seconds.
        if (Mathf.Approximately(0.0f, this.TimePerUpdate))
        {
            this.TimePerUpdate = 0.01f;
        }
        this._timer = new WaitForSeconds(this.TimePerUpdate);
    }

    IEnumerator UpdateVelocity()
    {
        this._lastVelocity = Vector3.zero;
        yield return this._timer;
        while(true)
        {
            // Rate is the change over one interval divided by the interval. At 0.1 s, going from
            // 20 to 0 m/s gives 200, squared 40000, which is under the default 100000. A change of
            // about 31.6 m/s or more in one interval passes the limit.
            Vector3 deltaVelocity = (this._lastVelocity - this._rigidbody.velocity) * (1/this.TimePerUpdate);
            if (this.DebugMode)
            {
                Debug.Log("deltaVelocity calculated @: " + deltaVelocity, this.gameObject);
            }
            if (deltaVelocity.sqrMagnitude > this.DeltaVelocitySqrMagLimit)
            {
                if (this.DebugMode)
                {
                    Debug.Log("throwing crash from deltaVelocity sqrMag: " + deltaVelocity.sqrMagnitude);
                }
                // CrashAll receives the velocity from before the change.
                this._crashManager.CrashAll(this._lastVelocity);
            }
            this._lastVelocity = this._rigidbody.velocity;
            yield return this._timer;
        }
    }

    public void StartWatching()
    {
        this.StartCoroutine(this.UpdateVelocity());
    }

    public void StopWatching()
    {
        this.StopAllCoroutines();
    }
}
