/*
 * Once at start, turns the object to face the normal of the nearest Mask surface hit within 10
 * units along Direction.
 */
using UnityEngine;

public class AlignToSurface : HurtMonoBehavior
{
    public Vector3 Direction;
    public LayerMask Mask;

    private void Start()
    {
        if (Direction == Vector3.zero)
        {
            Direction = Vector3.down;
        }

        RaycastHit hit;
        if (Physics.Raycast(new Ray(this.transform.position, Direction), out hit, 10.0f, Mask))
        {
            transform.LookAt(transform.position + hit.normal);
        }

        // Only this component is removed, so the object keeps its new rotation.
        Destroy(this);
    }
}
