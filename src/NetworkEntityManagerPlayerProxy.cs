/*
 * Keeps a remote player's proxy on a smoothed clock that trails the server. Each ProxySync sets a
 * target tick a little behind the server tick it carries and passes movement and equipment data
 * on. Update then advances EntityTimeFluid every frame, pulling it toward that target, runs whole
 * ticks up to it and smooths movement and equipment to the fractional time. CUR sets how many
 * ticks each server update spans, which widens the trailing margin.
 */
using UnityEngine;

public class NetworkEntityManagerPlayerProxy : NetworkEntityManagerBase
{
    private NetMovementProxy _movement;
    private EquippedHandlerProxy _equip;

    private double _lastFrameNetworkTime;

    private double _desiredTick = 0;

    public int TicksPerUpdate = 0;

    private readonly BitPacker _bitPacker;
    private float _tickPredict = 0;

    public float PredictionAmount = 0.02f;
    public double MaxFluctuationShift = 0.15;

    public NetworkEntityManagerPlayerProxy()
        : base()
    {
        _bitPacker = new BitPacker();
    }

    public void Awake()
    {
        _movement = GetComponent<NetMovementProxy>();
        _equip = GetComponent<EquippedHandlerProxy>();
        float timeStep = NetworkConstants.FIXED_TIMESTEP;
        // Converts the prediction margin from seconds to ticks; with a 0.05 s step, 0.02 becomes
        // 0.4 ticks.
        _tickPredict = PredictionAmount / timeStep;
    }

    protected override void NetworkStart()
    {
        base.NetworkStart();

        // THIS IS GARBAGE. 
        TicksPerUpdate = 1;

        if( networkView.owner != uLink.NetworkPlayer.server )
        {
            networkView.owner.SetLocalData( gameObject );
        }
        _lastFrameNetworkTime = uLink.NetworkTime.serverTime;
        EntityTimeFluid = EntityTime;
        _desiredTick = 0;
    }

    protected override void OnNetDestroy()
    {
        transform.position = Vector3.zero;
    }

    public override void Tick()
    {
        EntityTime++;
    }

    public override void NetworkUpdate( double amount )
    {
    }

    public void Update()
    {
        // EntityTime stays -1 from the base NetworkStart until the first ProxySync seeds it, so
        // nothing runs before then.
        if( EntityTime < 0 )
        {
            return;
        }
        // Update the time regardless of sim state
        RefreshCurrentTick();
        int expectedTime = (int)EntityTimeFluid;
        // A gap of more than 20 ticks is jumped at once without running the skipped ticks; smaller
        // gaps are ticked one by one, e.g. fluid 105.7 against EntityTime 103 runs two ticks.
        if( expectedTime - EntityTime > 20)
        {
            SkipForwardTime( expectedTime );
        }
        // Run a tick if desired. EntityTime is now
        while( expectedTime > EntityTime )
        {
            Tick();
        }
        // Apply smoothing
        _movement.UpdateToTick( EntityTimeFluid );
        _equip.UpdateToTick( EntityTimeFluid );
    }

    private void SkipForwardTime( int toTime )
    {
        EntityTime = toTime;
    }

    private void RefreshCurrentTick()
    {
        double now = uLink.NetworkTime.serverTime;
        double timePassedFluid = ( now - _lastFrameNetworkTime ) * NetworkConstants.TICK_RATE;
        // At most one tick of time is counted per frame, so after a stall the clock does not leap
        // forward.
        if( timePassedFluid > 1 )
        {
            timePassedFluid = 1;
        }
        /* Based on:
            1- How close we are to ideal
            2- How much time has actually passed since last frame
            Slowly shift closer to the desired state
        */
        EntityTimeFluid += timePassedFluid;
        _desiredTick += timePassedFluid;

        _lastFrameNetworkTime = now;
        double delta = ( _desiredTick - EntityTimeFluid );
        if (delta > 60)
        {
            EntityTimeFluid = _desiredTick;
            return;
        }
        // The pull grows with the gap and the time passed, e.g. a gap of 2 ticks over half a tick
        // adds one more tick; a negative gap slows the clock, and gaps above 60 snap straight to
        // the target.
        EntityTimeFluid += ( delta ) * ( timePassedFluid );
    }

    private void RecalculateTargetTime( int time, uLink.NetworkMessageInfo info )
    {
        // Trailing edge of the clock is new time - TicksPerUpdate
        // we want to be at .3 * TicksPerUpdate size, and one full tick ahead of the buffer. 
        _desiredTick = time - ( TicksPerUpdate + _tickPredict );
    }

    public override float GetRenderOffsetTime()
    {
        // Half the trailing margin in seconds: (1 + 0.4) * 0.05 / 2 = 0.035 s with a 0.05 s step.
        return ( ( TicksPerUpdate + _tickPredict ) * NetworkConstants.FIXED_TIMESTEP ) / 2.0f;
    }

    [uLink.RPC]
    public void ProxySync( uLink.BitStream stream, uLink.NetworkMessageInfo info )
    {
        int time = stream.ReadInt32();
        if( EntityTime == -1 )
        {
            EntityTime = time - 1;
            EntityTimeFluid = EntityTime;
        }
        RecalculateTargetTime( time, info );
        _bitPacker.ReadFromStream( stream );

        // Flags are read in a fixed order, movement then equipment, which must match how the
        // sender packs them.
        if( _bitPacker.ReadBit() )
        {
            // Has movement data
            _movement.ReadServerUpdate( time, stream, info );
        }
        
        if( _bitPacker.ReadBit() )
        {
            // Has equipment data
            _equip.ReadProxyUpdate( time, stream, info );
        }
        else
        {
            // Proxy has skipped to a tick 
            _equip.ReadBlankUpdate( time, info );
        }
    }

    [uLink.RPC]
    public void CUR( uLink.BitStream stream, uLink.NetworkMessageInfo info )
    {
        TicksPerUpdate = stream.ReadByte();
        _equip.TicksPerUpdate = TicksPerUpdate;
    }
}
