/*
 * Grounded character controller contract: Move applies a velocity over a time step and reports
 * through out parameters whether it is grounded and its ground plane.
 */
using UnityEngine;

[SDKScript]
public interface ICharacterControllerGrounded
{
    Vector3 Move( Vector3 velocity, float deltaTime, out bool IsGrounded, out Vector3 groundPlane, bool snapToGround );
    EMaterialType GetGroundedMaterial();
    void SetHeight( float height );
    /// <summary>
    /// Height is checked for standing up and is set separately.
    /// </summary>
    bool CanStandUp( float height );
    void EmptyMove();
}
