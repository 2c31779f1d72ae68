/*
 * Ties two tetherable objects with a spring joint acting as a rope, whose maximum length stays
 * between MinRopeLength and MaxRopeLength. AddTether records a first end, then pairs it with a
 * second. SetTethers builds the joint on the first body and sets the length from the current
 * anchor distance. It also sends a buffered RPC so other peers repeat the setup. Each physics step
 * reports joint force to both ends while the rope is taut. The tether network-destroys itself when
 * an end or the joint is lost, or when used.
 */
using UnityEngine;

[SDKScript]
public class PhysicsTether : RefTrackedBehavior<PhysicsTether>
{
    public SpringJoint SpringJoint;
    private float RopeLength;
    public float MaxRopeLength;
    public float MinRopeLength;
    private Rigidbody _connectedBodyA;
    private Rigidbody _connectedBodyB;
    /// <summary>
    /// 0 means no ends, 1 means one end attached to the acting player, and 2 means joined to a
    /// second tetherable.
    /// </summary>
    public int ConnectionCount;

    private IPhysicsTetherable _connectionTetherableA;
    private IPhysicsTetherable _connectionTetherableB;
    private BaseUsableDevice _usable;

    public void Start()
    {
        _usable = this.GetComponent<BaseUsableDevice>();
        // Using the device network-destroys the tether.
        _usable.OnBeginUseEvent += OnBeginUseEvent;
    }

    private void OnBeginUseEvent(WorldItemInteractServer arg0)
    {
        Singleton<HNetworkManager>.Instance.NetDestroy(networkView);
    }

    protected override void OnNetInstantiate()
    {
        base.OnNetInstantiate();

        // Clears the ends so a net-instantiated tether starts unattached.
        ConnectionCount = 0;
        _connectedBodyA = null;
        _connectedBodyB = null;
        _connectionTetherableA = null;
        _connectionTetherableB = null;
        RopeLength = 0;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (this.SpringJoint != null)
        {
            try
            {
                // Falls back to a deferred Destroy if DestroyImmediate throws.
                Object.DestroyImmediate(this.SpringJoint);
            } catch
            {
                Object.Destroy(this.SpringJoint);
            }
        }
    }


    public void AddTether(IPhysicsTetherable newTehterable, IPhysicsTetherable actingPlayer)
    {
        // A first call, or a lost or inactive first body, restarts the tether: the new tetherable
        // becomes A and the acting player becomes B.
        if (ConnectionCount == 0 || _connectedBodyA == null || !_connectedBodyA.gameObject.activeInHierarchy)
        {
            SetTethers(newTehterable, actingPlayer);
            ConnectionCount = 1;
            return;
        }

        if (ConnectionCount == 1)
        {
            // The same tetherable again is ignored; otherwise the stored A is joined to the new
            // one. Calls at count 2 do nothing.
            if (_connectionTetherableA == newTehterable)
            {
                return;
            }
            SetTethers(_connectionTetherableA, newTehterable);
            ConnectionCount = 2;
            return;
        }
    }

