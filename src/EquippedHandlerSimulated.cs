/*
 * Runs the equip state machine with real input, both on its own and as the base of the server
 * handler. Think, called per tick, flags an owner update, re-resolves the held item through
 * Notify, applies the hotbar selection and runs the state machine. The held item comes from the
 * heavy slot when it is filled, otherwise from the selected slot. SelectSlot only changes
 * ServerState.SlotNumber; the next Notify performs the actual unequip and equip.
 */
using System;
using UnityEngine;

[SDKScript]
public class EquippedHandlerSimulated : EquippedHandlerBase
{
    public int MinEquippableSlot;
    public int MaxEquippableSlot = 7;
    protected int _currentSlot = -1;
    protected Inventory _storage;
    /// <summary>
    /// Storage slot that takes precedence over the selected hotbar slot whenever it holds an item.
    /// </summary>
    public const int HEAVY_SLOT_INDEX = 16;
    protected NetworkEntityManagerBase _sharedEntityManager;
    protected ItemObject _effectiveEquippedItem;

    public override void Awake()
    {
        base.Awake();
        _sharedEntityManager = GetComponent<NetworkEntityManagerBase>();
        _storage = GetComponent<Inventory>();
        _currentSlot = 0;
    }

    protected override void NetworkStart()
    {
        base.NetworkStart();
        // -1 matches no slot, so the following Notify always re-equips.
        _currentSlot = -1;
        _effectiveEquippedItem = null;

        Notify();
    }

    public Inventory GetStorage()
    {
        return _storage;
    }

    [NonSerialized]
    public bool NeedsOwnerUpdate;

    public void Notify()
    {
        NotifyEquippedItem();
    }

    public void OnDestroy()
    {
        // Unequipping is skipped once the ClassInstancePool singleton no longer exists.
        if (!Singleton<ClassInstancePool>.HasInstance())
        {
            return;
        }
        TryUnEquipItem();
    }

    private void NotifyEquippedItem()
    {
        if (!UsesEquippedItem)
        {
            return;
        }

        // No item is held while override is on or the motor is in water, and an empty stack counts
        // as none. A different item or a changed slot unequips the old item before equipping the
        // new one.
        bool forceNone = RefCache != null && RefCache.Motor != null && RefCache.Motor.State.IsInWater;
        var newItem = _equipOverride || forceNone ? null : _storage.GetSlot(HEAVY_SLOT_INDEX) ?? _storage.GetSlot(ServerState.SlotNumber);

        if (newItem != null && newItem.StackSize == 0)
        {
            newItem = null;
        }

        if (!ReferenceEquals(_effectiveEquippedItem, newItem) || _currentSlot != ServerState.SlotNumber)
        {
            _effectiveEquippedItem = newItem;

            //Unequip old item and equip new item
            TryUnEquipItem();

            _currentSlot = ServerState.SlotNumber;

            if (newItem != null)
            {
                EquipItem(newItem);
            }
        }
    }

    public int GetEquippedSlotNumber()
    {
        return _currentSlot;
    }

    public void Think(float tickSize, ref InputControls input)
    {
        if (!UsesEquippedItem)
        {
            Notify();
            return;
        }
        NeedsOwnerUpdate = true;
        Notify();

        if (!_equipOverride && input.DesiredHotbarSlot != _currentSlot)
        {
            SelectSlot(input.DesiredHotbarSlot);
        }

        if (EquipSession != null)
        {
            // Session mods are suspended only for the duration of this think.
            _sessionModsSuspended = true;
            ExecuteThink(tickSize, input);
            _sessionModsSuspended = false;
        }
    }


    public void SelectSlot(int slotNumber)
    {
        if (ServerState.SlotNumber == slotNumber)
        {
            return;
        }

        // Slots outside MinEquippableSlot..MaxEquippableSlot (0–7 by default) are ignored.
        if (slotNumber < MinEquippableSlot || slotNumber > MaxEquippableSlot)
        {
            return;
        }

        ServerState.SlotNumber = (byte)slotNumber;
    }

    protected override void OnOverrideEquip(bool value, bool weaponOnly)
    {
        if (!value)
        {
            SelectSlot(_currentSlot);
        }
        else
        {
            TryUnEquipItem();
        }
    }


    public bool CanSprint()
    {
        if (EquipSession == null)
        {
            return true;
        }
        if (EquipSession.StateMachine == null)
        {
            return true;
        }
        var state = ((EquipTickedState) EquipSession.StateMachine.currentState);
        return state.CanSprint;
    }
    
    [uLink.RPC]
    public virtual void RPCEquipGear(int itemId, int slotNumber, uLink.NetworkMessageInfo info)
    {
        // Gear changes are accepted only when they come from the server.
        if (info.sender != uLink.NetworkPlayer.server)
        {
            return;
        }
        EquipGear(slotNumber, Singleton<GlobalItemManager>.Instance.GetItem(itemId, true));
    }

    [uLink.RPC]
    public virtual void RPCUnEquipGear(int slotNumber, uLink.NetworkMessageInfo info)
    {
        if (info.sender != uLink.NetworkPlayer.server)
        {
            return;
        }
        UnEquipGear(slotNumber);
    }

    public override void ForceUnEquip(ItemObject itemObject)
    {
        // For the held item, this unequips and clears _effectiveEquippedItem so the next Notify
        // sees a mismatch. For any other item, a warning is logged only if the item is not marked
        // equipped.
        if (EquipSession != null && ReferenceEquals(EquipSession.RootItem, itemObject))
        {
            //effectiveEquippedItem can be set so that the missmatch is detect
            TryUnEquipItem();
            _effectiveEquippedItem = null;
            return;
        }

        if (itemObject.IsEquipped)
        {
            return;
        }
        Debug.LogWarning("Unequip failed");
    }

    public override StorageConfig GetStorageConfig()
    {
        return _storage.StorageConfig;
    }
}
