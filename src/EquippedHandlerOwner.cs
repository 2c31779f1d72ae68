/*
 * Owner-side equip handler for the locally controlled entity. Each Tick retries pending
 * initialisations, re-requests the server blackboard when it is missing, simulates, and then
 * records the server-owned and rewind-dependent states in 200-entry history buffers keyed by
 * entity time. ReadOwnerUpdate compares a server correction with the recorded state for the same
 * tick. On a mismatch it overwrites that entry, rewinds through the network manager, applies the
 * state to the state machine and replays forward to the current time. UpdateToTick reads the same
 * histories to drive animation, recoil and inaccuracy, interpolating between the two ticks around
 * a fractional entity time.
 */
using System.Collections.Generic;
using UnityEngine;
using uLink;

[SDKScript]
public class EquippedHandlerOwner : EquippedHandlerSimulated
{
    public LocalDevice ItemInspectionDevice;

    /// <summary>
    /// Measured in SessionAge steps: with a request at age 10, Tick asks again at age 15 if the
    /// blackboard is still not initialised.
    /// </summary>
    const int BLACKBOARD_REQUEST_TIMEOUT = 5;

    private readonly HistoryBufferSeq<EquiptmentServerOwnedState> _serverOwnedHistory;
    private readonly HistoryBufferSeq<EquiptmentRewindDependantState> _rewindDependantHistory;

    /// <summary>
    /// in the event that there are no updates for a tick we still need to keep track of prior data
    /// </summary>
    private int _currentSourceTick;
    /// <summary>
    /// Value -1 means the animation source has not been seeded from history yet; Awake sets it.
    /// </summary>
    private int _currentSourceAnimState;
    private int _currentSourceAnimLoop;
    private float _currentSourceNormalizedTime;

    public readonly Queue<EventOutputRecord> _eventOutputQueue = new Queue<EventOutputRecord>();

    private NetworkEntityManagerPlayerOwner _networkManagerOwner;

    public EquippedHandlerOwner()
    {
        _serverOwnedHistory = new HistoryBufferSeq<EquiptmentServerOwnedState>(200);
        _rewindDependantHistory = new HistoryBufferSeq<EquiptmentRewindDependantState>(200);
    }

    public override void Awake ()
    {
        base.Awake();

        _networkManagerOwner = GetComponent<NetworkEntityManagerPlayerOwner>();

        _currentSourceAnimState = -1;
        _currentSourceNormalizedTime = 0;
        _currentSourceAnimLoop = 0;
    }

    public override void OnNetInstantiate ()
    {
        base.OnNetInstantiate ();
        // The first LocalDevice whose interface prefab carries an ItemInspectionWindow becomes the
        // inspection device.
        LocalDevice[] devices = GetComponents<LocalDevice>();
        foreach (LocalDevice device in devices)
        {
            ItemInspectionWindow window = device.InterfacePrefab.GetComponent<ItemInspectionWindow>();
            if (window != null)
            {
                ItemInspectionDevice = device;
                break;
            }
        }
        if (ItemInspectionDevice == null)
        {
            Debug.LogError("Failed to initialize item inspection device");
        }
    }

    /// <summary>
    /// With a client source, TryFinishEquipItem also requires CanEquip to pass.
    /// </summary>
    protected override EEventExecutionSource GetExecutionSource()
    {
        return EEventExecutionSource.StandardTickClient;
    }

