/*
 * Drives a player entity on the server from the owner's input messages. ClientUpdate checks the
 * sender and the claimed tick and reads the input and hints. It then calls Tick until EntityTime
 * reaches the client's tick, and stores the input for later ticks. Tick runs one fixed 0.05 step
 * of movement, camera, equipment, interaction and hitbox history. After each input, and on any
 * frame without one, throttled state goes to the owner and to the other clients.
 */
using System;
using UnityEngine;
using uLink;
using uFrame.IOC;
using Oxide.Core;

public class NetworkEntityManagerPlayerServer : NetworkEntityManagerBase
{
    /// <summary>
    /// Set after ClientUpdate sends state, so the next Update skips a second send; Update then
    /// clears it.
    /// </summary>
    private bool AlreadyUpdated = false;    
    [NonSerialized] 
    public EntityReferenceCache RefCache;    
    private NetMovementServerPlayerOwned _movement;
    private HitboxHistoryManager _hitboxHistoryManager;

    public int ProxyTicksPerUpdate = 3;
    private int _proxyTicksPerUpdateLast = 1;
    public int OwnerTicksPerUpdate = 2;
    
    private readonly BitPacker _packer = new BitPacker();

    private int _proxyLastUpdateTime;
    private int _ownerLastUpdateTime;
    
    private InputControls _input;

    /// <summary>
    /// Returns the ticknumber of the last time this player sent input
    /// </summary>
    private int _lastReadTickNumber;

    /// <summary>
    /// Jump state from the last input
    /// </summary>
    private bool _lastTriggerState;

    /// <summary>
    /// Limits the consecutive-jump report to once per NetworkStart.
    /// </summary>
    private bool _hasTriggered;

    public void Awake()
    {
        RefCache = GetComponent<EntityReferenceCache>();
        _movement = GetComponent<NetMovementServerPlayerOwned>();
        _hitboxHistoryManager = GetComponent<HitboxHistoryManager>();

        // The true argument includes inactive children, so every hitbox resolves to this player's
        // network view and stats.
        var idents = gameObject.GetComponentsInChildren<HitboxIdentifier>(true);
        foreach (var hi in idents)
        {
            hi.NetworkView = networkView;
            hi.Stats = GetComponent<EntityStats>();
        }
    }

    protected override void NetworkStart()
    {
        AlreadyUpdated = false;
        base.NetworkStart();

        ChangeProxyUpdateRate();

        _proxyLastUpdateTime = 0;
        _ownerLastUpdateTime = 0;

        // Starting at -5 means a first input counts as consecutive only if its tick is -4.
        _lastReadTickNumber = -5;
        _lastTriggerState = false;
        _hasTriggered = false;
    }

    private void ChangeProxyUpdateRate()
    {
        // Sends the rate to everyone except proxies and records it, so Tick sends it again only
        // after ProxyTicksPerUpdate changes.
        RPC("CUR", uLink.RPCMode.OthersExceptProxies, ProxyTicksPerUpdate);
        _proxyTicksPerUpdateLast = ProxyTicksPerUpdate;
        RefCache.EquipHandlerServer.ProxyTicksPerUpdate = ProxyTicksPerUpdate;
    }

    public void Update()
    {
        if (!AlreadyUpdated)
            SendStateSyncs();

        // After more than 20 ticks without input, movement and action flags are cleared and one
        // tick runs per frame. Example: at scene time 500 and EntityTime 479 it ticks. Other input
        // fields keep their last values.
        if (EntityTime < GameManager.GetSceneTime() - 20)
        {
            _input.Forward = false;
            _input.Backward = false;
            _input.StrafeRight = false;
            _input.StrafeLeft = false;
            _input.Primary = false;
            _input.Secondary = false;
            _input.Jump = false;
            _input.Use = false;

            RefCache.Motor.InputControls = _input;

            Tick();
        }

        AlreadyUpdated = false;
    }

    void SendStateSyncs()
    {
		SendOwnerUpdate();
		SendProxyUpdate();
	}

    public override void NetworkUpdate(double amount) { }

    public override void Tick()
    {
        if (ProxyTicksPerUpdate != _proxyTicksPerUpdateLast)
            ChangeProxyUpdateRate();

        // -1 marks an unset clock, which then starts from the scene time.
        if (EntityTime == -1)
        {
            EntityTime = GameManager.GetSceneTime();
            EntityTimeFluid = EntityTime;
        }
        
        float deltaTime = 0.05f;
        EntityTime++;
        
        _movement.Tick(deltaTime);
        RefCache.PlayerCamera.UpdateCameraTickServer();
        RefCache.EquipHandlerServer.Think(deltaTime, ref _input);
        RefCache.InteractServer.Think(ref _input);
        
        // Written after the step, so each tick's history holds hitbox positions after that tick's
        // movement.
        _hitboxHistoryManager.WriteHistory(EntityTime);
        RefCache.AttackConfiguration.EndFrame();

        SimulateChildren(deltaTime);
    }

