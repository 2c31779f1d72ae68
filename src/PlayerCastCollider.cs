/*
 * Tests whether a ray hits a player-sized capsule by moving one shared capsule collider to the
 * given position and raycasting against that collider only.
 */
using UnityEngine;

public class PlayerCastCollider : Singleton<PlayerCastCollider>
{
    private CapsuleCollider _collider;
    private Transform _transform;

    public override void Awake()
    {
        base.Awake ();
        _collider = GetComponent<CapsuleCollider> ();
        _transform = transform;
    }

    public bool CastPlayer(Vector3 position, Vector3 origin, Vector3 direction) {
        
        _transform.position = position;
        RaycastHit hit;
        float magnitude = direction.magnitude;
        // The length of direction is the maximum ray distance; for example, (0,0,5) casts 5 units
        // along +z.
        var dir = direction / magnitude;

        return _collider.Raycast( new Ray(origin, dir), out hit, magnitude);
    }
}
