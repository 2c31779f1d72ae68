/*
 * Builds a row of hotbar item slots plus one extra heavy slot for the player's Inventory, and
 * highlights whichever one is active. InitPanel must run first: it clears any old slots, reads the
 * player's Inventory and EquippedHandlerOwner, creates the slots from the pooled prefab and forces
 * a first highlight. Each frame, Update reads the equipped slot number again and moves the
 * selection box and the selected background when the number changes. Slots are also destroyed
 * whenever the game manager raises its reset event.
 */
using System.Collections.Generic;
using UnityEngine;

public class Hotbar : Singleton<Hotbar>
{
    /// <summary>
    /// Keyed by display index: 0 to SlotCount - 1 for the ordinary slots and SlotCount for the
    /// heavy slot.
    /// </summary>
    private Dictionary<int, ItemSlot> _slots;

    public Sprite ItemSlotBackground = null;
    public Sprite ItemSlotBackgroundSelected = null;

    public RectTransform SelectionBox = null;

    public int SlotCount = 8;
    private int _selectedSlot;

    private EquippedHandlerOwner _handler;

    public float MouseWheelIncrementSize = 2;
    public Vector3 UpPosition = new Vector3(0, 31, 0);
    public Vector3 DownPosition = new Vector3(0, -35, 0);

    public GameObject ItemSlots = null;

    public UnityEngine.UI.Image DownIndicator = null;

    public Transform HeavySlotTransform = null;
    private BinaryEffectBar _binaryEffectBar = null;

    public RectTransform ItemSlotContainer = null;

    private Inventory _storage;

    public override void Awake()
    {
        base.Awake();
        GameManager.Instance.OnGameReset += ClearSlots;
    }

    public void InitPanel(GameObject player)
    {
        ClearSlots();

        _storage = player.GetComponent<Inventory>();
        _handler = player.GetComponent<EquippedHandlerOwner>();
        ItemSlotBuilder slotBuilder = RuntimeAssetManager.Instance.RefList.UIBuilder.HotbarSlot;
        for (int i = 0; i < SlotCount; i++)
        {
            ItemSlot newSlot = CreateSlot(slotBuilder, i, _storage, "HotbarSlot" + i);
            newSlot.transform.SetParent(ItemSlots.transform);
            _slots[i] = newSlot;
        }

        // The heavy slot is bound to inventory slot 16 but stored under key SlotCount, so with the
        // default of 8 it is the ninth entry.
        ItemSlot heavySlot = CreateSlot(slotBuilder, 16, _storage, "Heavy Slot");
        heavySlot.transform.SetParent(ItemSlots.transform);
        _slots[SlotCount] = heavySlot;
        
        //force an update
        _selectedSlot = -1;
        UpdateSelected();
        _binaryEffectBar = GetComponentInChildren<BinaryEffectBar>();
        if (_binaryEffectBar)
        {
            _binaryEffectBar.Initialise(player);
        }
    }

    private ItemSlot CreateSlot(ItemSlotBuilder slotBuilder, int i, Inventory storage, string slotName)
    {
        GameObject slotGameObject = Singleton<GameObjectPool>.Instance.GetPooledObject(slotBuilder.Prefab);
        slotGameObject.name = slotName;

        ItemSlot newSlot = slotGameObject.GetOrAddComponent<ItemSlot>();
        newSlot.SlotBuilderOverride = slotBuilder;
        newSlot.SetStorage(storage);
        newSlot.SetSlotNumber(i);

        slotGameObject.GetComponent<UnityEngine.UI.Image>().sprite = this.ItemSlotBackground;

        return newSlot;
    }

    private void ClearSlots()
    {
        // The first call only creates the dictionary, so InitPanel can call this before any slot
        // exists.
        if (_slots == null)
        {
            _slots = new Dictionary<int, ItemSlot>();
            return;
		}

        foreach (ItemSlot itemSlot in _slots.Values)
        {
            if (itemSlot && itemSlot.gameObject)
            {
                Destroy(itemSlot.gameObject);
            }
        }

        _slots.Clear();
    }

    public void Update()
    {
        UpdateSelected();
    }

    private void UpdateSelected()
    {
        if (GameManager.Instance.FocusedPlayer == null)
        {
            return;
        }

        int newIndex = _handler.GetEquippedSlotNumber();

        // A filled inventory slot 16 overrides the equipped slot and selects index 8, which is the
        // heavy slot's key when SlotCount is 8.
        ItemObject heavyItem = _storage.GetSlot(16);
        if (heavyItem != null)
        {
            newIndex = 8;
        }

        if (_selectedSlot == newIndex)
        {
            return;
        }

        // Slots are 63 units apart after a 43-unit offset; for example, index 2 puts the box at x
        // = 169 and index 8 puts it at x = 547.
        int newPosX = (63 * newIndex + 43);

        SelectionBox.anchoredPosition = new UnityEngine.Vector2(newPosX, 0);

        //set the old box back to the base background
        if (ItemSlotBackgroundSelected != null)
        {
            // The range check skips the reset when no slot has been selected yet, as with the -1
            // set by InitPanel.
            if (_selectedSlot >= 0 && _selectedSlot < SlotCount + 1)
            {
                _slots[_selectedSlot].GetComponent<UnityEngine.UI.Image>().sprite = this.ItemSlotBackground;
            }

            _selectedSlot = newIndex;
            //and then set the new one
            _slots[_selectedSlot].GetComponent<UnityEngine.UI.Image>().sprite = ItemSlotBackgroundSelected;
        }
    }
}
