/*
 * Stores tunable character movement settings as a Unity ScriptableObject asset created from the
 * editor's asset menu: speeds, accelerations, frictions, fall damage, controller heights, gravity,
 * buoyancy, jump impulses, head-look limits and two springs. It has no logic, so the motor code
 * that reads these values decides what each one means.
 */
using UnityEngine;

[HurtDBPublish, SDKScript, CreateAssetMenu ( fileName = "CharacterMotorConfiguration", menuName = "Assets/Player/Motor Configuration")]
public class CharacterMotorConfiguration : ScriptableObject 
{
    public float AirAccel = 0.1f;
    public float BackpedalSpeedMultiplier = 0.8f;
    public float CrouchSpeed = 0.4f;
    public bool CrouchToggle = true;
    public float FallDamageMinClip = 30f;
    public float FallDamageMultiplier = 3f;
    public float FallDamageReduction = 20f;
    public AnimationCurve FallImpactCurve;
    public float FallImpactMultiplier = 100f;
    /// <summary>
    /// Standing height defaults to twice the crouching height, 2 against 1.
    /// </summary>
    public float StandingCharacterControllerHeight = 2f;
    public float CrouchingCharacterControllerHeight = 1f;
    /// <summary>
    /// Gravity and the jump and water impulses are full vectors, so each can point along any axis,
    /// not only y.
    /// </summary>
    public Vector3 GravityVector = new Vector3 (0f, -9.8f, 0f);
    public Vector3 BouyancyVector = new Vector3 (0f, 0.5f, 0f);
    public float GroundAccel = 10f;
    public float LadderAccel = 20f;
    public float WaterAccel = 2f;
    public float AirSpeedModifier = 0.1f;
    public float WaterSpeedModifier = 0.3f;
    public float LadderSpeed = 0.3f;
    public float GroundFriction = 6f;
    public float LadderFriction = 12f;
    public float WaterFriction = 12f;
    public Vector3 JumpImpulseVector = new Vector3 (0f, 20f, 0f);
    /// <summary>
    /// An integer count of ticks, unlike the float rates around it.
    /// </summary>
    public int MinTicksBetweenJumps = 6;
    public Vector3 WaterJumpForceVector = new Vector3 (0f, 20f, 0f);
    public Vector2 HeadlookClamp = new Vector2 (180f, 60f);
    public float SprintSpeed = 1.3f;
    public float StopSpeed = 100f;
    public SpringFloat SightedSpring = new SpringFloat( 1.0f );
    public SpringFloat CrouchHeightSpring = new SpringFloat(1f);
}
