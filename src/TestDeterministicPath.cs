/*
 * Sends the inspector Path to the deterministic waypoint client and draws it. Because ResetPath
 * starts true, the first Update sends a copy of Path as an urgent path stamped with Time.time.
 * Ticking the flag again resends it once. Gizmos show the raw points in yellow and, when present,
 * the client's SmoothPath in red.
 */
using System.Linq;
using UnityEngine;

public class TestDeterministicPath : HurtMonoBehavior
{
    private void Start()
    {
        this._waypoint = base.GetComponent<NetMovementDeterministicWaypointClient>();
    }

    private void Update()
    {
        if (this.ResetPath)
        {
            this._waypoint.SetNewPath(this.Path.ToList<Vector3>(), EAIIntentionUrgency.Urgent, Time.time);
            this.ResetPath = false;
        }
    }

    public void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        foreach (Vector3 center in this.Path)
        {
            Gizmos.DrawSphere(center, 0.2f);
        }
        if (this._waypoint != null && this._waypoint.SmoothPath != null)
        {
            Gizmos.color = Color.red;
            foreach (Vector3 pathPoint in this._waypoint.SmoothPath)
            {
                Gizmos.DrawSphere(pathPoint, 0.1f);
            }
        }
    }

    public Vector3[] Path;

    public bool ResetPath = true;

    private NetMovementDeterministicWaypointClient _waypoint;
}
