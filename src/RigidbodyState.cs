/*
 * Plain snapshot of a rigidbody's pose, velocities, kinematic flag and mass, which Apply writes
 * onto a Rigidbody.
 */
using UnityEngine;

public struct RigidbodyState
{
    public Vector3 Position;
    public Vector3 Velocity;
    public Vector3 AngularVelocity;
    public Quaternion Rotation;
    public bool IsKinematic;
    public float Mass;

    public void Apply(Rigidbody rigidbody)
    {
        rigidbody.position = Position;
        rigidbody.velocity = Velocity;
        rigidbody.angularVelocity = AngularVelocity;
        // A stored rotation that fails IsValid is replaced by identity instead of being applied.
        rigidbody.rotation = Rotation.IsValid() ? Rotation : Quaternion.identity;
        rigidbody.isKinematic = IsKinematic;
        rigidbody.mass = Mass * 2.5f; // physics hack
    }
}
