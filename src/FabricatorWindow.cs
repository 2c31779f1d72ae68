/*
 * Interaction window for a fabricator. OnTargetSet binds every collected ItemSlot to the target's
 * Inventory and keeps its FabricatorMachine. Think pushes the machine's progress into
 * CraftProgress, and Craft starts a client-side craft. OnInteractionEnded drops both references,
 * which stops the progress updates.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class FabricatorWindow : InteractionWindowBase<FabricatorWindow>
{
    public FloatEvent CraftProgress;

    public UnityEvent OnCraftFailed;

    private FabricatorMachine _machine;
    private Inventory _storage;
    private List<ItemSlot> _slots = new List<ItemSlot>();
    
    protected override void InitialiseInternal()
    {
        base.InitialiseInternal();
        // Slots are gathered once here; GetComponentsInChildren without arguments leaves out
        // inactive children.
        _slots.AddRange(gameObject.GetComponentsInChildren<ItemSlot>());
    }
    
    protected override void OnInteractionEnded()
    {
        _machine = null;
        _storage = null;
    }

    public override void Think()
    {
        if (_machine != null && CraftProgress != null)
        {
            CraftProgress.Invoke(_machine.GetProgress());
        }
    }

    public override void OnTargetSet(GameObject target)
    {
        _machine = target.GetComponent<FabricatorMachine>();
        _storage = target.GetComponent<Inventory>();

        for (int i = 0; i < _slots.Count; i++)
        {
            ItemSlot slot = _slots[i];
            slot.SetStorage(_storage);
        }

        _storage.Invalidate(false);
    }

    public void Craft()
    {
        // A false return from BeginCraftingClient raises OnCraftFailed when that event is
        // assigned.
        if(!_machine.BeginCraftingClient() && OnCraftFailed != null)
        {
            OnCraftFailed.Invoke();
        }
    }
}
