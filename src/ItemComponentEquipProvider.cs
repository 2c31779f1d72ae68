/*
 * Drives an equipped item's state machine and ties it to the player's motor, camera, animation and
 * first-person view. SetupStateMachine fetches a machine by name into the session and must run
 * before InitEquip, which dereferences session.StateMachine. InitEquip registers the component for
 * simulation, caches blackboard variables and starts the graph. Each tick, PreSimulateEquip writes
 * input and motor amounts into the blackboard, and PostSimulateEquip copies the current ticked
 * state into the session's server-owned state. TeardownEquip undoes the motor, camera, crosshair
 * and first-person settings, and TeardownStatemachine hands the machine back to the manager.
 */
using System;
using UnityEngine;
using uLink;
using Object = UnityEngine.Object;

[Serializable]
public class ItemComponentEquipProvider : ItemComponentBase, IItemComponentPreSimulated, IItemComponentPostSimulated
{
    /// <summary>
    /// Passed to the animation inputs on every non-server source; teardown sets the weapon type
    /// back to 0.
    /// </summary>
    public byte AnimationWeaponType;
    public bool IsSighted = false;
    /// <summary>
    /// Pushed to the motor's SightedSpeed on equip, next to IsSighted.
    /// </summary>
    public float SightedSpeed = 0.5f;
    /// <summary>
    /// Applied to FirstPersonManager only on the client and set back to zero on teardown.
    /// </summary>
    public Vector3 FPSSightOffset;
    public Vector3 FPSSightRotationOffset;
    /// <summary>
    /// When this is null, InitEquip returns before registering or starting anything.
    /// </summary>
    public EquipFSM StateMachineName;
    public CrosshairProfile CrosshairProfile;
    /// <summary>
    /// Assigned to the player camera for every non-default execution source; teardown clears it to
    /// null.
    /// </summary>
    public EquipmentCameraConfiguration CameraConfigOverride;

    public ItemComponentEquipProvider() { }

    /// <summary>
    /// Clone shares the state machine name, crosshair and camera config references, whereas CopyTo
    /// passes those three through TryClone.
    /// </summary>
    public override ItemComponentBase Clone()
    {
        ItemComponentEquipProvider clone = new ItemComponentEquipProvider();
        clone.AnimationWeaponType = this.AnimationWeaponType;
        clone.IsSighted = this.IsSighted;
        clone.FPSSightOffset = this.FPSSightOffset;
        clone.FPSSightRotationOffset = this.FPSSightRotationOffset;
        clone.StateMachineName = this.StateMachineName;
        clone.CrosshairProfile = this.CrosshairProfile;
        clone.CameraConfigOverride = this.CameraConfigOverride;
        clone.SightedSpeed = this.SightedSpeed;
        return clone;
    }

    public void CopyTo(ItemComponentEquipProvider target)
    {
        ItemComponentEquipProvider tg = target as ItemComponentEquipProvider;
        if(tg == null)
        {
            Debug.LogError("Mismatching type in overriden copy method ItemComponentEquipProvider");
            return;
        }
        tg.AnimationWeaponType = this.AnimationWeaponType;
        tg.IsSighted = this.IsSighted;
        tg.FPSSightOffset = this.FPSSightOffset;
        tg.FPSSightRotationOffset = this.FPSSightRotationOffset;
        tg.StateMachineName = this.StateMachineName.TryClone();
        tg.CrosshairProfile = this.CrosshairProfile.TryClone();
        tg.CameraConfigOverride = this.CameraConfigOverride.TryClone();
        tg.SightedSpeed = this.SightedSpeed;
    }

    public override void Reset()
    {
        this.AnimationWeaponType = default(byte);
        this.IsSighted = default(bool);
        this.FPSSightOffset = default(Vector3);
        this.FPSSightRotationOffset = default(Vector3);
        this.StateMachineName = default(EquipFSM);
        this.CrosshairProfile = default(CrosshairProfile);
        this.CameraConfigOverride = default(EquipmentCameraConfiguration);
        this.SightedSpeed = default(float);
    }

    public override void WriteFrequent(BitStream stream)
    {
    }

    public override void ReadFrequent(BitStream stream)
    {
    }

    public override void WriteFull(BitStream stream)
    {
    }

    public override void ReadFull(BitStream stream)
    {
    }

    public bool SetupStateMachine(EquipSession session)
    {
        // Reads the name from the session's equip provider, so the machine chosen follows
        // session.EquipProvider rather than this instance's own field.
        var tmpSM = Singleton<StateMachineManager>.Instance.GetStateMachine(session.EquipProvider.StateMachineName);
        if (tmpSM == null) // This will be hit if there is no state machine, which is perfectly valid!
            return false;
        session.StateMachine = tmpSM;
        session.Blackboard = tmpSM.localBlackboard;
        return true;
    }

    public void TeardownStatemachine(EquipSession session)
    {
        // Nothing is returned when no machine was set or no manager instance exists.
        if (session.StateMachine != null && Singleton<StateMachineManager>.HasInstance())
        {
            Singleton<StateMachineManager>.Instance.ReturnStateMachine(session.StateMachine);
        }
    }