    /// <param name="EntityTimeFluid"></param>
    public void UpdateToTick(double EntityTimeFluid)
    {
        //If we don't have an active session make sure we're not using active settings
        if (EquipSession == null)
        {
            RefCache.RenderManager.AnimationInputs.SetEquipState(0, 0, .1f);
            return;
        }


        //Use the floor entity time as the primary source

        int sourceIdx = Mathf.Max(0, (int)EntityTimeFluid);
        // The integer part selects the source tick and the next tick is the destination. For
        // example, 12.25 gives source 12, destination 13 and a blend factor of 0.25.
        float sourceDelta = (float)(EntityTimeFluid - sourceIdx);
        int destIdx = sourceIdx+1;

        int animTime = sourceIdx;
        var rewindState = _rewindDependantHistory.GetTime(animTime, true);

        //Initial setting
        if (_currentSourceAnimState == -1)
        {
            var serverOwnedState = _serverOwnedHistory.GetTime(animTime, true);
            if(serverOwnedState == null || rewindState == null)
            {
                return;
            }

            _currentSourceTick = animTime;
            _currentSourceAnimState = serverOwnedState.AnimationState;
            _currentSourceAnimLoop = serverOwnedState.AnimLoop;
            _currentSourceNormalizedTime = serverOwnedState.AnimationNormalizedTime;
        }

        var serverDestOwnedState = _serverOwnedHistory.GetTime(destIdx, true);
        var rewindDestState = _rewindDependantHistory.GetTime(destIdx, true);
        float transTime = 0.1f;

        // Runs once each time the fluid time enters a new whole tick. If the destination tick has
        // a different animation or loop, playback restarts from that tick's start time with its
        // transition time. Otherwise the source values are refreshed from the source tick.
        if (_currentSourceTick < animTime)
        {
            var serverSourceOwnedState = _serverOwnedHistory.GetTime(animTime, true);
            if(serverSourceOwnedState == null || serverDestOwnedState == null || rewindDestState == null)
            {
                return;
            }

            if (_currentSourceAnimLoop != serverDestOwnedState.AnimLoop ||  _currentSourceAnimState != serverDestOwnedState.AnimationState)
            {
                if (serverDestOwnedState.AnimationState != 0)
                {
                    RefCache.RenderManager.AnimationInputs.SetAnimationSpeed(serverDestOwnedState.AnimationState, serverDestOwnedState.AnimationSpeed * 10);
                }
                //If a new animation always lerp from scratch
                RefCache.RenderManager.AnimationInputs.DisjointEquipState();
                _currentSourceNormalizedTime = serverDestOwnedState.AnimationStartNormalizedTime;
                _currentSourceAnimState = serverDestOwnedState.AnimationState;
                _currentSourceAnimLoop = serverDestOwnedState.AnimLoop;
                transTime = serverDestOwnedState.TransitionTime;
            }
            else
            {
                _currentSourceNormalizedTime = serverSourceOwnedState.AnimationNormalizedTime;
                _currentSourceAnimState = serverSourceOwnedState.AnimationState;
                _currentSourceAnimLoop = serverSourceOwnedState.AnimLoop;
            }
            _currentSourceTick = animTime;
        }

        int currentAnimationState = _currentSourceAnimState;

        float normalizedTime = _currentSourceNormalizedTime;
        Vector2 recoil = Vector2.zero;
        float innaccuracy = 0.0f;
        // Without both destination entries, the source normalized time is held and recoil and
        // inaccuracy stay zero.
        if (serverDestOwnedState != null && rewindDestState != null)
        {
            normalizedTime = Mathf.Lerp(_currentSourceNormalizedTime, serverDestOwnedState.AnimationNormalizedTime, sourceDelta);
            recoil = Vector2.Lerp(rewindState.RecoilAmount, rewindDestState.RecoilAmount, sourceDelta);
            innaccuracy = Mathf.Lerp(rewindState.Inaccuracy, rewindDestState.Inaccuracy, sourceDelta);
        }

        RefCache.AttackConfiguration.SetRecoilData(recoil.x, recoil.y, innaccuracy, true);

        RefCache.RenderManager.AnimationInputs.SetEquipState(currentAnimationState, normalizedTime, transTime);
    }

