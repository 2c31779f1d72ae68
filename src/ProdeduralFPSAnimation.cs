/*
 * Sways and rolls this object's own transform according to how far its world rotation turned since
 * the previous frame. The turn is accumulated, clamped, and then damped back toward zero each
 * frame. The animator's SightedAmount scales down the sideways part.
 */
using UnityEngine;

public class ProdeduralFPSAnimation : HurtMonoBehavior {
    public Transform TargetTransform;
    public float DampSpeed = 0.01f / 10f;
    public float PositionSway = 1.0f;
    public float PositionSwayMax = 1.0f;
    public float RollSway = 1.0f;
    public float SightedMultiplier = 0.5f;
    float _currentSwayMax;
    float _currentSwaySpeed;
    float _currentRollSpeed;
    Vector3 _lastRotation;
	float xDeltaAccum;
	float yDeltaAccum;
	float DampVelocityX;
	float DampVelocityY;
	float DampVelocityZ;
    Animator _animator;
    int _sightedHash;

    public void Awake() {
        TargetTransform = transform;

        _animator = GetComponentInChildren<Animator>();
        _sightedHash = Animator.StringToHash("SightedAmount");
    }

    public void Update() {
        // While the animator is inactive _lastRotation is not updated, so the first frame
        // afterwards sees the whole turn made in between, limited by the clamp.
        if (!_animator.isActiveAndEnabled) {
            return;
        }
        Vector3 rotation;
        rotation = TargetTransform.rotation.eulerAngles;

        float sighted = _animator.GetFloat(_sightedHash);

        // Public tuning values are scaled into working ranges; with PositionSwayMax 1 the offset
        // on each axis is capped at 0.035.
        _currentSwayMax = 0.035f * PositionSwayMax;
        _currentSwaySpeed = 0.00015f * PositionSway;
        _currentRollSpeed = 1f / 40 * RollSway;
        xDeltaAccum += Mathf.DeltaAngle(rotation.x, _lastRotation.x) * _currentSwaySpeed;
        yDeltaAccum += Mathf.DeltaAngle(rotation.y, _lastRotation.y) * _currentSwaySpeed;

        xDeltaAccum = Mathf.Clamp(xDeltaAccum, -_currentSwayMax, _currentSwayMax);
        yDeltaAccum = Mathf.Clamp(yDeltaAccum, -_currentSwayMax, _currentSwayMax);

        // Yaw change moves the object sideways and rolls it, and pitch change moves it vertically.
        // At SightedAmount 1 the sideways offset is scaled by SightedMultiplier.
        TargetTransform.localPosition = new Vector3(yDeltaAccum * Mathf.Lerp(1, SightedMultiplier, sighted), -xDeltaAccum, 0);
        TargetTransform.localEulerAngles = new Vector3(0, 0, yDeltaAccum * _currentRollSpeed);

        // Damping runs after the transform is set, so this frame's sway is shown undamped.
        xDeltaAccum = Mathf.SmoothDampAngle(xDeltaAccum, 0, ref DampVelocityX, DampSpeed, Mathf.Infinity, Time.deltaTime);
        yDeltaAccum = Mathf.SmoothDampAngle(yDeltaAccum, 0, ref DampVelocityY, DampSpeed, Mathf.Infinity, Time.deltaTime);

        _lastRotation = rotation;
    }
}
