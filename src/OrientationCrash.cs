/*
 * Crashes every rider when a grounded vehicle tips too far. Up to three flag-selected checks run:
 * tilt against world up, lean against the ground normal and pitch against the ground normal. Start
 * disables the component and StartWatching and StopWatching toggle it, so FixedUpdate runs only
 * while watching. Each failing check calls CrashAll on its own, so one step can call it more than
 * once.
 */
using UnityEngine;

public class OrientationCrash : HurtMonoBehavior, IVehicleCrash
{
    private VehicleCrashManager _crashManager;
    private Transform _transform;
    private IVehicleGrounded _vehicle;

    public bool CheckUpDot = false;
    public bool CheckLeanAgainstNormal = false;
    public bool CheckPitchAgainstNormal = false;

    /// <summary>
    /// Compared with the cosine of tilt from vertical; 0.25 allows about 75.5 degrees.
    /// </summary>
    public float UpDotLimit = .25f;
    public float LeanLimit = 70;
    public float PitchLimit = 70;

    private void Awake()
    {
        _crashManager = GetComponent<VehicleCrashManager>();
        _vehicle = GetComponent<IVehicleGrounded>();
        _transform = transform;
    }

    private void Start()
    {
        // Starts disabled, so no check runs before StartWatching; references are already cached in
        // Awake.
        enabled = false;
    }

    private void FixedUpdate()
    {
        if (!_vehicle.IsGrounded())
        {
            return;
        }

        if (CheckUpDot)
        {
            float upDot = Vector3.Dot(_transform.up, Vector3.up);
            if (upDot < UpDotLimit)
            {
                _crashManager.CrashAll(Vector3.zero);
            }
        }

        if (CheckLeanAgainstNormal)
        {
            var normal = _vehicle.GetNormal();
            Vector3 upAgainstTraction;
            {
                Vector3 carForwardNormalized;
                {
                    // Forward is flattened onto the ground plane. Up is then projected onto the
                    // plane across that forward, removing pitch so the angle to the normal
                    // measures only lean, in degrees.
                    Vector3 carForwardDestro = Vector3.ProjectOnPlane(_transform.forward, normal);
                    carForwardNormalized = carForwardDestro.normalized;
                }
                
                Vector3 upAgainstTractionDestro = Vector3.ProjectOnPlane(_transform.up, carForwardNormalized);
                upAgainstTraction = upAgainstTractionDestro.normalized;
            }

            float lean = Vector3.Angle(upAgainstTraction, normal);

            if (lean > LeanLimit)
            {
                _crashManager.CrashAll(Vector3.zero);
            }
        }

        if (CheckPitchAgainstNormal)
        {
            var normal = _vehicle.GetNormal();
            Vector3 normalAgainstForward;
            {
                // Right is flattened onto the ground. Up and the normal are then both projected
                // across that axis, so their angle is the pitch about it.
                Vector3 carRightNormalizedDestro = Vector3.ProjectOnPlane(_transform.right, normal);
                normalAgainstForward = carRightNormalizedDestro.normalized;
            }

            Vector3 upAgainstRight;
            {
                Vector3 upAgainstRightDestro = Vector3.ProjectOnPlane(_transform.up, normalAgainstForward);
                upAgainstRight = upAgainstRightDestro.normalized;
            }

            Vector3 upAgainstTractionNormalized;
            {
                Vector3 upAgainstTractionDestro = Vector3.ProjectOnPlane(normal, normalAgainstForward);
                upAgainstTractionNormalized = upAgainstTractionDestro.normalized;
            }

            float pitch = Vector3.Angle(upAgainstRight, upAgainstTractionNormalized);

            // In case the vehicle in on its side, we don't want to crash it due to pitch
            float upDotMask = Mathf.Clamp01(Vector3.Dot(upAgainstTractionNormalized, Vector3.up));
            // The mask is the clamped dot with world up; 0.5 halves a 100 degree pitch to 50,
            // under the default limit of 70.
            pitch *= upDotMask;

            if (pitch > PitchLimit)
            {
                _crashManager.CrashAll(Vector3.zero);
            }
        }
    }

    public void StartWatching()
    {
        enabled = true;
    }

    public void StopWatching()
    {
        enabled = false;
    }
}
