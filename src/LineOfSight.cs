/*
 * A sight sensor that accepts a position if it lies within VisualRange and within FieldOfView
 * degrees of the set rotation's forward direction, and no raycast hit on LayerMask blocks it. A
 * per-position result cache is cleared whenever the sensor moves, and a selection gizmo draws the
 * view cone.
 */
using System.Collections.Generic;

using UnityEngine;

public class LineOfSight : HurtMonoBehavior, ISensor
{
    public Transform Sensor;
    public float FieldOfView = 70f;
    public float VisualRange = 100f;
    public LayerMask LayerMask;
    public bool Debug;
    private float Tolerance = 2f;
    [Tooltip("Higher numbers will mean a higher chance of perceiving low-magnitude checks (~1 - ~2)")]
    public float Sensitivity = 1f;
    private Dictionary<Vector3, bool> _history;
    private RaycastHit _rayHit;
    private Ray _ray;
    private Vector3 _previousPosition;
    private Quaternion _rotation;

    // Properties
    public float Range
    {
        get
        {
            return this.VisualRange;
        }
    }

    private void Start()
    {
        this._history = new Dictionary<Vector3, bool>();
        // Sensor is overwritten with this object's transform, so any value assigned before Start
        // is replaced.
        this.Sensor = base.transform;
    }

    private void Update()
    {
        // Cached results depend on the sensor's position, so any movement invalidates them.
        if (this._previousPosition != this.Sensor.position)
        {
            this.ResetInternal();
            this._previousPosition = this.Sensor.position;
        }
    }

    public void SetRotation(Quaternion rotation)
    {
        this._rotation = rotation;
    }

    public bool CanPerceive(Vector3 position, float lightLevel)
    {
        if (this._history.ContainsKey(position))
        {
            return this._history[position];
        }
        float sqrMagnitude = Vector3.SqrMagnitude(this.Sensor.position - position);
        if (sqrMagnitude > this.Range * this.Range)
        {
            return false;
        }
        Vector3 normalized = (position - this.Sensor.position).normalized;
        // FieldOfView is compared to the angle from forward, so it acts as a half-angle: 70
        // accepts a cone 140 degrees wide. The rotation comes only from SetRotation, not from the
        // transform.
        float angle = Vector3.Angle(this._rotation * Vector3.forward, normalized);
        if (angle > this.FieldOfView)
        {
            if (this.Debug)
            {
                UnityEngine.Debug.DrawLine(this.Sensor.transform.position, position, Color.red, 1f);
            }
            return false;
        }
        this._ray = new Ray(this.Sensor.position, normalized);
        // A hit blocks sight only if its squared distance is under the target's squared distance
        // minus the squared tolerance. For a target 10 away that limit is 100 - 4 = 96, so a hit
        // at 9.9 (98.01) is ignored and a hit at 9 (81) blocks.
        if (Physics.Raycast(this._ray, out this._rayHit, this.Range, this.LayerMask) && (this._rayHit.distance * this._rayHit.distance) < (sqrMagnitude - (this.Tolerance * this.Tolerance)))
        {
            if (this.Debug)
            {
                UnityEngine.Debug.DrawLine(this.Sensor.transform.position, this._rayHit.point, Color.green, 1f);
            }
            return false;
        }
        return true;
    }

    public void ResetInternal()
    {
        this._history.Clear();
    }

    private void OnDrawGizmosSelected()
    {
        if (!this.Debug)
        {
            return;
        }
        Vector3 previousEnd = Vector3.zero;
        Gizmos.DrawWireSphere(this.transform.position, this.VisualRange);
        Vector3 rayOffset = Vector3.zero;
        for (float angle = -3.141593f; angle <= 3.455752f; angle = angle + 0.3141593f)
        {
            // The cone's spread is FieldOfView world units at VisualRange depth, drawn in steps of
            // a tenth of pi around a full circle. The zero check skips the joining line on the
            // first step.
            Vector3 localRay = new Vector3(Mathf.Sin(angle) * this.FieldOfView, Mathf.Cos(angle) * this.FieldOfView, this.VisualRange);
            rayOffset = this._rotation * localRay;
            Gizmos.DrawLine(this.Sensor.position, this.Sensor.position + rayOffset);
            if (previousEnd != Vector3.zero)
            {
                Gizmos.DrawLine(previousEnd, this.Sensor.position + rayOffset);
            }
            previousEnd = this.Sensor.position + rayOffset;
        }
    }
}
