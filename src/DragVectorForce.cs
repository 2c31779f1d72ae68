using System;
using UnityEngine;

/// <summary>
/// Provides what is effectively a cheap parachute or a drage algorithm for physics objects.
/// Provide a point at which this force should be applied by the force component, as well
/// as the force normal, and the drag algorithm will kick in once the velocity is pushing
/// into the force normal direction.
/// To "stop" the parachute, disable this component. 
/// </summary>
[SDKScript(Full=true)]
public class DragVectorForce : HurtMonoBehavior
{
    /// <summary>
    /// Needs a Rigidbody on the same object; OnEnable writes to it without a null check.
    /// </summary>
    private Rigidbody _rigidbody;
    public Vector3 DragForceNormal = Vector3.up;
    public float Multiplier = 5000;
    public Vector3 ForcePoint = new Vector3(0, 20, 0); // local relative
    public Vector3 NormalCenterOfMass = new Vector3(0, 1, 0); // to maintain stability, this should be a normal center of mass
    public float BaseDrag = 10;

    public void Awake()
    {
        _rigidbody = GetComponent<Rigidbody>();
    }

    public void OnEnable()
    { // setup our new center of mass
        // While enabled, the centre of mass moves to half-way up to the force point, which keeps
        // the drag point above it.
        _rigidbody.centerOfMass = ForcePoint / 2f;
    }

    public void OnDisable()
    { // return to normal-like center of mass
        _rigidbody.centerOfMass = NormalCenterOfMass;
    }

    public void FixedUpdate()
    {
        var forcePoint = transform.position + (transform.rotation * ForcePoint);
        var forcePointVelocity = _rigidbody.GetPointVelocity(forcePoint);

        // Normalised each step so an inspector value of any length gives the same force.
        DragForceNormal.Normalize();

        var velocity = _rigidbody.velocity;
        float vMag = velocity.magnitude;
        if (vMag > 0)
        {
            Vector3 vDir = velocity / vMag; // normalize the velocity
                                            // base drag: vel * magnitude of vel * constant modifer
            _rigidbody.AddForceAtPosition(-vDir * vMag * BaseDrag, forcePoint);
        }

        // drag applied to the rigidbody when its velocity is on the force normal is strong 
        Vector3 worldNormal = transform.rotation * DragForceNormal;
        float vDotN = Vector3.Dot(worldNormal, forcePointVelocity);
        // Extra drag applies only while the force point moves against the rotated normal, e.g.
        // falling for an upward normal.
        if (vDotN < 0) // or > 0 if we swap vel and norm
            _rigidbody.AddForceAtPosition(-worldNormal * vDotN * Multiplier, forcePoint);
    }
}