    public void SetTethers(IPhysicsTetherable tetherableA, IPhysicsTetherable tetherableB)
    {
        // The old joint is removed at once, so each tether keeps only one SpringJoint.
        if (this.SpringJoint != null)
        {
            GameObject.DestroyImmediate(this.SpringJoint);
        }

        _connectionTetherableA = tetherableA;
        _connectionTetherableB = tetherableB;

        _connectedBodyA = tetherableA.GetRigidbody();
        _connectedBodyB = tetherableB.GetRigidbody();

        transform.rotation = tetherableA.GetNetworkView().transform.rotation;
        // Places the tether at A's attachment point in world space.
        transform.position = tetherableA.GetNetworkView().transform.position + transform.rotation * tetherableA.GetTetherPosition();

        SpringJoint = _connectedBodyA.gameObject.AddComponent<SpringJoint>();

        SpringJoint.anchor = tetherableA.GetTetherPosition();
        // The connected anchor is given explicitly in B's local space, so Unity does not recompute
        // it.
        SpringJoint.autoConfigureConnectedAnchor = false;
        SpringJoint.connectedBody = _connectedBodyB;

        Vector3 secondBodyPosition = tetherableB.GetTetherPosition();
        SpringJoint.connectedAnchor = secondBodyPosition;

        SpringJoint.spring = 100000f;
        SpringJoint.damper = 2f;
        SpringJoint.minDistance = 0;
        SpringJoint.tolerance = 0.25f;

        // Infinite break force means only code removes the joint.
        SpringJoint.breakForce = Mathf.Infinity;
        SpringJoint.enableCollision = true;
        SpringJoint.enablePreprocessing = false;

        Vector3 worldPosA = _connectedBodyA.transform.TransformPoint(tetherableA.GetTetherPosition());
        Vector3 worldPosB = _connectedBodyB.transform.TransformPoint(tetherableB.GetTetherPosition());

        float distance = Vector3.Distance(worldPosA, worldPosB);
        // The rope starts at the current anchor distance, clamped; 12 with a range of 2..10
        // becomes 10.
        SetRopeLength(distance);

        // Dropping the earlier buffered SetTethers leaves only the latest pair for peers that join
        // later.
        RemoveRPCsByName("SetTethers");
        this.RPC("SetTethers", uLink.RPCMode.OthersBuffered, tetherableA.GetNetworkView().viewID, tetherableB.GetNetworkView().viewID, RopeLength);
    }

    public void ChangeRopeLength(float change)
    {
        SetRopeLength(RopeLength + change);
    }

    private void SetRopeLength(float length)
    {
        // Requires an existing SpringJoint; ChangeRopeLength(-3) from 5 with a minimum of 2 gives
        // 2.
        RopeLength = Mathf.Clamp(length, MinRopeLength, MaxRopeLength);
        SpringJoint.maxDistance = RopeLength;
    }

    public void FixedUpdate()
    {
        // Losing or deactivating either body clears both ends and destroys the tether over the
        // network.
        if (_connectedBodyA == null || _connectedBodyB == null || !_connectedBodyA.gameObject.activeInHierarchy || !_connectedBodyB.gameObject.activeInHierarchy)
        {
            _connectedBodyA = null;
            _connectedBodyB = null;
            _connectionTetherableA = null;
            _connectionTetherableB = null;
            ConnectionCount = 0;
            Singleton<HNetworkManager>.Instance.NetDestroy(networkView);
            return;
        }
        if (this.SpringJoint == null)
        {
            Singleton<HNetworkManager>.Instance.NetDestroy(networkView);
            return;
        }
        transform.position = this.SpringJoint.transform.position;

        Vector3 currentForce = this.SpringJoint.currentForce;

        Vector3 worldPosA = _connectedBodyA.position + _connectedBodyA.rotation * _connectionTetherableA.GetTetherPosition();
        Vector3 worldPosB = _connectedBodyB.position + _connectedBodyB.rotation * _connectionTetherableB.GetTetherPosition();

        Vector3 distance = worldPosA - worldPosB;

        // A slack rope reports no force; with rope 10 and ends 8 apart, zero is sent.
        if (distance.sqrMagnitude <= RopeLength * RopeLength)
        {
            currentForce = Vector3.zero;
        }

        _connectionTetherableA.NotifyForce(currentForce);
        _connectionTetherableB.NotifyForce(currentForce);

        {
            CrashVehicle crashVeh = _connectionTetherableA.GetNetworkView().GetComponent<CrashVehicle>();

            if (crashVeh != null)
            {
                // Set every step while tethered, for ends that carry a CrashVehicle.
                crashVeh.SetCrashTime(4f);
            }
        }

        {
            CrashVehicle crashVeh = _connectionTetherableB.GetNetworkView().GetComponent<CrashVehicle>();

            if (crashVeh != null)
            {
                crashVeh.SetCrashTime(4f);
            }
        }
    }
}
