/*
 * Binds each ItemSlotProxy under this window to the focused player's Inventory when enabled, then
 * asks that inventory to Invalidate.
 */
using UnityEngine;

[SDKScriptAttribute]
public class CharacterSlotsWindow : HurtMonoBehavior
{
    private ItemSlotProxy[] _slots;
    private Inventory _storage;

    protected void Awake()
    {
        // Slots are found once, and only those on active children at Awake are picked up.
        this._slots = this.GetComponentsInChildren<ItemSlotProxy>();
    }

    protected void OnEnable()
    {
        GameObject focusedPlayer = GameManager.Instance.FocusedPlayer;
        if (focusedPlayer == null)
        {
            return;
        }

        this._storage = focusedPlayer.GetComponent<Inventory>();

        for (int i = 0; i < this._slots.Length; i++)
        {
            _slots[i].Slot.SetStorage(this._storage);
        }

        this._storage.Invalidate(false);
    }
}
