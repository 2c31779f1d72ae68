/// <summary>
/// Shared state for an equip session: the root and effective items, the handler, the execution
/// source, durability and state. Reset clears the handler, durability and root item and restores
/// the default source and state.
/// </summary>
[SDKScript]
public class SessionBase 
{
    public ItemObject RootItem;
    public ItemObject EffectiveItem;

    public EquippedHandlerBase Handler;
    
    public EEventExecutionSource ExecutionSource;

    public ItemComponentDurabilityStorage Durability;
    
    public EEquipSessionState State;

    public virtual void Reset()
    {
        ExecutionSource = EEventExecutionSource.StandardTickProxy;
        Handler = null;
        State = EEquipSessionState.None;
        Durability = null;
        RootItem = null;
    }
}