    void SendProxyUpdate()
    {
        // Sends at most once every ProxyTicksPerUpdate ticks unless equipment needs an update.
        // Example: with 3 and a last send at 100, tick 102 waits.
        if (EntityTime - _proxyLastUpdateTime < ProxyTicksPerUpdate && !RefCache.EquipHandlerServer.NeedsProxyUpdate)
            return;

        // The timestamp moves forward even when the check below finds nothing to send.
        _proxyLastUpdateTime = EntityTime;
        RefCache.EquipHandlerServer.NextUpdateStartTick = EntityTime;

        if (!_movement.NeedsProxyUpdate && !RefCache.EquipHandlerServer.NeedsProxyUpdate && !_movement.NeedsTimeUpdate)
            return;

        _movement.NeedsTimeUpdate = false;

        var stream = HNetworkManager.Instance.BitStreamPool.GetNonBufferedRPCLease();
        {
            // Layout is the tick, two flag bits, then the movement and equipment sections in that
            // order; readers must follow the same order.
            stream.Stream.WriteInt32(EntityTime);
            _packer.Reset();
            _packer.WriteBit(_movement.NeedsProxyUpdate);
            _packer.WriteBit(RefCache.EquipHandlerServer.NeedsProxyUpdate);
            _packer.WriteToStream(stream.Stream);

            if (_movement.NeedsProxyUpdate)
                _movement.WriteProxyUpdate(stream.Stream);
            
            if (RefCache.EquipHandlerServer.NeedsProxyUpdate)
                RefCache.EquipHandlerServer.WriteProxyUpdate(stream.Stream);
        }
        RPCS("ProxySync", uLink.RPCMode.OthersExceptOwner, false, stream);
    }

    void SendOwnerUpdate()
    {
		if(EntityTime - _ownerLastUpdateTime < OwnerTicksPerUpdate)
			return;

		// Equipment changes alone don't trigger an owner send, though their flag and section go
		// out with one.
		if(!_movement.NeedsOwnerUpdate && !RefCache.Stats.NeedsOwnerUpdate)
			return;

        var stream = HNetworkManager.Instance.BitStreamPool.GetNonBufferedRPCLease();
        {
            stream.Stream.WriteInt32(EntityTime);
            _packer.Reset();
            _packer.WriteBit(_movement.NeedsOwnerUpdate);
            _packer.WriteBit(RefCache.Stats.NeedsOwnerUpdate);

            _packer.WriteBit(RefCache.EquipHandlerServer.NeedsOwnerUpdate);
            _movement.WriteOwnerFlags(_packer);
            _packer.WriteToStream(stream.Stream);

            if(_movement.NeedsOwnerUpdate)
                _movement.WriteOwnerUpdate(stream.Stream);

            if(RefCache.Stats.NeedsOwnerUpdate)
                RefCache.Stats.WriteOwnerUpdate(stream.Stream, false);

            if(RefCache.EquipHandlerServer.NeedsOwnerUpdate)
                RefCache.EquipHandlerServer.WriteOwnerUpdate(stream.Stream);
        }
        RPCS("OwnerSync", uLink.RPCMode.Owner, false, stream);

        // Updated only after a send, unlike the proxy timestamp.
        _ownerLastUpdateTime = EntityTime;
	}

    [uLink.RPC]
    public void ClientUpdate(uLink.BitStream stream, uLink.NetworkMessageInfo info)
    {
        // Make sure this call is coming from the owner and not a cheater..
        if (info.sender != networkView.owner)
            return;

        // Read entity time.  Make sure they aren't trying to mess with the clock of the game.. 
        int entityTime = stream.ReadInt32();

        // Accepts ticks within 20 of scene time, for example 980 to 1020 at 1000. Otherwise the
        // owner is told to reset its clock and the input is dropped.
        if (entityTime > GameManager.GetSceneTime() + (20)
            || entityTime < GameManager.GetSceneTime() - (20))
        {
            RPC("ResetClock", uLink.RPCMode.Owner, GameManager.GetSceneTime());
            return;
        }

        InputControls controls = new InputControls();
        InputControls.ReadFromStream(stream, ref controls);

        // Reports once when jump is held on this tick and on the tick just before it.
        if (!_hasTriggered && entityTime == _lastReadTickNumber + 1 && controls.Jump && _lastTriggerState)
        {
            var identity = this.RefCache.PlayerStatManager.AttachedIdentity;
            Singleton<SlackPoster>.Instance.Post("BHop Anomaly: (" + this.RefCache.PlayerStatManager.AttachedIdentity.SteamId + ")  " + identity.Name);
            _hasTriggered = true;
        }

        _lastTriggerState = controls.Jump;
        _lastReadTickNumber = entityTime;

        bool doTick = false;

        // Read before the optional vehicle byte, because the stream is read in order.
        SingletonSlowUpdater<AntilagHintManager>.Instance.ReadEventHints(this, stream, entityTime);

        // read event deets..
        if (stream.bytesRemaining > 0 && RefCache.Motor.InsideVehicle != null)
        {
            byte deltaRealTime = stream.ReadByte();

            // The byte is an offset biased by 126. At tick 1000, a byte of 130 gives 1004 and a
            // byte of 0 gives 874.
            int simuTime = deltaRealTime - 126 + entityTime;

            RefCache.Motor.InsideVehicle.SetChildSimulateTime(simuTime);
        }


        // Catch-up ticks run with the previous input, since the new input is stored only
        // afterwards. A tick at or behind EntityTime runs none.
        while (EntityTime < entityTime)
        {
            Tick();
            doTick = true;
        }

        // Update the motor
        _movement.UpdateInput(doTick, ref controls);
        _input = controls;

        // notify oxide..
        Interface.CallHook("IOnPlayerInput", info.sender, controls);
        
        SendStateSyncs();
        // Stops this frame's Update from sending again.
        AlreadyUpdated = true;
    }
}
