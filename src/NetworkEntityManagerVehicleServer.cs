/*
 * Runs the server side of a rigid-body vehicle. FixedUpdate groups physics steps into ticks of
 * about 0.05 s. Each tick advances EntityTime, steps the movement by the matching delta and stores
 * position and rotation in a 20-entry history keyed by EntityTime, then may send state. Moving
 * updates go out as unbuffered ProxySync messages, at most once every ProxyTicksPerUpdate ticks. A
 * rest update replaces the buffered Rest RPC. Clients are sent the update rate through CUR at
 * start and again whenever ProxyTicksPerUpdate changes.
 */
using uLink;
using UnityEngine;
using RPP = uLink.RPCMode;

public class NetworkEntityManagerVehicleServer : NetworkEntityManagerBase
{
    public int ProxyTicksPerUpdate = 3;
    
    /// <summary>
    /// This is read only in Awake: when it is false the history buffer is never created, and
    /// GetTransformAtTime reads that buffer.
    /// </summary>
    public bool TrackPositionHistory = true;

    private NetMovementRigidBodyServer _movement;
    private HistoryBufferSeq<HitboxHistoryRow> _transformHistory;
    private int _proxyLastUpdateTime = 0;

    private int _fixedUpdateSkipsLeft;
    private int _fixedUpdateSkip;

    private Transform _transform;

    private int _proxyTicksPerUpdateLast = 1;

    public void Awake()
    {
        _movement = GetComponent<NetMovementRigidBodyServer>();
        _transform = transform;

        // The skip count turns physics steps into ticks of about 0.05 s: at a 0.02 s fixed step 2.5 rounds to
        // 2, giving 1 skip, so one tick every 2 physics steps.
        _fixedUpdateSkip = Mathf.RoundToInt(0.05f / Time.fixedDeltaTime) - 1;

        if(TrackPositionHistory == true)
        {
            _transformHistory = new HistoryBufferSeq<HitboxHistoryRow>(20);
        }
    }

    protected override void NetworkStart()
    {
        base.NetworkStart();

        ChangeProxyUpdateRate();
        _proxyLastUpdateTime = 0;

        if (_transformHistory != null)
        {
            _transformHistory.Clear();
        }
    }

    private void ChangeProxyUpdateRate()
    {
        // Earlier CUR RPCs are removed before the current rate is sent, and the rate is stored so
        // that Tick can detect a later change.
        RemoveRPCsByName("CUR");
        this.RPC("CUR", RPP.Unbuffered, ProxyTicksPerUpdate);

        _proxyTicksPerUpdateLast = ProxyTicksPerUpdate;
    }

    public void Update()
    {
    }

    public void FixedUpdate()
    {
        if (_fixedUpdateSkipsLeft <= 0)
        {
            Tick();
            SendProxyUpdate();

            _fixedUpdateSkipsLeft = _fixedUpdateSkip;
        }
        else
        {
            _fixedUpdateSkipsLeft--;
        }
    }

    public override void NetworkUpdate(double amount)
    {
    }

    public override void Tick()
    {
        if (ProxyTicksPerUpdate != _proxyTicksPerUpdateLast)
        {
            ChangeProxyUpdateRate();
        }

        // A value of -1 marks a clock that has not been set; the first tick seeds EntityTime and
        // EntityTimeFluid from the scene time.
        if (EntityTime == -1)
        {
            EntityTime = GameManager.GetSceneTime();
            EntityTimeFluid = EntityTime;
        }

        // Matches the real time covered by one tick, as set by the skip count.
        float deltaTime = Time.fixedDeltaTime * Mathf.Max(_fixedUpdateSkip + 1, 1);

        EntityTime++;
        _movement.Tick(deltaTime);

        if (TrackPositionHistory)
        {
            var history = _transformHistory.GetForSave(EntityTime);
            history.Data.Position = _transform.position;
            history.Data.Rotation = _transform.rotation;
        }
    }

    private void SendProxyUpdate()
    {
        // For example, with 3 ticks per update and the last send at tick 30, ticks 31 and 32
        // return here and tick 33 may send. Rest updates are held back by the same check.
        if (EntityTime - _proxyLastUpdateTime < ProxyTicksPerUpdate)
        {
            return;
        }

        // A pending rest update suppresses the moving update for this tick.
        if (_movement.NeedsProxyUpdate && _movement.NeedsRestUpdate == false)
        {
            var bitStream = Singleton<HNetworkManager>.Instance.BitStreamPool.GetNonBufferedRPCLease();
            bitStream.Stream.WriteInt32(EntityTime);

            _movement.WriteProxyUpdate(bitStream.Stream);
            
            RPCS("ProxySync", RPP.Others, false, bitStream);

            _proxyLastUpdateTime = EntityTime;
        }

        if (_movement.NeedsRestUpdate)
        {
            var bitStream = Singleton<HNetworkManager>.Instance.BitStreamPool.GetBufferedRPCLease(678);
            bitStream.Stream.WriteInt32(EntityTime);

            _movement.WriteRestUpdate(bitStream.Stream);
            
            // The previous buffered Rest RPC is removed first, so peers that connect later receive
            // only the newest rest state.
            RemoveRPCsByName("Rest");
            RPCS("Rest", RPP.OthersBuffered, true, bitStream);
            // The lease goes back to the pool only if nothing still holds a reference to it after
            // the send.
            if (!bitStream.HasReference())
            {
                Singleton<HNetworkManager>.Instance.BitStreamPool.Release(bitStream);
            }
        }
    }

    

    public HitboxHistoryRow GetTransformAtTime(int entityTime)
    {
        // If the requested time is not in the history, the newest entry at HeadTime is returned
        // instead.
        var result = _transformHistory.GetTime(entityTime);
        if (result == null)
        {
            result = _transformHistory.GetTime(_transformHistory.HeadTime, false);
        }
        return result;
    }
}
