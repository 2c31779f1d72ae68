/*
 * Server side of device interaction, keeping the set of usable devices one player is touching.
 * CheckVicinity raycasts from the player's fire position and adds a device only if the owner is
 * subscribed to its network view and passes the perspective checks. Looking away never removes a
 * touch. SlowUpdate prunes devices that are destroyed, farther than 8 units or unsubscribed.
 * BreakAllTouch clears the set in a vehicle, when dead, while emoting and on destroy. Each live
 * removal calls EndTouch and sends BreakTouchRPC to the owner. BlastCastServerRPC touches
 * everything near the camera pivot and answers with a SyncTouches list of view ids.
 */
using System.Collections.Generic;
using UnityEngine;

[SDKScript]
public class WorldItemInteractServer : SlowUpdater, IWorldItemInteracter
{
    /// <summary>
    /// Raycast reach for aiming; also the value SlowUpdate returns.
    /// </summary>
    public const float INTERACTION_RAYCAST_DIST = 10f;
    public const float INTERACTION_EYESIGHT_DIST = 3f;
    /// <summary>
    /// Compared squared: 8² = 64.
    /// </summary>
    private const float TOUCHING_BREAK_DIST = 8f;

    public uLink.NetworkPlayer Owner;
    public PlayerIdentity OwnerIdentity { get; set; }

    /// <summary>
    /// Devices this player touches; changed only through BeginTouch, BreakTouch and the pruning
    /// below.
    /// </summary>
    private readonly HashSet<IUsable> _currentlyTouching;
    /// <summary>
    /// Collects entries to remove, so the set is not modified while being enumerated.
    /// </summary>
    private readonly List<IUsable> _unTouchBuffer;
    private EntityReferenceCache _refCache;
    private EmoteManagerServer _emoteManager;

    /// <summary>
    /// Static, so it is shared by every player; NewBlastCast's result is valid only until the next
    /// call from any instance.
    /// </summary>
    private static HashSet<IUsable> _blastCastBuffer = new HashSet<IUsable>();

    public WorldItemInteractServer()
    {
        _currentlyTouching = new HashSet<IUsable>();
        _unTouchBuffer = new List<IUsable>();
    }

    public void Awake()
    {
        _refCache = GetComponent<EntityReferenceCache>();
        _emoteManager = GetComponent<EmoteManagerServer>();
    }

    public override void NetworkStart()
    {
        Owner = networkView.owner;
    }

    public void Think(ref InputControls _input)
    {
        CheckVicinity();
    }

    /// <summary>
    /// Only ever adds a touch; a miss or failed check returns without removing anything.
    /// </summary>
    public void CheckVicinity()
    {
        if (_refCache.Motor.InsideVehicle != null || _refCache.PlayerStatManager.Dead || _emoteManager.CurrentlyEmoting || _emoteManager.CurrentlyExiting)
        {
            BreakAllTouch();
            return;
        }

        var pos = _refCache.PlayerCamera.SimData.FirePositionWorldSpace;
        var dir = _refCache.PlayerCamera.SimData.FireDirectionWorldSpace;

        RaycastHit result;
        LayerMask mask = LayerMaskManager.Interactions;
        if (!Physics.Raycast(pos, dir, out result, INTERACTION_RAYCAST_DIST, mask))
        {
            return;
        }

        var touched = GetUsableInterface(result.transform);
        if (touched == null)
        {
            return;
        }

        // Can't actually touch if we're not registered to this device's network view
        var view = touched.GetNetworkView();
        if (view != null)
        {
            var player = networkView.owner;
            if (!Singleton<HNetworkManager>.Instance.IsPlayerSubscribedToView(view, player))
            {
                return;
            }
        }

        // First person skips the eyesight ray but requires the hit within √9.5 ≈ 3.08 of the
        // pivot. Third person requires the eyesight ray and has no distance limit.
        if (_refCache.Motor.GetPerspective() == EPerspective.FirstPerson ||
            EyesightCheck(result.point, result.collider, mask))
        {
            if (_refCache.Motor.GetPerspective() == EPerspective.ThirdPerson ||
                (result.point - _refCache.PlayerCamera.SimData.CamPivotWorldSpace).sqrMagnitude < 9.5f)
            {
                BeginTouch(touched);
            }
        }
    }

