/*
 * Shows the nested items of an item's storage component in a fixed row of five pooled slots. The
 * first SetTarget creates the slots once. Each SetTarget with an item that has the storage
 * component binds every slot to its index in that storage. Invalidate later refreshes the items
 * and their visibility without rebinding.
 */
using System.Collections.Generic;
using UnityEngine;

[SDKScript]
public class ItemStorageUI : MonoBehaviour
{
    private ItemComponentItemStorage _target;
    public Transform SlotsContainer;
    private bool _init;
    private List<NestedItemSlot> _itemSlots = new List<NestedItemSlot>();
	
    public void SetTarget(ItemObject item)
    {
        if (!_init)
            InitItemSlots();

        // Items without the storage component leave the previous target and the slots untouched.
        ItemComponentItemStorage storage = item.GetComponent<ItemComponentItemStorage>( false );
        if (storage != null)
        {
            _target = storage;
            Rebuild( item );
        }
    }

    private void Rebuild( ItemObject item )
    {
        for (int i = 0; i < _itemSlots.Count; i++)
        {
            _itemSlots[i].SetItem(_target.NestedItems[i]);
            _itemSlots[i].SetStorage(_target, i, item);
            // A slot is shown only when the storage config lets items be put into that index.
            _itemSlots[i].gameObject.SetActive( _target.StorageConfig.GetSlot( i ).CanPut );
        }
    }

    private void InitItemSlots()
    {
        var slotPrefab = Singleton<RuntimeAssetManager>.Instance.RefList.UIBuilder.ProxySlot.Prefab;

        for (int i = 0; i < 5; i++)
        {
            var slotObject = Singleton<GameObjectPool>.Instance.GetPooledObject(slotPrefab);
            var slot = slotObject.GetOrAddComponent<NestedItemSlot>();
            _itemSlots.Add(slot);
            slot.transform.SetParent(SlotsContainer);
        }

        _init = true;
    }

    public void Invalidate()
    {
		for (int i = 0; i < _itemSlots.Count; i++)
		{
			_itemSlots[i].SetItem(_target.NestedItems[i]);
			_itemSlots[i].gameObject.SetActive( _target.StorageConfig.GetSlot( i ).CanPut );
		}
	}
}
