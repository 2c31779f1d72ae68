using System;
using UnityEngine;

public class NetworkEntityManagerPlayerOwner : NetworkEntityManagerBase
{
    /// <summary>
    /// Input history, one entry per tick, capacity 200; entry N holds the controls used to play
    /// tick N+1.
    /// </summary>
    public readonly HistoryBufferSeq<NetMovementServerPlayerOwned.ClientOwnedState> ClientOwnedHistory = new HistoryBufferSeq<NetMovementServerPlayerOwned.ClientOwnedState>(200);

    private NetMovementClientOwner _movement;

    // Client time sync logic
    private double _lastFrameNetworkTime;
    private double _lastDesiredNetworkTime;
    private double _desiredTick;

    private readonly BitPacker _bitPacker;

    private EquippedHandlerOwner _equip;
    private EntityReferenceCache _refCache;
    
    private int _slowDownWaitTicks = 0;

    /// <summary>
    /// Reset every tick for   ballistics collision regulation (on server i.e. testTick)
    /// </summary>
    [NonSerialized]
    public int BallisticsEventsThisTick = 0;

    public NetworkEntityManagerPlayerOwner()
        : base()
    {
        
        _bitPacker = new BitPacker();
    }

    /// <summary>
    /// Called every frame by owner client
    /// </summary>
    public void Update()
    {

        RefreshCurrentTick();
        
        // Update the equipment data 
        _equip.UpdateToTick(EntityTimeFluid);

        _movement.UpdateToTick(EntityTimeFluid);
    }
    
    protected override void NetworkStart()
    {
        base.NetworkStart();
        _movement = GetComponent<NetMovementClientOwner>();
        _equip = GetComponent<EquippedHandlerOwner>();
        _refCache = GetComponent<EntityReferenceCache>();

        if (networkView.owner != uLink.NetworkPlayer.server)
        {
            networkView.owner.SetLocalData(gameObject);
        }
        _lastFrameNetworkTime = uLink.NetworkTime.serverTime;
        _lastDesiredNetworkTime = uLink.NetworkTime.serverTime;
    }

    /// <summary>
    /// On server, tick up the logic for movement
    /// </summary>
    public override void Tick()
    {
        BallisticsEventsThisTick = 0;
        // Run logic
        float timeStep = NetworkConstants.FIXED_TIMESTEP;
        EntityTime++;
        
        _movement.SaveRewindState();

        // Grab relevant commands from the buffer
        var commands = ClientOwnedHistory.GetTime(EntityTime - 1, false);
        var controls = (commands == null) ? new InputControls() : commands.InputControls;

        // Run logic on each of the supported parts
        _movement.Tick(timeStep, ref controls);
        _refCache.PlayerCamera.UpdateCameraTickServer();
        _equip.Tick(timeStep, ref controls);
        _refCache.InteractClient.Think( ref controls);


        _movement.SaveRewindState();
    }

    /// <summary>
    /// Replay moves movement only, one tick per call, after RewindMovement set the start tick.
    /// </summary>
    public void ReplayMovement()
    {
        float timeStep = NetworkConstants.FIXED_TIMESTEP;
        EntityTime++;

        var commands = ClientOwnedHistory.GetTime(EntityTime - 1, false);
        var controls = (commands == null) ? new InputControls() : commands.InputControls;

        _movement.Tick(timeStep, ref controls);
    }

    public void RewindMovement(int time)
    {
        EntityTime = time;
        _movement.Rewind(time);
    }

    public void ReplayEquiptment()
    {
        float timeStep = NetworkConstants.FIXED_TIMESTEP;
        EntityTime++;

        var commands = ClientOwnedHistory.GetTime(EntityTime - 1, false);
        // Unlike movement replay, equipment skips a tick that has no recorded input, though the
        // time still advances.
        if (commands == null)
        {
            return;
        }
        var controls = commands.InputControls;

        _equip.Tick(timeStep, ref controls);
    }

    public void RewindEquiptment(int time)
    {
        EntityTime = time;
        _equip.Rewind(time);
    }

    /// <summary>
    /// Filling empty input for every skipped tick keeps later history lookups from finding stale
    /// controls.
    /// </summary>
    public override void SkipToTime( int time )
    {
        // No need to simulate any equiptment or movement stuff. Just clients input controls
        int startTime = EntityTime;
        base.SkipToTime( time );
        var blank = new InputControls();
        for (int x = startTime; x <= time; x++)
        {
            ClientOwnedHistory.GetForSave(x).Data.InputControls = blank;
        }
    }