    public override void InitEquip(EquipSession session)
    {
        if (StateMachineName == null)
        {
            return;
        }

        // Post-simulation is registered for every source, while pre-simulation is registered only
        // together with the blackboard variables that PreSimulateEquip writes, so those are cached
        // whenever it runs.
        session.PostSimulatedComponents.Add(this);

        if (session.ExecutionSource == EEventExecutionSource.StandardTickClient && CrosshairProfile != null)
        {
            CrosshairProfile.Activate();
        }

        // The enum's default execution source gets no pre-simulation, blackboard variables or
        // camera override.
        if (session.ExecutionSource != default(EEventExecutionSource))
        {
            session.PreSimulatedComponents.Add(this);
            // Each variable is looked up by name on the machine's local blackboard.
            // PreSimulateEquip writes Input, SightedAmount and SprintAmount every tick, while the
            // other three are only cached here.
            session.InputVariable = session.StateMachine.localBlackboard.GetVariable<InputControls>("Input");
            session.SightedAmountVariable = session.StateMachine.localBlackboard.GetVariable<float>("SightedAmount");
            session.SprintAmountVariable = session.StateMachine.localBlackboard.GetVariable<float>("SprintAmount");
            session.HipfireAccuracyMultiplierVariable = session.StateMachine.localBlackboard.GetVariable<float>("HipfireAccuracyMultiplier");
            session.MovementAccuracyMultiplierVariable = session.StateMachine.localBlackboard.GetVariable<float>("MovementAccuracyMultiplier");
            session.RecoilMultiplierVariable = session.StateMachine.localBlackboard.GetVariable<float>("RecoilMultiplier");
            
            session.Handler.RefCache.PlayerCamera.OverrideConfiguration = CameraConfigOverride;
        }

        // Set before StartGraph so the graph starts with this loop index; PostSimulateEquip later
        // writes LoopIndex back into AnimLoop on non-server sources.
        session.StateMachine.LoopIndex = (byte)(session.ServerOwnedState.AnimLoop + 2/*What a terrible way to do this oh my gosh*/);
        // The motor flags are set for every source, which is why teardown resets HasSightedWeapon
        // unconditionally.
        session.Handler.RefCache.Motor.HasSightedWeapon = IsSighted;
        session.Handler.RefCache.Motor.SightedSpeed = SightedSpeed;
        session.StateMachine.StartGraph(session.Handler, session.StateMachine.localBlackboard);

        // The server skips animation input, and only the client touches the first-person sight
        // offsets.
        if(session.ExecutionSource != EEventExecutionSource.StandardTickServer)
        {
            session.Handler.RefCache.RenderManager.AnimationInputs.SetWeaponType(AnimationWeaponType);
        }
        if(session.ExecutionSource == EEventExecutionSource.StandardTickClient)
        {
            LevelSingleton<FirstPersonManager>.LevelInstance.SightedOffset = FPSSightOffset;
            LevelSingleton<FirstPersonManager>.LevelInstance.SightedRotationOffset = FPSSightRotationOffset;
        }
    }

    public override void TeardownEquip(EquipSession session)
    {
        // Teardown does not return the state machine; that is done separately by
        // TeardownStatemachine.
        if (session.ExecutionSource != EEventExecutionSource.StandardTickServer)
        {
            session.Handler.RefCache.RenderManager.AnimationInputs.SetWeaponType(0);
        }
        
        // Might be dropping an item right before you die, so camera is destroyed
        if (session.Handler.RefCache.PlayerCamera != null)
        {
            session.Handler.RefCache.PlayerCamera.OverrideConfiguration = null;
        }
        
        // Reset for every source, matching InitEquip, which sets it for every source that passes
        // the name check.
        session.Handler.RefCache.Motor.HasSightedWeapon = false;

        if (CrosshairProfile != null && session.ExecutionSource == EEventExecutionSource.StandardTickClient) // Server is triggering this due to despawning weirdly
        {
            CrosshairProfile.DeActivate();
        }

        // Sight offsets are zeroed only on the client, the one source that set them.
        if (session.ExecutionSource == EEventExecutionSource.StandardTickClient)
        {
            LevelSingleton<FirstPersonManager>.LevelInstance.SightedOffset = Vector3.zero;
            LevelSingleton<FirstPersonManager>.LevelInstance.SightedRotationOffset = Vector3.zero;
        }
    }

    /// <summary>
    /// Relies on InitEquip having registered this component for pre-simulation, which is also where
    /// the three variables written here are cached.
    /// </summary>
    public void PreSimulateEquip(float delta, ref InputControls input, EquipSession session)
    {
        session.InputVariable.SetValue(input);
        session.SightedAmountVariable.SetValue(session.Handler.RefCache.Motor.State.SightedAmount);
        session.SprintAmountVariable.SetValue(session.Handler.RefCache.Motor.State.SprintAmount);
    }

    public void PostSimulateEquip(float delta, ref InputControls input, EquipSession session)
    {
        // Expects the machine's current state to be an EquipTickedState.
        EquipTickedState tickedState = (session.StateMachine.currentState as EquipTickedState);

        if (session.ExecutionSource != default(EEventExecutionSource))
        {
            // Compress the time to a byte so it's possible to send
            byte time = (byte)(tickedState.GetNormalizedTime() * 255);
            // Writing the quantized time back keeps the local state at exactly the value the byte
            // encodes; for example, 0.5 becomes byte 127, then 127/255 ≈ 0.498.
            tickedState.SetNormalizedTime(time / 255f);

            session.ServerOwnedState.StateProgress = tickedState.GetNormalizedTime();
            session.ServerOwnedState.StateNumber = (byte)tickedState.StateIndex;
        }
        if (session.ExecutionSource != EEventExecutionSource.StandardTickServer)
        {
            // Animation fields are filled on every non-server source, including the default one.
            session.ServerOwnedState.AnimationState = tickedState.AnimationStateHash;
            session.ServerOwnedState.AnimationSpeed = tickedState.AnimationSpeed;
            session.ServerOwnedState.AnimationNormalizedTime = tickedState.GetAnimationTime();
            session.ServerOwnedState.AnimLoop = session.StateMachine.LoopIndex;
            session.ServerOwnedState.AnimationStartNormalizedTime = tickedState.GetAnimationStartTime();
            session.ServerOwnedState.TransitionTime = tickedState.TransitionTime;
        }
    }
}
