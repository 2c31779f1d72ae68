using UnityEngine;
using uLink;
using NetworkMessageInfo = uLink.NetworkMessageInfo;

/// <summary>
/// Client-side view of a networked world item that plays its rigidbody motion TickOffset ticks
/// behind the latest server tick.
/// </summary>
[SDKScript]
public class NetworkEntityManagerWorldItemProxy : NetworkEntityManagerBase
{
    [Tooltip("How far ahead of the state we know about will be project on average (in ms)")]
    public float PredictionAmount = -0.10f;
    [Tooltip("Make this component ignore enabling/disabling renderers so they can be managed by something else")]
    public bool IgnoreRenderers;
    [Tooltip("How fast we change our target tick when our pick fluctuates (in ticks per second)")]
    public float MaxFluctuationShift = 0.0015f;
    [Tooltip("How many ticks this object runs behind the server")]
    public float TickOffset = 4f;

    private NetMovementRigidBodyProxy _movement;
    Renderer[] _renderers;

    private double _lastFrameNetworkTime;
    private double _lastTickCalcNetworkTime;
    private double _desiredTick;
    private bool _isStarted = false;

    public float LatestEntityTime;

    public virtual void Awake()
    {
        _renderers = GetComponentsInChildren<Renderer>();
    }

    protected override void NetworkStart()
    {
        base.NetworkStart();
        _movement = GetComponent<NetMovementRigidBodyProxy>();
        // Far-past times make the first RefreshCurrentTick clamp elapsed time to one tick.
        _lastFrameNetworkTime = -9999;
        _lastTickCalcNetworkTime = -9999;
        _isStarted = false;
        // Renderers stay hidden until the movement has enough server state to place the item.
        if (!IgnoreRenderers)
        {
            for (int i = 0; i < _renderers.Length; i++)
            {
                _renderers[i].enabled = false;
            }
        }
    }

    public override void Tick() { }
    public override void NetworkUpdate(double amount) { }

    /// <summary>
    /// EntityTime follows the whole part of EntityTimeFluid; movement only advances once started.
    /// </summary>
    public virtual void Update()
    {
        RefreshCurrentTick();

        int tick = (int)EntityTimeFluid;

        while (tick > EntityTime)
        {
            ++EntityTime;
        }

        if (_isStarted)
        {
            _movement.UpdateToTick(EntityTimeFluid);
            // remove fluid time to get discrete time
            EntityTime = (int)EntityTimeFluid;
        }
    }
    private void RefreshCurrentTick()
    {
        double localtime = NetworkTime.localTime;

        // extrapolate a new tick, using how many ticks would have elapsed since the last cached local time
        double timeElapsed = (localtime - _lastFrameNetworkTime) * 20;
        // extrapolate a new tick for the target tick from when it was last calculated, from the same method
        double desiredTimeElapsed = (localtime - _lastTickCalcNetworkTime) * 20;

        // clamps wont work if targettick overcorrects repeatedly, this small limit is just to stop a big jitter when it happens. when we're running with steady ping there will never be more than a single deltatime so we're fine
        if (timeElapsed > 1d)
            timeElapsed = 1d;

        EntityTimeFluid += timeElapsed;
        _desiredTick += desiredTimeElapsed;

        // cache the network time, and last tick time
        _lastTickCalcNetworkTime = localtime;
        _lastFrameNetworkTime = localtime;

        // Over 60 ticks (3 s) behind, snap to the target; otherwise close a fraction of the gap
        // scaled by this frame's elapsed ticks.
        double diff = _desiredTick - EntityTimeFluid;

        if (diff > 60)
        {
            EntityTimeFluid = _desiredTick;
            return;
        }

        EntityTimeFluid += diff * timeElapsed;
    }

    void RecalculateTargetTime(int time, NetworkMessageInfo info)
    {
        // reset last calc time
        _lastTickCalcNetworkTime = NetworkTime.localTime;

        // Example: server tick 100 with TickOffset 4 targets tick 95.
        _desiredTick = time - TickOffset - 1;
    }

    [RPC]
    public void ProxySync(BitStream stream, NetworkMessageInfo info)
    {
        int time = stream.ReadInt32();

        // The first sync seeds entity time just before the received tick.
        if (EntityTime == -1)
        {
            EntityTime = time - 1;
            EntityTimeFluid = EntityTime;
        }
        LatestEntityTime = time;

        RecalculateTargetTime(time, info);
        _movement.ReadServerUpdate(time, false, stream, info);
        if (!_isStarted && _movement.IsReady())
        {
            if (!IgnoreRenderers)
            {
                for (int i = 0; i < _renderers.Length; i++)
                {
                    _renderers[i].enabled = true;
                }
            }
            _isStarted = true;
            // Jump straight to the target so playback does not catch up from the first tick.
            EntityTimeFluid = _desiredTick;
        }
    }


    /// <summary>
    /// Buffered rest state; also reaches late joiners, so it may start the object without any prior
    /// ProxySync.
    /// </summary>
    [RPC]
    public void Rest(BitStream stream, NetworkMessageInfo info)
    {
        int time = stream.ReadInt32();
        RecalculateTargetTime(time, info);
        _movement.ReadServerUpdate(time, true, stream, info);
        Update();
        if (!_isStarted)
        {
            if (!IgnoreRenderers)
            {
                for (int i = 0; i < _renderers.Length; i++)
                {
                    _renderers[i].enabled = true;
                }
            }
            _isStarted = true;
            EntityTimeFluid = _desiredTick;
            _movement.UpdateToTick(EntityTimeFluid);
        }
    }

    [RPC]
    public void CUR(BitStream stream, NetworkMessageInfo info) { }
}
