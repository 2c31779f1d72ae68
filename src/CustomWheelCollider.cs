/*
 * A raycast suspension wheel that pushes on a shared vehicle rigidbody. CalculateContacts raycasts
 * along the wheel's down axis, caching the hit, wheel velocity and surface vectors into Output.
 * ApplyForces then adds spring-damper suspension and smoothed friction at a point level with the
 * centre of mass. So CalculateContacts must run before ApplyForces each step, and InitializeWheel
 * must have supplied the rigidbody. Input carries controls in, such as brake, anti-roll, sleep and
 * scaling. Sleeping replaces the force model with a small physical sphere resting near the ground.
 */
using System;
using UnityEngine;

/// <summary>
/// Results the wheel writes for other code to read each step; nothing here computes anything.
/// </summary>
[Serializable]
[SDKScript]
public class CustomWheelColliderOuput
{
    public Vector3 TireSlip;

    public float RPM;

    public bool IsGrounded;

    public float SuspensionForceAmount;

    public Vector3 GroundNormal;

    public float SuspensionCompression;

    public float TractionFactor;

    public Vector3 SurfaceForward;

    public float SurfaceAlignmentFactor;

    public EMaterialType SurfaceMaterial;

    public CustomWheelColliderOuput()
    {
    }
}

/// <summary>
/// Per-step controls read by the wheel; the two scales are reset to 1 in Awake.
/// </summary>
[Serializable]
[SDKScript]
public class CustomWheelColliderInput
{
    public float Torque;

    public float BrakeAmount;

    public float AntiRollCompressionAmount;

    public bool UseTerrainNormal;

    public bool IsSleeping;

    /// <summary>
    /// A value of 1 for StaticTractionWeight gives pure constant friction of
    /// StaticFrictionCoeficient, and 0 gives pure velocity-proportional friction.
    /// </summary>
    public float ForceCoefficient = 1f;

    public float StaticTractionWeight = 1f;

    public float StaticFrictionCoeficient = 1000f;

    public float TractionScale = 1f;

    public float SuspensionScale = 1f;

    public CustomWheelColliderInput()
    {
    }
}

[SDKScript]
public class CustomWheelCollider : HurtMonoBehavior
{
    public CustomWheelColliderOuput Output = new CustomWheelColliderOuput();

    public CustomWheelColliderInput Input = new CustomWheelColliderInput();

    public bool ApplyHandbrake;

    public bool UseTerrainNormal;

    public bool UseBackwardsCastAsFallback;

    /// <summary>
    /// When a grounded wheel's ray misses, UseBackwardsCastAsFallback lets RearCast try a short
    /// tilted ray before declaring the wheel airborne.
    /// </summary>
    public CustomWheelCollider AxleSibling;

    private const float SleepColliderRadius = 0.1f;

    public float Radius = 0.5f;

    public float MaxRadius = 1f;

    public float SuspensionDistance = 0.5f;

    public float SuspensionSpring = 8000f;

    public float SuspensionDampening = 1000f;

    public float SidewaysFriction = 100f;

    /// <summary>
    /// Share of last step's road force kept each step; 0.5 means half old and half new.
    /// </summary>
    public float WheelRoadForceDamping = 0.5f;

    private Vector3 _roadForce;

    private bool _isEnabled;

    private Vector3 _surfaceForward;

    private bool _currentSleepState;

    private Rigidbody _rigidbody;

    private Transform _transform;

    private Transform _tireTransform;

    private RaycastHit _cachedGroundHit;

    private Vector3 _cachedPosition;

    private Vector3 _cachedDownVector;

    private Vector3 _velocityAtWheel;

    private float _compression;

    private Vector3 _localWheelVelocity;

    private SphereCollider _sleepCollider;

    /// <summary>
    /// Stored in wheel-local space so it follows the wheel, and converted back to world space in
    /// ApplyForces.
    /// </summary>
    private Vector3 _forceApplicationPoint;

    private static PhysicMaterial _sleepColliderMaterial;

    public bool IsEnabled
    {
        get
        {
            return _isEnabled;
        }
    }

