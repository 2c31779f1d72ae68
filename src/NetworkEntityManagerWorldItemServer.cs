/*
 * Drives server-side ticking of a networked rigidbody item and broadcasts its state to other
 * peers. FixedUpdate runs Tick and SendProxyUpdate on one physics step out of every
 * _fixedUpdateSkip + 1. Tick advances EntityTime and steps the movement component. SendProxyUpdate
 * sends a non-buffered ProxySync at most once per ProxyTicksPerUpdate ticks while the item moves,
 * or replaces a buffered Rest message once it is at rest. The update rate itself goes out as a
 * buffered CUR RPC.
 */
using uLink;
using UnityEngine;

public class NetworkEntityManagerWorldItemServer : NetworkEntityManagerBase
{
    private NetMovementRigidBodyServer _movement;
    private int _proxyLastUpdateTime;

    private int _fixedUpdateSkipsLeft;
    private int _fixedUpdateSkip;

    public int ProxyTicksPerUpdate = 3;
    /// <summary>
    /// Starts at 1 while ProxyTicksPerUpdate defaults to 3; NetworkStart calls
    /// ChangeProxyUpdateRate, which brings the two in line.
    /// </summary>
    private int _proxyTicksPerUpdateLast = 1;

    public void Awake()
    {
        _movement = gameObject.GetOrAddComponent<NetMovementRigidBodyServer>();
        // Runs one tick about every 0.05 s; with a fixedDeltaTime of 0.02, 2.5 rounds to 2 steps, so 1
        // is skipped between ticks.
        _fixedUpdateSkip = Mathf.RoundToInt(0.05f / Time.fixedDeltaTime) - 1;
    }

    protected override void NetworkStart()
    {
        base.NetworkStart();
        ChangeProxyUpdateRate();
        _proxyLastUpdateTime = 0;
    }
    
    private void ChangeProxyUpdateRate()
    {
        // The previous buffered CUR is removed before the new one is sent, so only the latest rate
        // stays buffered.
        RemoveRPCsByName("CUR");
        RPC("CUR", RPCMode.AllBuffered, ProxyTicksPerUpdate);
        _proxyTicksPerUpdateLast = ProxyTicksPerUpdate;
    }

    public void FixedUpdate()
    {
        // The counter starts at 0, so the first physics step ticks; with _fixedUpdateSkip of 1 the
        // pattern is tick, skip, tick, skip.
        if (_fixedUpdateSkipsLeft <= 0)
        {
            Tick();
            SendProxyUpdate();
            _fixedUpdateSkipsLeft = _fixedUpdateSkip;
        }
        else
        {
            --_fixedUpdateSkipsLeft;
        }
    }

    public override void Tick()
    {
        // If we changed the amount of ticks between updates, flush the buffer.
        if (ProxyTicksPerUpdate != _proxyTicksPerUpdateLast)
        {
            ChangeProxyUpdateRate();
        }
        // load the time in once if it hasn't been loaded yet
        if (EntityTime == -1)
        {
            EntityTime = GameManager.GetSceneTime();
            EntityTimeFluid = EntityTime;
        }

        // Matches the real time covered by one tick, as set by the skip count.
        float deltaTime = Time.fixedDeltaTime * Mathf.Max(_fixedUpdateSkip + 1, 1);

        ++EntityTime;
        _movement.Tick(deltaTime);
    }

    void SendProxyUpdate()
    {
        // Example: with ProxyTicksPerUpdate 3 and the last send at tick 10, ticks 11 and 12 return
        // here and tick 13 may send; this early return delays rest messages too.
        if (EntityTime - _proxyLastUpdateTime < ProxyTicksPerUpdate) { return; }
        if (_movement.NeedsProxyUpdate && !_movement.NeedsRestUpdate)
        {
            BitStreamPooled stream = Singleton<HNetworkManager>.Instance.BitStreamPool.GetNonBufferedRPCLease();
            stream.Stream.WriteInt32(EntityTime);
            _movement.WriteProxyUpdate(stream.Stream);

            RPCS("ProxySync", RPCMode.Others, false, stream);
            _proxyLastUpdateTime = EntityTime;
        }

        if (_movement.NeedsRestUpdate)
        {
            BitStreamPooled restStream = Singleton<HNetworkManager>.Instance.BitStreamPool.GetBufferedRPCLease(9887);
            restStream.Stream.WriteInt32(EntityTime);
            _movement.WriteRestUpdate(restStream.Stream);

            // Each rest update replaces the earlier buffered Rest, so only the newest resting
            // state remains buffered.
            RemoveRPCsByName("Rest");

            RPCS("Rest", RPCMode.OthersBuffered, true, restStream);
            // The pooled stream is returned only when the RPC call kept no reference to it.
            if (!restStream.HasReference())
            {
                Singleton<HNetworkManager>.Instance.BitStreamPool.Release(restStream);
            }
        }
    }
}
