/*
 * Debug component that each frame sweeps a shape from this object toward TargetPoint, over the
 * full distance, and draws the result as gizmos. Update uses a sphere cast, a ray cast or, by
 * default, a capsule cast, and records whether it hit and where. OnDrawGizmos draws the start,
 * target and hit shapes, with a green line for no hit and a red one for a hit.
 */
using UnityEngine;

public class TestCapsuleCast : HurtMonoBehavior
{
    private void Start()
    {
        this._transform = base.transform;
    }

    private void Update()
    {
        // _point1 and _point2 are set only by CalculateCapsulePoints, which only OnDrawGizmos
        // calls, so both stay zero until gizmos have been drawn once.
        Vector3 v = this.TargetPoint.position - this._transform.position;
        RaycastHit raycastHit;
        if (this.UseSphereCast)
        {
            if (Physics.SphereCast(this._transform.position + this._point2, this.Radius, v.normalized, out raycastHit, v.magnitude))
            {
                this._isHitting = true;
                // The hit location is measured along the direction from the object's own position,
                // without the cast's offset; the gizmos add _point1 or _point2 back when drawing.
                this._gizmoLoc = this._transform.position + raycastHit.distance * v.normalized;
            }
            else
            {
                this._isHitting = false;
            }
        }
        else if (this.UseRaycast)
        {
            // Starts the ray from the lower capsule point and ignores Radius.
            if (Physics.Raycast(this._transform.position + this._point2, v.normalized, out raycastHit, v.magnitude))
            {
                this._isHitting = true;
                this._gizmoLoc = this._transform.position + raycastHit.distance * v.normalized;
            }
            else
            {
                this._isHitting = false;
            }
        }
        else if (Physics.CapsuleCast(this._transform.position + this._point1, this._transform.position + this._point2, this.Radius, v.normalized, out raycastHit, v.magnitude))
        {
            this._isHitting = true;
            this._gizmoLoc = this._transform.position + raycastHit.distance * v.normalized;
        }
        else
        {
            this._isHitting = false;
        }
    }

    public void CalculateCapsulePoints()
    {
        // Insets each sphere center by Radius so the capsule spans Height. With the defaults
        // (Center y 0.93, Height 1.7, Radius 0.5), _point1 y is 0.93 + 0.85 - 0.5 = 1.28 and
        // _point2 y is 0.93 - 0.85 + 0.5 = 0.58.
        this._point1 = this.Center + new Vector3(0f, this.Height / 2f + -this.Radius, 0f);
        this._point2 = this.Center + new Vector3(0f, -this.Height / 2f + this.Radius, 0f);
    }

    private void OnDrawGizmos()
    {
        this.CalculateCapsulePoints();
        Gizmos.color = Color.yellow;
        // Uses _transform, which Start assigns, so drawing relies on Start having run.
        Gizmos.DrawSphere(this._transform.position + this._point1, this.Radius);
        Gizmos.DrawSphere(this.TargetPoint.position + this._point1, this.Radius);
        if (this.UseRaycast || this.UseSphereCast)
        {
            Gizmos.DrawSphere(this._transform.position + this._point2, this.Radius);
            Gizmos.DrawSphere(this.TargetPoint.position + this._point2, this.Radius);
        }
        if (this._isHitting)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawSphere(this._gizmoLoc + this._point1, this.Radius);
            if (this.UseRaycast || this.UseSphereCast)
            {
                Gizmos.DrawSphere(this._gizmoLoc + this._point2, this.Radius);
            }
        }
        Gizmos.color = ((!this._isHitting) ? Color.green : Color.red);
        Gizmos.DrawLine(this._transform.position + this._point2, this.TargetPoint.position + this._point2);
    }

    private Transform _transform;

    private Vector3 _point1;

    private Vector3 _point2;

    private Vector3 _gizmoLoc;

    private bool _isHitting;

    public bool UseSphereCast;

    public bool UseRaycast;

    public Transform TargetPoint;

    public float Radius = 0.5f;

    public float StepHeight = 0.1f;

    public float SkinWidth = 0.08f;

    public float OvershootAmount = 0.5f;

    public Vector3 Center = new Vector3(0f, 0.93f, 0f);

    public float Height = 1.7f;

    public int NumBumps = 4;
}
