/*
 * Binds every child ItemSlotProxy's slot to a machine's storage, clears them, or refreshes them.
 * The proxy list is gathered once, in Awake or in the first SetTarget, whichever comes first.
 */
using System.Collections.Generic;
using UnityEngine;

[SDKScript]
public class SimpleUIStorage : MonoBehaviour, IMachineUIComponent<IMachine>
{
    private List<ItemSlotProxy> _itemSlots;

    public void Awake()
    {
        if (_itemSlots == null)
            _itemSlots = new List<ItemSlotProxy>(GetComponentsInChildren<ItemSlotProxy>());
    }

    public void SetTarget(IMachine target)
    {
        if (_itemSlots == null)
            _itemSlots = new List<ItemSlotProxy>(GetComponentsInChildren<ItemSlotProxy>());

        var storage = target.Storage;
        for (int i = 0; i < _itemSlots.Count; i++)
        {
            // Reading Slot makes the proxy create its slot if it hasn't done so yet.
            _itemSlots[i].Slot.SetStorage(storage);
        }
    }

    public void Clear()
    {
        for (int i = 0; i < _itemSlots.Count; i++)
        {
            _itemSlots[i].Slot.SetStorage(null);
        }
    }

    public void Invalidated()
    {
        for (int i = 0; i < _itemSlots.Count; i++)
        {
            _itemSlots[i].Slot.Refresh(true);
        }
    }
}
