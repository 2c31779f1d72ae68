/*
 * Asset, creatable from the Vehicles menu, holding tuning values for grounded vehicles: speed
 * limit and steering curve, grounded speed thresholds, friction cutoffs, acceleration curve and
 * force point, air torques, angular drag and a traction lookup.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Vehicles/Vehicle Grounded Configuration")]
[SDKScript]
public class VehicleGroundedConfiguration : ScriptableObject
{
    public float MaxSpeed = 180.0f;
    public AnimationCurve SteeringAngleAtSpeed;
    public float GroundedOnSpeed = 3;
    public float GroundedOffSpeed = 1.25f;
    public float StaticFrictionCutoffStart = 3;
    public float StaticFrictionCutoffEnd = 6;
    public float SteeringForcePeak = 5.0f;
    public Vector3 AccelForcePoint;
    public AnimationCurve AccelCurve;
    public float AirTorquePitch = 100;
    public float AirTorqueYaw = 100;
    public float AirTorqueRoll = 0;
    public float GroundAngularDrag = 0.5f;
    public float AirAngularDrag = 3f;

    public MaterialTractionLookup TractionLookup;

    
}
