using UnityEngine;

/// <summary>
/// Raycast provider used both for obstacle avoidance and for terrain height queries.
/// </summary>
public class RaycastAvoidanceSensor : MonoBehaviour, AIIRaycastAvoidanceSensors, AIHeightTester
{
    public float SensorDistance = 100;
    public LayerMask Mask;
    public bool IsDebug;
    private Transform _transform;

    /// <summary>
    /// With no hit this returns SensorDistance, meaning the path is clear.
    /// </summary>
    public float DistanceAt(Vector3 dir, bool localRotation)
    {
        if (!_transform)
        {
            _transform = transform;
        }
        RaycastHit hit = HitAt(dir, localRotation);
        if (hit.collider == null)
        {
            return SensorDistance;
        }
        return (hit.point - _transform.position).magnitude;
    }

    public Vector3 AbsolutePositionAt(Vector3 dir, bool localRotation)
    {
        return HitAt(dir, localRotation).point;
    }

    public float DistanceLimit { get { return SensorDistance; } }

    public RaycastHit HitAt(Vector3 dir, bool localRotation)
    {
        if (!_transform)
        {
            _transform = transform;
        }
        Vector3 set = dir;
        if (localRotation)
        {
            // With localRotation the direction is turned from local into world space.
            set = _transform.rotation * dir;
        }

        RaycastHit hit;
        if (!Physics.Raycast(new Ray(transform.position, set), out hit, SensorDistance, Mask))
        {
            // A miss returns a default hit: no collider, distance 0 and point at the origin.
            return new RaycastHit();
        }
        if (IsDebug)
        {
            Debug.DrawLine(transform.position, hit.point, Color.red, 1f);
        }

        return hit;
    }

    // Raycast to get the height of the terrain at the provided point.
    public float GetHeightAt(Vector2 point)
    {
        RaycastHit hit;
        // Starts at height 600 and casts 2000 down; NaN means no ground under the point.
        if (!Physics.Raycast(new Ray(new Vector3(point.x, 600, point.y), Vector3.down), out hit, 2000, Mask))
        {
            return float.NaN;
        }
        return hit.point.y;
    }
}