    /// <summary>
    /// On client, update input and send it every tick for the server to handle
    /// </summary>
    public override void NetworkUpdate(double amount)
    {
        // While a slow-down wait is counting, no tick is played or sent, which lets the server
        // catch up.
        if (_slowDownWaitTicks > 0)
        {
            _slowDownWaitTicks--;
            return;
        }
        BitStreamPooled rpcStream = Singleton<HNetworkManager>.Instance.BitStreamPool.GetNonBufferedRPCLease();
        
        // Get client input controls
        var controls = _refCache.InputController.SampleInput();

        // Save rewind state before playing this tick
        _movement.SaveRewindState();
        _equip.SaveRewindState();

        // Input is recorded under the current tick before Tick advances it, which matches the
        // EntityTime - 1 lookup in Tick.
        ClientOwnedHistory.GetForSave(EntityTime).Data.InputControls = controls;

        // Write data to send to the server
        rpcStream.Stream.WriteInt32(EntityTime);
        InputControls.WriteToStream( rpcStream.Stream, ref controls );

        // Event hints are keyed to the tick just played, not the tick after it.
        var tickPlayedBefore = EntityTime;

        Tick();
        SimulateChildren( NetworkConstants.FIXED_TIMESTEP_DOUBLE );

        _refCache.InputController.WriteDirectionClamp(_refCache.Motor.ClampedLookDirectionEuler);
        // Write hints that help events show up on other ends. 
        Singleton<BallisticsManagerBase>.Instance.WriteEventHints( rpcStream.Stream, tickPlayedBefore );

        VehiclePassenger mountedTo = _refCache.Motor.InsideVehicle;
        if (mountedTo != null)
        {

            // The tick offset to the vehicle is clamped to -126..126 and offset by 126 to fit a
            // byte (0..252); for example -3 is sent as 123.
            int tickDiff = mountedTo.GetTimeTick() - EntityTime;

            if (Mathf.Abs(tickDiff) > 126)
            {
                tickDiff = Mathf.Clamp(tickDiff, -126, 126);
            }

            rpcStream.Stream.WriteByte((byte)(tickDiff + 126));
        }

        _refCache.AttackConfiguration.EndFrame();

        RPCS( "ClientUpdate", uLink.RPCMode.Server, false, rpcStream );

        // Recalculate the target time we want to be executing at
        RecalculateTargetTime( EntityTime );
        
        _equip.UpdateToTick(EntityTimeFluid);
    }

    /// <summary>
    /// Moves the fractional clock by real time and eases it toward the desired tick; a jump of more
    /// than 5 ticks, or a gap of more than 20 from EntityTime, snaps it instead.
    /// </summary>
    private void RefreshCurrentTick()
    {
        double now = uLink.NetworkTime.serverTime;
        double timePassed = ( now - _lastFrameNetworkTime ) * NetworkConstants.TICK_RATE;

        // Dont do time shifts after a big delay
        double desiredTime = ( now - _lastDesiredNetworkTime ) * NetworkConstants.TICK_RATE;

        if( timePassed  > 5)
        {
            EntityTimeFluid = _desiredTick;
            _lastFrameNetworkTime = now;
            return;
        }
        if ( Math.Abs(EntityTimeFluid - EntityTime) > 20)
        {
            EntityTimeFluid = _desiredTick;
            return;
        }

        /* Based on:
            1- How close we are to ideal
            2- How close the server is to expecting us from ideal
            3- How much time has actually passed since last frame
            Slowly shift closer to the desired state
        */

        EntityTimeFluid += timePassed;
        _desiredTick += desiredTime;

        _lastFrameNetworkTime = now;
        _lastDesiredNetworkTime = now;

        double delta = ( _desiredTick - EntityTimeFluid );
        if( delta > 60 )
        {
            EntityTimeFluid = _desiredTick;
            return;
        }
        // The correction is delta times the ticks elapsed; for example a delta of 0.5 over 0.2
        // ticks moves the clock 0.1 ticks.
        EntityTimeFluid += ( delta ) * ( timePassed );
    }

    private void RecalculateTargetTime( int time)
    {
        // Aims the fractional clock at 1.7 ticks behind the tick just played, since EntityTime - 2
        // + 0.3 = EntityTime - 1.7.
        _desiredTick = EntityTime - 2 + 0.3;
        _lastDesiredNetworkTime = uLink.NetworkTime.serverTime;
    }

    [uLink.RPC]
    public void OwnerSync( uLink.BitStream stream, uLink.NetworkMessageInfo info)
    {
        // On the first sync, EntityTime is set one behind the server's time, so the next Tick
        // lands on it.
        int time = stream.ReadInt32();
        if( EntityTime == -1 )
        {
            EntityTime = time - 1;
            EntityTimeFluid = EntityTime;
        }
        
        // Getting bit flags
        _bitPacker.ReadFromStream( stream );
        bool hasMovementData = _bitPacker.ReadBit();
        bool hasStatsData = _bitPacker.ReadBit();
        bool hasEquipmentData = _bitPacker.ReadBit();

        // Break on the data, and send to the proper
        // client data receiver component
        if( hasMovementData )
        {
            _movement.ReadOwnerUpdate( time, stream, _bitPacker, info );
        }

        if( hasStatsData )
        {
            _refCache.Stats.ReadOwnerUpdate( stream );
        }

        if( hasEquipmentData )
        {
            _equip.ReadOwnerUpdate( time, stream, info );
        }
    }

    // Time correction: Once in a while, server asks client to readjust time. 
    [uLink.RPC]
    public void CUR( uLink.BitStream stream, uLink.NetworkMessageInfo info )
    {
    }

    [uLink.RPC]
    public void ResetClock(uLink.BitStream stream, uLink.NetworkMessageInfo info)
    {
        int clockMark = stream.ReadInt32();
        // Scene time is reset either way, but the entity clock only moves forward and never
        // rewinds.
        if( clockMark > EntityTime )
        {
            GameManager.ResetSceneTime( clockMark );
            EntityTime = clockMark;
        }
        else
        {
            GameManager.ResetSceneTime( clockMark );
        }
    }
}