    /// <summary>
    /// Looks for a BaseUsableDevice first, then a UsableRedirectServer; null if the transform has
    /// neither.
    /// </summary>
    private IUsable GetUsableInterface(Transform trans)
    {
        var interface_ = RefTrackedBehavior<BaseUsableDevice>.GetByTransform(trans);

        if (interface_ == null)
        {
            interface_ = RefTrackedBehavior<UsableRedirectServer>.GetByTransform(trans);
        }

        return interface_;
    }

    /// <summary>
    /// Idempotent: StartTouch is called once per device while it remains in the set.
    /// </summary>
    private void BeginTouch(IUsable usable)
    {
        if (_currentlyTouching.Contains(usable))
        {
            return;
        }

        usable.StartTouch(this);
        _currentlyTouching.Add(usable);
    }

    /// <summary>
    /// Destroyed devices are only dropped from the set. Live ones get EndTouch, and when they have
    /// a view the owner is told its id.
    /// </summary>
    public void BreakTouch(IUsable usable)
    {
        if (!_currentlyTouching.Contains(usable))
        {
            return;
        }

        _currentlyTouching.Remove(usable);

        if (!usable.IsNullOrDestroyed())
        {
            usable.EndTouch(this);
            if (usable.GetNetworkView() != null)
            {
                this.RPC("BreakTouchRPC", networkView.Owner, usable.GetNetworkView().ViewID);
            }
        }
    }

    /// <summary>
    /// BreakTouch removes each live entry; the final Clear drops destroyed ones that were never
    /// buffered.
    /// </summary>
    private void BreakAllTouch()
    {
        var itr = _currentlyTouching.GetEnumerator();
        while (itr.MoveNext())
        {
            var curr = itr.Current;
            if (!curr.IsNullOrDestroyed())
            {
                _unTouchBuffer.Add(curr);
            }
        }

        for (int i = 0; i < _unTouchBuffer.Count; i++)
        {
            var usable = _unTouchBuffer[i];
            BreakTouch(usable);
        }

        _unTouchBuffer.Clear();
        _currentlyTouching.Clear();
    }

    /// <summary>
    /// Same eyesight rule as the client: the first hit from the camera pivot within 3 units must be
    /// the expected collider.
    /// </summary>
    private bool EyesightCheck(Vector3 target, Collider expected, int mask)
    {
        RaycastHit result;
        Vector3 pos = _refCache.PlayerCamera.SimData.CamPivotWorldSpace;

        return Physics.Raycast(pos, target - pos, out result, INTERACTION_EYESIGHT_DIST, mask) &&
            result.collider == expected;
    }

    public override float SlowUpdate(float tickSizes)
    {
        CheckDistanceBreakTouch();
        return INTERACTION_RAYCAST_DIST;
    }

    /// <summary>
    /// Example: a device 9 units from the pivot gives 81 &gt; 64 and is broken. Destroyed entries
    /// are buffered too, and BreakTouch drops them without EndTouch.
    /// </summary>
    private void CheckDistanceBreakTouch()
    {
        var itr = _currentlyTouching.GetEnumerator();
        while (itr.MoveNext())
        {
            var curr = itr.Current;

            // Could have been destroyed
            if (curr.IsNullOrDestroyed())
            {
                _unTouchBuffer.Add(curr);
            }
            else if (Vector3.SqrMagnitude(curr.GetPosition() - _refCache.PlayerCamera.SimData.CamPivotWorldSpace) > Mathf.Pow(TOUCHING_BREAK_DIST, 2f))
            {
                _unTouchBuffer.Add(curr);
            }
            else if (!Singleton<HNetworkManager>.Instance.IsPlayerSubscribedToView(curr.GetNetworkView(), networkView.owner))
            {
                // Went out of range
                _unTouchBuffer.Add(curr);
            }
        }

        for (int i = 0; i < _unTouchBuffer.Count; i++)
        {
            var usable = _unTouchBuffer[i];
            BreakTouch(usable);
        }

        _unTouchBuffer.Clear();
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        BreakAllTouch();
    }