    /// <summary>
    /// The read order must match the writer: a packed slot/state byte, a progress byte, a ushort
    /// storage ammo count, a byte weapon ammo count, a flag, and then the blackboard if the flag is
    /// set.
    /// </summary>
    public void ReadOwnerUpdate(int messageTime, uLink.BitStream stream, uLink.NetworkMessageInfo info)
    {
        byte stateBytes = stream.ReadByte();
        // The low three bits hold the slot and the upper five hold the state; for example, 43
        // gives slot 3 and state 5.
        int correctedSlot = stateBytes % 8;
        byte correctedState = (byte)(stateBytes >> 3);

        // Progress is quantised to 0..1; a byte of 128 reads as about 0.502.
        float correctedProgress = stream.ReadByte() / 255.0f;

        ushort storageAmmoCount = stream.ReadUInt16();
        byte weaponAmmoCount = stream.ReadByte();

        //A rare, but unlikely event, for bad corrections, reread bb just for sanity reasons
        if (stream.ReadBoolean() && messageTime >= _lastWeaponSwitchTime)
        {
            if (EquipSession != null && EquipSession.StateMachine != null)
            {
                try
                {
                    int itemId = EquipSession.RootItem.ItemId;
                    var bbCache = GetBlackboardCache(itemId, false);
                    EquipSession.StateMachine.ReadBoundBlackboardFromStream(stream, bbCache);
                    EquipSession.BlackboardInitialized = true;
                }
                catch (System.Exception e)
                {
                    Debug.LogWarning("Blackboard read failed\n" + e.Message + "\n" + e.StackTrace);
                }
            }
            else
            {
                ReRequestBB();
            }
        }

        var nmRef = NetworkManager;
        int clientEntityTime = nmRef.EntityTime;

        if (EquipSession == null || EquipSession.StateMachine == null)
        {
            return;
        }

        // With the client at 1000, a message for 900 gives -100 and is still corrected, while one
        // for 899 gives -101. That message only sets the slot and moves entity time to the message
        // time.
        int timeError = messageTime - clientEntityTime;
        if (timeError < -100 || timeError < -_serverOwnedHistory.MaxHistory)
        {
            ServerState.SlotNumber = correctedSlot;

            //if hint is too old just set the state and quit
            nmRef.EntityTime = messageTime;
            Debug.LogFormat("State too old {0}", timeError);
            return;
        }

        EquiptmentServerOwnedState authoritativeState = null;
        if (!_serverOwnedHistory.HasTime(messageTime))
        {
            Debug.LogWarning("Server owned history doesn't have time");
            return;
        }
        authoritativeState = _serverOwnedHistory.GetForSave(messageTime).Data;
        if (authoritativeState == null)
        {
            return;
        }
        // Matching values, with progress inside one quantisation step, mean the prediction was
        // right and no replay is needed.
        if (authoritativeState.SlotNumber == correctedSlot &&
            authoritativeState.StateNumber == correctedState &&
            Mathf.Abs(authoritativeState.StateProgress - correctedProgress) < 1/255.0f &&
            authoritativeState.StorageAmmoCount == storageAmmoCount &&
            authoritativeState.WeaponAmmoCount == weaponAmmoCount)
        {
            return;
        }

        if (InstantDebug.IsDebug)
        {
            DebugHelper.Dump("Executing an equip correction: " + timeError, DebugGroup.Equipment, DebugLoggingLevel.High);
        }

        // The history entry is overwritten so the rewind below starts from the server's values for
        // that tick.
        authoritativeState.SlotNumber = correctedSlot;
        authoritativeState.StateNumber = correctedState;
        authoritativeState.StateProgress = correctedProgress;
        authoritativeState.StorageAmmoCount = storageAmmoCount;
        authoritativeState.WeaponAmmoCount = weaponAmmoCount;


        // Marks the replayed ticks as a replay rather than a normal client tick until the source
        // is restored at the end.
        EquipSession.ExecutionSource = EEventExecutionSource.ReplayTickClient;

        _networkManagerOwner.RewindEquiptment(messageTime);

        ServerState.SetValuesFrom(authoritativeState);
        if (EquipSession!=null && EquipSession.StateMachine != null)
        {
            EquipSession.StateMachine.SetStateData(ServerState.StateNumber, ServerState.StateProgress, false);
            EquipSession.StateMachine.OnCorrection();
        }

        // The loop ends only when replay advances EntityTime back to the time read before the
        // correction.
        while (nmRef.EntityTime < clientEntityTime)
        {
            _networkManagerOwner.ReplayEquiptment();
        }

        if (EquipSession != null)
        {
            EquipSession.ExecutionSource = GetExecutionSource();
        }
    }

    /// <summary>
    /// Records SessionAge so the Tick timeout counts from this request.
    /// </summary>
    private void ReRequestBB()
    {
        if (EquipSession == null)
        {
            return;
        }
        EquipSession.LastBBRequest = EquipSession.SessionAge;
        RPC("ReReqBB", uLink.RPCMode.Server);
    }

    /// <summary>
    /// Does nothing if the rewind history has no entry for the time; otherwise it restores both
    /// states from the history buffers.
    /// </summary>
    public void Rewind(int time)
    {
        var rewindState = _rewindDependantHistory.GetTime(time, false);
        if(rewindState == null)
        {
            return;
        }
        RewindState.SetValuesFrom(rewindState);
        var serverOwnedState = _serverOwnedHistory.GetTime(time, false);
        ServerState.SetValuesFrom(serverOwnedState);
    }

    public void SaveRewindState()
    {
        EquiptmentRewindDependantState state = _rewindDependantHistory.GetForSave(NetworkManager.EntityTime).Data;
        state.SetValuesFrom(RewindState);
    }

    public void SaveServerHistory()
    {
        EquiptmentServerOwnedState state = _serverOwnedHistory.GetForSave(NetworkManager.EntityTime).Data;
        state.SetValuesFrom(ServerState);
    }

    /// <summary>
    /// History is saved after Think, so each entity time stores the post-tick state that later
    /// corrections and rewinds compare against.
    /// </summary>
    public void Tick(float tickSize, ref InputControls input)
    {
        CheckPendingInits();

        if (EquipSession != null && !EquipSession.BlackboardInitialized &&
            EquipSession.SessionAge >= EquipSession.LastBBRequest + BLACKBOARD_REQUEST_TIMEOUT)
        {
            ReRequestBB();
        }
        Think(tickSize, ref input);
        SaveServerHistory();
        SaveRewindState();
    }

    /// <summary>
    /// Local calls are ignored on the owner; the override changes only through RPCOverrideEquip.
    /// </summary>
    public override void SetEquipOverride(bool isOverriden, bool weaponOnly = true)
    {
    }

    [RPC]
    public void RPCOverrideEquip(bool isOverriden, bool weaponOnly)
    {
        SetEquipOverrideInternal(isOverriden, weaponOnly);
    }
}
