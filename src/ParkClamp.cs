/*
 * Holds a wheeled vehicle in place with a stiff spring joint from a kinematic body added here.
 * Init must run first to store the target and its rigidbody. SetClamp then moves this object to an
 * offset in the target's frame and attaches the joint. Breaking, by physics or through Break,
 * clears the joint and notifies the target.
 */
using UnityEngine;

[SDKScript]
public class ParkClamp : HurtMonoBehavior
{
    public IWheeledVehicle _target;
    public Transform _transform;
    public Transform _targetTransform;
    public Rigidbody _targetRigidbody;
    public SpringJoint _joint;

    public void Awake()
    {
        _transform = transform;

        var rb = gameObject.AddComponent<Rigidbody>();
        rb.isKinematic = true;
    }

    public void SetClamp(Vector3 offset, float massRatio)
    {
        // Only one joint at a time; repeated calls keep the existing clamp.
        if (_joint != null)
        {
            return;
        }

        Vector3 moveToPosition = _targetTransform.rotation * offset + _targetTransform.position;

        _transform.position = moveToPosition;

        _joint = gameObject.AddComponent<SpringJoint>();
        _joint.damper = 2000;
        // Zero minimum and maximum distances make the spring pull toward zero separation.
        _joint.maxDistance = 0;
        _joint.minDistance = 0;
        _joint.spring = 50000;
        // Mass 1500 with massRatio 0.5 gives a limit of 3000 for both force and torque; a higher
        // ratio breaks more easily.
        _joint.breakForce = _targetRigidbody.mass / massRatio;
        _joint.breakTorque = _targetRigidbody.mass / massRatio;
        _joint.autoConfigureConnectedAnchor = true;
        _joint.connectedBody = _targetRigidbody;
    }

    public void Init(IWheeledVehicle target)
    {
        _target = target;
        _targetTransform = target.GetTransform();
        _targetRigidbody = _targetTransform.GetComponent<Rigidbody>();
    }

    /// <summary>
    /// Unity calls this when the joint exceeds its limits; Break calls it directly after destroying
    /// the joint.
    /// </summary>
    private void OnJointBreak()
    { 
        _joint = null;
        if (_target != null)
        {
            _target.OnParkClampBreak();
        }
    }

    public void Break()
    {
        if (_joint != null)
        {
            Destroy(_joint);
            _joint = null;
            OnJointBreak();
        }
    }

    public void OnDrawGizmos()
    {
        if (!_targetRigidbody || !_joint)
        {
            return;
        }
        Gizmos.DrawLine(transform.position, _targetRigidbody.position);
    }
}
