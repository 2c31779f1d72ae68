/*
 * Keeps an ordered list of fluid event trigger definitions and a flag for running them client
 * side. Add and SetRunClientSide return the group, so calls can be chained while building it.
 * Initialize passes the call on to each trigger in list order.
 */
using System.Collections.Generic;

[AOTClone(DoCopy = false, PublicOnly = true, RecursiveClone=true)]
[SDKScript]
public class EventTriggerGroup
{
    public EventTriggerGroup()
    {
        Triggers = new List<FluidEventTriggerDefinition>();
    }

    [ParadoxNotion.Design.AllowDerived]
	[ReorderableList]
	public List<FluidEventTriggerDefinition> Triggers;
    public bool RunClientSide;

    /// <summary>
    /// Clones each trigger in turn. RunClientSide is copied, but CurrentlyActive is not, so the new
    /// group starts with none active.
    /// </summary>
    public virtual EventTriggerGroup Clone()
    {
        var target = new EventTriggerGroup();
        target.Triggers.Clear();
        for (int i = 0; i < this.Triggers.Count; i++)
        {
            target.Triggers.Add( this.Triggers[i].TryClone() );
        }
        target.RunClientSide = this.RunClientSide;
        return target;
    }

    public FluidEventTriggerDefinition CurrentlyActive { get; set; }

    public EventTriggerGroup Add(FluidEventTriggerDefinition trigger)
    {
        Triggers.Add(trigger);
        return this;
    }

    public EventTriggerGroup SetRunClientSide()
    {
        RunClientSide = true;
        return this;
    }
    
    public void Initialize()
    {
        for (int i = 0; i < Triggers.Count; i++)
        {
            Triggers[i].Initialize();
        }
    }
}
