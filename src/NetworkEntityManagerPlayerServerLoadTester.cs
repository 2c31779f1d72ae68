/*
 * Drives a server-side player entity from generated input instead of client messages. NetworkStart
 * resets the clock to 0, sends a name and picks a random customisation. Each NetworkUpdate then
 * builds Perlin-noise input, runs exactly one Tick and sends a throttled proxy update. Tick runs
 * movement, camera, equipment, interaction and hitbox history at a fixed 0.05 step.
 */
using System;
using UnityEngine;
using uLink;
using uFrame.IOC;

public class NetworkEntityManagerPlayerServerLoadTester : NetworkEntityManagerBase
{
    private bool AlreadyUpdated = false;    
    private NetMovementServerPlayerOwned _movement;
    private EquippedHandlerServer _equip;
    private WorldItemInteractServer _interact;
    private HitboxHistoryManager _hitboxHistoryManager;

    public int ProxyTicksPerUpdate = 3;
    private int _proxyTicksPerUpdateLast = 1;
    public int OwnerTicksPerUpdate = 2;
    private BitPacker _packer = new BitPacker();

    private int _proxyLastUpdateTime;
    private InputControls _input;

    [NonSerialized] 
    public EntityReferenceCache RefCache;

    public bool Moving = true;

    private PlayerCustomisationManager _customisationManager;
    public void Awake()
    {
        _movement = GetComponent<NetMovementServerPlayerOwned>();
        _equip = GetComponent<EquippedHandlerServer>();
        _hitboxHistoryManager = GetComponent<HitboxHistoryManager>();

        _interact = GetComponent<WorldItemInteractServer>();
        RefCache = GetComponent<EntityReferenceCache>();
        _customisationManager = GetComponent<PlayerCustomisationManager>();
        // The true argument also covers inactive children, so every hitbox points at this entity's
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
        // The clock starts at 0 here instead of at scene time.
        EntityTime = 0;

        // Sends a fixed display name to clients other than proxies.
        this.RPC("UpdateName", uLink.RPCMode.OthersExceptProxies, "Dingo");


        // Customisation
        var customisation = Singleton<RuntimeAssetManager>.Instance.RefList.PlayerCustomisationConfig;

        // With no configs the default look stays. Range's int upper bound is exclusive, so the
        // picks stay inside the arrays.
        if (customisation == null || customisation.Configs.Length <= 0)
            return;

        var rand = UnityEngine.Random.Range(0, customisation.Configs.Length);
        var myConfig = customisation.Configs[rand];

        // These ranges start at -1, so -1 is a possible beard or hair index.
        var facial = UnityEngine.Random.Range(-1, myConfig.FacialOptions.Length);
        var hair = UnityEngine.Random.Range(-1, myConfig.HairOptions.Length);
        
        this._customisationManager.RPCSyncCustomisation(new PlayerMeshSetup()
        {
            BaseMeshIndex = rand,
            BeardIndex = facial,
            HairIndex = hair,
        });

    }

    private void ChangeProxyUpdateRate()
    {
        // Tick sends this again whenever ProxyTicksPerUpdate differs from the last value sent.
        RPC("CUR", uLink.RPCMode.OthersExceptProxies, ProxyTicksPerUpdate);
        _proxyTicksPerUpdateLast = ProxyTicksPerUpdate;
    }

    public void Update()
    {
        if (!AlreadyUpdated)
            SendStateSyncs();

        // Cleared each frame so sending resumes from Update when no NetworkUpdate set it.
        AlreadyUpdated = false;
    }

    void SendStateSyncs()
    {
		SendProxyUpdate();
	}

    public override void NetworkUpdate(double amount)
    {
        if (EntityTime == -1)
        {
            EntityTime = GameManager.GetSceneTime();
            EntityTimeFluid = EntityTime;

        }

        // One past the current tick, so the loop below runs Tick exactly once.
        int entityTime = EntityTime + 1;
        InputControls controls = new InputControls();

        // Shifting by view id times 10 gives each tester its own noise sequence.
        var offset = EntityTime + networkView.viewID.Id * 10;

        if(Moving)
        {
            controls.Forward = true;
            controls.SprintTrigger = true;

            // The thresholds set how often each action fires: above 0.99 is rare, and Primary at
            // 0.8 fires far more often.
            controls.StrafeLeft = Mathf.PerlinNoise(offset / 40.0f, 0) > 0.99f;
            controls.StrafeRight = Mathf.PerlinNoise(offset / 100.0f, 0) > 0.99f;
            controls.Jump = Mathf.PerlinNoise(offset / 10.0f, 0) > 0.99f;
			controls.Primary = Mathf.PerlinNoise(offset / 8.0f, 0) > 0.8f;
            controls.Reload = Mathf.PerlinNoise(offset / 3.0f, 0) > 0.9f;

            // Ticks 0 to 100 of each 200 face back, and ticks 101 to 199 face forward.
            controls.DirectionVector = ((EntityTime % 200) <= 100) ? Vector3.back : Vector3.forward;
        }
        else
        {
            controls.Forward = false;
            controls.Backward = false;
            controls.StrafeLeft = false;
            controls.StrafeRight = false;
            controls.Jump = false;
            controls.Primary = false;
            controls.Reload = false;
            
            controls.DirectionVector = Vector3.forward;
        }

        bool doTick = false;
        
        while (EntityTime < entityTime)
        {
            Tick();
            doTick = true;
        }

        // Update the motor
        _movement.UpdateInput(doTick, ref controls);
        
        // Saved after the tick, so the next Tick's equipment and interaction steps use this input.
        _input = controls;

        SendStateSyncs();
        // Stops this frame's Update from sending a second proxy update.
        AlreadyUpdated = true;
    }

    public override void Tick()
    {
        if (ProxyTicksPerUpdate != _proxyTicksPerUpdateLast)
            ChangeProxyUpdateRate();

        float deltaTime = 0.05f;
        EntityTime++;

        _movement.Tick(deltaTime);
        RefCache.PlayerCamera.UpdateCameraTickServer();
        _equip.Think(deltaTime, ref _input);
        _interact.Think(ref _input);

        _hitboxHistoryManager.WriteHistory(EntityTime);
    }

    void SendProxyUpdate()
    {
        // Equipment changes don't bypass this interval here.
        if (EntityTime - _proxyLastUpdateTime < ProxyTicksPerUpdate)
            return;

        _proxyLastUpdateTime = EntityTime;
        _equip.NextUpdateStartTick = EntityTime;

        if (!_movement.NeedsProxyUpdate && !_equip.NeedsProxyUpdate && !_movement.NeedsTimeUpdate)
            return;

        _movement.NeedsTimeUpdate = false;

        var stream = HNetworkManager.Instance.BitStreamPool.GetNonBufferedRPCLease();
        {
            // Layout is the tick, flag bits for movement and equipment, then their sections in
            // that order.
            stream.Stream.WriteInt32(EntityTime);
            _packer.Reset();
            _packer.WriteBit(_movement.NeedsProxyUpdate);
            _packer.WriteBit(_equip.NeedsProxyUpdate);
            _packer.WriteToStream(stream.Stream);

            if (_movement.NeedsProxyUpdate)
                _movement.WriteProxyUpdate(stream.Stream);

            if (_equip.NeedsProxyUpdate)
                _equip.WriteProxyUpdate(stream.Stream);
        }
        RPCS("ProxySync", uLink.RPCMode.OthersExceptOwner, false, stream);
    }

}
