/*
 * Base window for a machine of type T: it gathers child UI components for T and for the general
 * IMachine interface, points them all at the target once one is set, and relays the target's
 * Invalidated event to them through Refresh. Ending the interaction unhooks the target and clears
 * every component.
 */
using System;
using System.Collections.Generic;

public abstract class MachineWindow<T> : InteractionWindowBase<MachineWindow<T>> where T : class, IMachine
{
	protected List<IMachineUIComponent<T>> UIComponents = new List<IMachineUIComponent<T>>();
	protected List<IMachineUIComponent<IMachine>> GenericUIComponents = new List<IMachineUIComponent<IMachine>>();
	[NonSerialized]
	public T Target;

	protected override void InitialiseInternal()
	{
		// Components are gathered once at initialisation, so children added later are not
		// included.
		UIComponents = new List<IMachineUIComponent<T>>(gameObject.GetComponentsByInterfaceInChildren<IMachineUIComponent<T>>(true));
		GenericUIComponents = new List<IMachineUIComponent<IMachine>>(gameObject.GetComponentsByInterfaceInChildren<IMachineUIComponent<IMachine>>(true));
	}

	public override void OnTargetSet(UnityEngine.GameObject target)
	{
		Target = GameObjectExtensions.GetComponentByInterface<T>(target);
		if (Target == null)
		{
			UnityEngine.Debug.LogError("Failed to set target for window!", this);
			Close();
			return;
		}

		// From here on, any invalidation raised by the machine refreshes this window.
		Target.Invalidated += Refresh;

		for (int i = 0; i < UIComponents.Count; i++)
		{
			UIComponents[i].SetTarget(Target);
		}

		for (int i = 0; i < GenericUIComponents.Count; i++)
		{
			GenericUIComponents[i].SetTarget(Target);
		}

		Refresh();
	}

	protected override void OnInteractionEnded()
	{
	    if (Target == null)
	    {
	        return;
	    }
		// Assigning null removes every handler on the target's event, not only this window's
		// Refresh.
		Target.Invalidated = null;
		Target = null;
		for (int i = 0; i < UIComponents.Count; i++)
		{
			UIComponents[i].Clear();
		}

		for (int i = 0; i < GenericUIComponents.Count; i++)
		{
			GenericUIComponents[i].Clear();
		}
	}

	public VoidEventHandler Invalidated;

	public void Refresh()
	{
	    if (Target == null)
	    {
	        return;
	    }
		// The window's own listeners run before the child components are invalidated.
		if (Invalidated != null)
		{
			Invalidated();
		}
		for (int i = 0; i < UIComponents.Count; i++)
		{
			UIComponents[i].Invalidated();
		}

		for (int i = 0; i < GenericUIComponents.Count; i++)
		{
			GenericUIComponents[i].Invalidated();
		}
	}

    public void TogglePower()
    {
        // Only valid while a target is set.
        Target.TogglePoweredClient();
    }
}
