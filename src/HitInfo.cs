/*
 * Holds the parts of a raycast hit that other code uses. The RaycastHit constructor copies them
 * and leaves both hitbox fields empty (None and null).
 */
using UnityEngine;


[SDKScript(Full = true)]
public struct HitInfo
{
    public HitInfo (RaycastHit hit)
    {
        Transform = hit.transform;
        Collider = hit.collider;
        Normal = hit.normal;
        Point = hit.point;
        HitBox = EHitboxItem.None;
        TriangleIndex = hit.triangleIndex;
        // Reads the layer through hit.collider, so the hit must have a collider.
        Layer = hit.collider.gameObject.layer;
        this.HitboxIdentifier = null;
    }
    public int Layer;
    public int TriangleIndex;
    public Transform Transform;
    public Collider Collider;
    public Vector3 Normal;
    public Vector3 Point;
    public EHitboxItem HitBox;
    public HitboxIdentifier HitboxIdentifier;
}