    /// <summary>
    /// Found devices are added to existing touches, never replacing them. The full set, after
    /// pruning, is sent to the owner, so SyncTouches sees every touch.
    /// </summary>
    public void BlastCastServer(bool reopenWindows)
    {
        HashSet<IUsable> found = this.NewBlastCast(_refCache.PlayerCamera.SimData.CamPivotWorldSpace, 3f);
        var itr = found.GetEnumerator();
        while (itr.MoveNext())
        {
            if (!itr.Current.IsNullOrDestroyed())
            {
                BeginTouch(itr.Current);
            }
        }

        _unTouchBuffer.Clear();
        {
            var itr2 = _currentlyTouching.GetEnumerator();
            while (itr2.MoveNext())
            {
                if (itr2.Current.IsNullOrDestroyed())
                {
                    _unTouchBuffer.Add(itr2.Current);
                }
            }
        }
        for (int i = 0; i < _unTouchBuffer.Count; i++)
        {
            _currentlyTouching.Remove(_unTouchBuffer[i]);
        }

        // Make sure no entries with an unassigned network view
        // are kept after a blast cast
        try
        {
            // This pruning ensures every remaining entry has an assigned view before its id is
            // written below.
            _currentlyTouching.RemoveWhere(x => x.GetNetworkView() == null || x.GetNetworkView().viewID.isUnassigned);
        }
        catch(System.Exception e)
        {
            System.Console.WriteLine(e);
        }

        // Now send a syncing rpc to the client.
        BitStreamPooled bs;
        bs = Singleton<HNetworkManager>.Instance.BitStreamPool.GetNonBufferedRPCLease();
        bs.Stream.WriteBoolean(reopenWindows);
        // Count is written as a byte and ids as 16-bit values, matching what SyncTouches reads.
        bs.Stream.WriteByte((byte)_currentlyTouching.Count);

        var itr3 = _currentlyTouching.GetEnumerator();
        while (itr3.MoveNext())
        {
            var id = itr3.Current.GetNetworkView().viewID.Id;
            bs.Stream.WriteUInt16((ushort)id);
        }

        this.RPCS("SyncTouches", uLink.RPCMode.Owner, true, bs);
    }

    [uLink.RPC]
    public void BlastCastServerRPC()
    {
        BlastCastServer(true);
    }

    /// <summary>
    /// Uses the same stepped raycasting as the client with a coarser 4 by 8 direction pattern. Hits
    /// are resolved through GetUsableInterface, and a hit that is neither kind stops that
    /// direction.
    /// </summary>
    public HashSet<IUsable> NewBlastCast(Vector3 position, float radius)
    {
        _blastCastBuffer.Clear();

        Vector3 originPos = position;
        LayerMask targetMask = LayerMaskManager.Interactions;
        RaycastHit hit = new RaycastHit();
        float remainingRadius = radius;

        foreach (var dir in PhysicsHelpers.GenerateUnitSphereEnumerator(4, 8))
        {
            Vector3 currentOriginPos = originPos;
            float currentConsumedRadius = remainingRadius;

            while (Physics.Raycast(currentOriginPos, dir, out hit, currentConsumedRadius, targetMask, QueryTriggerInteraction.Collide))
            {
                // Move our line along
                currentOriginPos = hit.point + dir * 0.01f;

                currentConsumedRadius -= (hit.distance + .01f);

                var usable = GetUsableInterface( hit.transform );
                if (usable.IsNullOrDestroyed())
                {
                    break;
                }

                _blastCastBuffer.Add(usable);
            }
        }

        return _blastCastBuffer;
    }

    [ContextMenu("Dump Touches")]
    public void DumpTouches()
    {
        Debug.LogFormat("touch count: {0}", _currentlyTouching.Count);
        var itr = _currentlyTouching.GetEnumerator();
        while (itr.MoveNext())
        {
            var mono = (MonoBehaviour)itr.Current;
            Debug.LogFormat(mono, "{0} type {1}", mono.name, mono.GetType());
        }
    }

    [ContextMenu("Profile blast cast")]
    public void ProfileBlastCast()
    {
        // Editor-only timing hook; the result is discarded.
        this.NewBlastCast(_refCache.PlayerCamera.SimData.FirePositionWorldSpace, INTERACTION_RAYCAST_DIST);
    }
}
