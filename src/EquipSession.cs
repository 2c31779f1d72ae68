/*
 * Holds the working state of one equipped item: server-owned and rewind state, its state machine
 * and blackboard, the components to run before and after simulation, and cached blackboard
 * variables for input, aim, sprint, ammo, recoil and accuracy. Reset runs the base reset first,
 * then sets every field it touches back to null, zero, false or its default enum value.
 */
using NodeCanvas.Framework;
using NodeCanvas.Framework.Internal;
using System.Collections.Generic;

[SDKScript]
public class EquipSession : SessionBase
{
    public EquiptmentServerOwnedState ServerOwnedState;
    public EquiptmentRewindDependantState RewindState;
    public EquipFSM StateMachine;
    public BlackboardSource Blackboard;

    /// <summary>
    /// These lists are readonly, so Reset empties them in place rather than replacing them, and any
    /// code holding a reference to them sees the cleared list.
    /// </summary>
    public readonly List<IItemComponentPreSimulated> PreSimulatedComponents = new List<IItemComponentPreSimulated>();
    public readonly List<IItemComponentPostSimulated> PostSimulatedComponents = new List<IItemComponentPostSimulated>();

    public ItemComponentEquipProvider EquipProvider;

    public Variable<InputControls> InputVariable;
    public Variable<float> SightedAmountVariable;
    public Variable<float> SprintAmountVariable;
    public Variable<int> WeaponAmmoCountVariable;
    public Variable<int> StorageAmmoCountVariable;
    public Variable<float> RecoilMultiplierVariable;
    public Variable<float> MovementAccuracyMultiplierVariable;
    public Variable<float> HipfireAccuracyMultiplierVariable;

    public int RecoilResetTimer;

    public float EntityTime;

    public ItemComponentAmmoStorage AmmoStorage;

    /// <summary>
    /// Reset sets this false at the same time as it nulls Blackboard and every cached Variable
    /// field, so the flag is never left true after the blackboard is dropped.
    /// </summary>
    public bool BlackboardInitialized = false;

    public int SessionAge;

    public int LastBBRequest;

    public override void Reset()
    {
        // The base reset runs first, and the lines after it set ExecutionSource and State again,
        // so the values assigned here are the final ones.
        base.Reset();

        PreSimulatedComponents.Clear();
        PostSimulatedComponents.Clear();

        ExecutionSource = EEventExecutionSource.StandardTickProxy;
        ServerOwnedState = null;
        EquipProvider = null;

        Blackboard = null;
        StateMachine = null;
        AmmoStorage = null;

        RecoilResetTimer = 0;
        EntityTime = 0;

        InputVariable = null;
        SightedAmountVariable = null;
        SprintAmountVariable = null;
        WeaponAmmoCountVariable = null;
        StorageAmmoCountVariable = null;
        RecoilMultiplierVariable = null;
        MovementAccuracyMultiplierVariable = null;
        HipfireAccuracyMultiplierVariable = null;

        State = EEquipSessionState.None;

        BlackboardInitialized = false;

        SessionAge = 0;
        LastBBRequest = 0;
    }
}
