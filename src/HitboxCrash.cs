/*
 * While watching, casts a sphere from the rider's hip toward the head each physics step. If it
 * touches any collider outside the vehicle, it triggers a single crash for the driver recorded at
 * StartWatching. No check runs until ImmuneTime seconds after StartWatching.
 */
using UnityEngine;

public class HitboxCrash : HurtMonoBehavior, IVehicleCrash
{
    private VehicleCrashManager _crashManager;

    private bool _active;

    private GameObject passenger;

    public LayerMask CollisionMask;
    public float Radius = .125f;
    public Vector3 localHipPosition = new Vector3(0, 1.059f, -.251f);
    public Vector3 localHeadPosition = new Vector3(0f, 1.844f, -.095f);

    private IVehicle _vehicle;

    /// <summary>
    /// Static, so every instance shares one 20-slot buffer; hits beyond 20 in one cast are dropped.
    /// </summary>
    private static RaycastHit[] _hitBuffer;

    private System.Collections.Generic.HashSet<Collider> _vehicleColliders;

    public bool DebugMode = false;

    private float _enterTime;
    public float ImmuneTime;

    private void Awake()
    {
        _crashManager = GetComponent<VehicleCrashManager>();
        _vehicle = GetComponent<IVehicle>();

        if (_hitBuffer == null)
        {
            _hitBuffer = new RaycastHit[20];
        }

        // Collected once here, so only colliders under the vehicle at Awake are ignored as
        // self-hits.
        _vehicleColliders = new System.Collections.Generic.HashSet<Collider>(GetComponentsInChildren<Collider>());
    }
   
    public void StartWatching()
    {
        _active = true;
        passenger = _vehicle.GetDriver();
        _enterTime = Time.time;
    }

    public void StopWatching()
    {
        _active = false;
        passenger = null;
    }


    private void FixedUpdate()
    {
        // The immunity check comes before the _active test and uses the time StartWatching
        // recorded.
        if (Time.time - _enterTime < ImmuneTime)
        {
            return;
        }
        if (_active)
        {
            Vector3 startPoint = transform.position + transform.TransformVector(localHipPosition);
            // Hip-to-head direction in local space turned into world space; the cast length is
            // fixed at 0.8 units.
            Vector3 raycastDir = transform.TransformDirection(((localHeadPosition - localHipPosition)).normalized);

            float distance = .8f;
            int count = Physics.SphereCastNonAlloc(startPoint, Radius, raycastDir, _hitBuffer, distance, CollisionMask);
            if (DebugMode)
            {
                Debug.DrawLine(startPoint, startPoint + raycastDir * distance, Color.magenta);
                Debug.Log("hitbox crash collisions detected: " + count);
            }

            bool hit = false;
            for (int i = 0; i < count; i++)
            {
                RaycastHit hitInfo = _hitBuffer[i];

                // The first collider outside the vehicle ends the scan, so at most one crash is
                // reported per step.
                if (!_vehicleColliders.Contains(hitInfo.collider))
                {
                    if (DebugMode)
                    {
                        Debug.Log("real hit with " + hitInfo.collider.name);
                    }
                    hit = true;
                    break;
                }
            }
            if (hit)
            {
                _crashManager.SingleCrash(passenger, false);
            }
        }
    }
}