    public void Awake()
    {
        _transform = base.transform;
        // A child transform with no offset; local normals and velocities are expressed in its
        // axes.
        GameObject tireObject = new GameObject("TireTrans");
        _tireTransform = tireObject.transform;
        _tireTransform.parent = _transform;
        _tireTransform.localPosition = Vector3.zero;
        _tireTransform.localRotation = Quaternion.identity;
        GameObject sleepColliderObject = new GameObject("SleepCollider");
        sleepColliderObject.layer = 13;
        sleepColliderObject.transform.parent = _transform;
        sleepColliderObject.transform.localPosition = Vector3.zero;
        sleepColliderObject.transform.localRotation = Quaternion.identity;
        _sleepCollider = sleepColliderObject.AddComponent<SphereCollider>();
        _sleepCollider.radius = 0.09f;
        _sleepCollider.enabled = false;
        if (_sleepColliderMaterial == null)
        {
            _sleepColliderMaterial = new PhysicMaterial();
            _sleepColliderMaterial.bounceCombine = PhysicMaterialCombine.Minimum;
            _sleepColliderMaterial.bounciness = 0f;
        }
        _sleepCollider.sharedMaterial = _sleepColliderMaterial;
        Input.TractionScale = 1f;
        Input.SuspensionScale = 1f;
    }

    public void OnNetInstantiate()
    {
        // Ends disabled, with SetEnabled zeroing Radius, so SetEnabled(true) and SetRadius are
        // needed before the wheel reaches the ground again.
        _isEnabled = true;
        _currentSleepState = false;
        SetEnabled(isEnabled: false);
        EndSleep();
    }

    public void InitializeWheel(Transform controller)
    {
        _rigidbody = controller.GetComponent<Rigidbody>();
    }

    public void CalculateContacts()
    {
        // Sleep transitions happen here, so a wheel only starts or stops sleeping while
        // CalculateContacts is being called.
        UpdateSleepState();
        if (_currentSleepState)
        {
            return;
        }
        if (!_isEnabled)
        {
            return;
        }
        _cachedPosition = _transform.position;
        _cachedDownVector = -_transform.up;
        LayerMask collisionMask = LayerMaskManager.WheelCollider;
        Output.IsGrounded = Physics.Raycast(_cachedPosition, _cachedDownVector, out _cachedGroundHit, SuspensionDistance + Radius, collisionMask);
        bool usedRearCast = false;
        if (!Output.IsGrounded && UseBackwardsCastAsFallback)
        {
            RearCast();
            usedRearCast = true;
        }
        if (Output.IsGrounded)
        {
            if (!usedRearCast)
            {
                // The hit distance becomes suspension travel by removing the wheel radius, floored
                // at 0.01. For example, Radius 0.5, SuspensionDistance 0.5 and a hit at 0.75 give
                // 0.25 and a compression of 0.5.
                _cachedGroundHit.distance = Mathf.Max(_cachedGroundHit.distance - Radius, 0.01f);
                Output.SuspensionCompression = 1f - Mathf.Clamp01(_cachedGroundHit.distance / SuspensionDistance);
            }
            else
            {
                // A rear-cast hit counts as a wheel resting at radius distance with zero reported
                // compression.
                _cachedGroundHit.distance = Radius;
                Output.SuspensionCompression = 0f;
            }
            Vector3 localNormal = _tireTransform.InverseTransformDirection(_cachedGroundHit.normal);
            _velocityAtWheel = _rigidbody.GetPointVelocity(_cachedPosition);
            Output.GroundNormal = _cachedGroundHit.normal;
            // Rotates the local normal 90 degrees about the tire's x axis, giving a vector along
            // the ground in the rolling direction. A flat normal (0,1,0) becomes (0,0,1).
            _surfaceForward = new Vector3(0f, 0f - localNormal.z, localNormal.y);
            Output.SurfaceForward = _tireTransform.TransformVector(_surfaceForward);
            Output.SurfaceAlignmentFactor = Mathf.Clamp01(Vector3.Dot(localNormal, Vector3.up));
            _localWheelVelocity = _tireTransform.InverseTransformDirection(_velocityAtWheel);
            Output.TireSlip = _localWheelVelocity;
            // Every hit is reported as Dirt.
            Output.SurfaceMaterial = EMaterialType.Dirt;
        }
        else
        {
            FullExtension();
        }
    }

    private void UpdateSleepState()
    {
        if (_currentSleepState != Input.IsSleeping)
        {
            if (Input.IsSleeping)
            {
                BeginSleep();
            }
            else
            {
                EndSleep();
            }
        }
    }

    public void BeginSleep()
    {
        _currentSleepState = true;
        if (!_isEnabled)
        {
            return;
        }
        _cachedPosition = _transform.position;
        _cachedDownVector = -_transform.up;
        LayerMask collisionMask = LayerMaskManager.VehicleSleep;
        Output.IsGrounded = Physics.Raycast(_cachedPosition, _cachedDownVector, out _cachedGroundHit, SuspensionDistance + Radius, collisionMask);
        if (Output.IsGrounded)
        {
            // Centres the sleep sphere 0.1 above the hit along the wheel's down axis. With no hit,
            // it sits 0.1 short of the ray's full reach.
            _sleepCollider.center = Vector3.down * (_cachedGroundHit.distance - 0.1f);
            _sleepCollider.enabled = true;
        }
        else
        {
            _sleepCollider.center = Vector3.down * (SuspensionDistance + Radius - 0.1f);
            _sleepCollider.enabled = true;
        }
    }

    private void EndSleep()
    {
        _currentSleepState = false;
        _sleepCollider.center = Vector3.zero;
        _sleepCollider.enabled = false;
    }

    public void ApplyForces()
    {
        if (!_isEnabled)
        {
            return;
        }
        if (Output.IsGrounded)
        {
            // Exponential smoothing with WheelRoadForceDamping 0.5 blends each step's road force
            // half with the previous one.
            _roadForce = GetRoadForceSimple() * (1f - WheelRoadForceDamping) + _roadForce * WheelRoadForceDamping;
            // ForceMode.Acceleration makes the push independent of vehicle mass, applied at the
            // point level with the centre of mass.
            _rigidbody.AddForceAtPosition(GetSuspensionForce() + _roadForce * Input.TractionScale, _transform.TransformPoint(_forceApplicationPoint), ForceMode.Acceleration);
        }
        // Forward speed at the wheel divided by circumference, times 60. For example, radius 0.5
        // at 3.14 m/s gives one turn per second, or 60 RPM. Brakes above 0.8 report 0.
        Output.RPM = ((!(Input.BrakeAmount > 0.8f)) ? (_transform.InverseTransformVector(_rigidbody.GetPointVelocity(_cachedPosition)).z / (Radius * 2f * (float)Math.PI) * 60f) : 0f);
    }

    private Vector3 GetRoadForceSimple()
    {
        Vector3 force = Vector3.zero;
        Vector3 planarVelocity = new Vector3(_localWheelVelocity.x, 0f, _localWheelVelocity.z);
        // Above half brake, friction opposes the whole planar slip; otherwise it only resists
        // sideways slide, leaving rolling free.
        if (Input.BrakeAmount > 0.5f)
        {
            float magnitude = planarVelocity.magnitude;
            if (!Mathf.Approximately(magnitude, 0f))
            {
                force += planarVelocity.normalized * GetFrictionForceAmount(magnitude);
            }
        }
        else
        {
            force += Vector3.right * GetFrictionForceAmount(_localWheelVelocity.x);
        }
        return _tireTransform.TransformDirection(force);
    }

    public float GetFrictionForceAmount(float velocity, float tractionOffset = 0f)
    {
        // The first term scales with speed and the second is constant and opposes motion. They are
        // blended by TractionFactor, and the result is scaled by the frame time.
        float a = (0f - velocity) * SidewaysFriction;
        float b = (0f - Mathf.Sign(velocity)) * Input.StaticFrictionCoeficient;
        Output.TractionFactor = 1f - Input.StaticTractionWeight;
        return Mathf.Lerp(b, a, Output.TractionFactor) * Time.deltaTime;
    }

    public Vector3 GetSuspensionForce()
    {
        float previousCompression = _compression;
        _compression = 1f - Mathf.Clamp01(_cachedGroundHit.distance / SuspensionDistance);
        // When the wheel compresses, previous minus current is negative, so subtracting the
        // damping term adds force; when extending, it removes force.
        float dampingForce = (previousCompression - _compression) * SuspensionDistance / Time.deltaTime * SuspensionDampening;
        // Compression is scaled by its ratio to AntiRollCompressionAmount, clamped to 0.1–1.1. For
        // example, 0.5 against 0.5 gives 0.5 × 1 = 0.5.
        float antiRollCompression = _compression * Mathf.Clamp(_compression / Mathf.Max(0.01f, Input.AntiRollCompressionAmount), 0.1f, 1.1f);
        float springForce = antiRollCompression * SuspensionSpring;
        // Pushes along the body's up axis, or along the ground normal with its component along the
        // wheel axle removed; the result is divided by 1000.
        Vector3 force = (springForce - dampingForce) * ((!UseTerrainNormal) ? _rigidbody.transform.up : Vector3.ProjectOnPlane(_cachedGroundHit.normal, _transform.right).normalized) / 1000f;
        Output.SuspensionForceAmount = force.magnitude;
        return force * Input.SuspensionScale;
    }

    public void OnDrawGizmosSelected()
    {
        // Drawn green when the suspension is extended and red when fully compressed.
        Gizmos.color = Color.Lerp(Color.green, Color.red, _compression);
        Gizmos.DrawLine(_cachedPosition, _cachedPosition + _cachedDownVector * (SuspensionDistance + Radius));
        Gizmos.color = Color.magenta;
        if (_tireTransform != null)
        {
            Gizmos.DrawLine(_cachedGroundHit.point, _cachedGroundHit.point + Output.SurfaceForward);
        }
        Gizmos.color = Color.cyan;
        Gizmos.DrawLine(_cachedGroundHit.point, _cachedGroundHit.point + _roadForce * Input.TractionScale);
    }

    internal void SetEnabled(bool isEnabled)
    {
        _isEnabled = isEnabled;
        if (!_isEnabled)
        {
            // A disabled wheel has zero radius and a fully extended, ungrounded Output; SetRadius
            // must restore the radius.
            Radius = 0f;
            Output.RPM = 0f;
            FullExtension();
        }
    }

    private void FullExtension()
    {
        Output.IsGrounded = false;
        Output.SuspensionForceAmount = 0f;
        _compression = 0f;
        Output.TireSlip = Vector3.zero;
        _velocityAtWheel = Vector3.zero;
        Output.GroundNormal = Vector3.up;
        Output.SurfaceForward = _transform.forward;
        _localWheelVelocity = Vector3.zero;
        Output.SuspensionCompression = 0f;
    }

    public void SetRadius(float radius)
    {
        // Clamped to 0 through MaxRadius, so 1.4 with MaxRadius 1 becomes 1.
        Radius = Mathf.Clamp(radius, 0f, MaxRadius);
    }

    public void CalculateAndSetForceApplicationPoint(float centerOfMassHeight, Transform vehicleTransform)
    {
        // Keeps the wheel's position in vehicle space but moves its height to the centre of mass,
        // then stores that point in wheel space.
        Vector3 localPoint = vehicleTransform.InverseTransformPoint(base.transform.position);
        localPoint.y = centerOfMassHeight;
        Vector3 position = vehicleTransform.TransformPoint(localPoint);
        _forceApplicationPoint = base.transform.InverseTransformPoint(position);
    }

    public void RearCast()
    {
        // Rotating the tire's down axis 60 degrees about the wheel's right axis tilts the ray down
        // and toward the rear. Its length of Radius × 1.05 only reaches ground touching the tire.
        Vector3 direction = Quaternion.AngleAxis(60f, _transform.right) * -_tireTransform.up;
        LayerMask collisionMask = LayerMaskManager.WheelCollider;
        Output.IsGrounded = Physics.Raycast(_cachedPosition, direction, out _cachedGroundHit, Radius * 1.05f, collisionMask);
    }
}
