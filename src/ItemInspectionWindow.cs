/*
 * Shows an item's contents and a preview image, and keeps both in step with the item by
 * subscribing to GlobalItemManager updates. SetTarget moves the subscription from the previous
 * item to the new one. Updates refresh the storage UI and the preview, and destruction of the
 * shown item closes the window.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[SDKScriptAttribute(InheritOveride = "SimpleWindow<ItemInspectionWindow>")]
public class ItemInspectionWindow : InteractionWindowBase<ItemInspectionWindow>, IItemUpdateSubscriber
{
    ItemObject _target;

    public ItemStorageUI StorageUI;

    public Image ItemPreview;
    private DisplaySlot _displaySlot;

		private bool _initialOpen = true;

    public void SetTarget(ItemObject item)
    {
        ItemObject oldItem = _target;

        if (oldItem != null)
        {
            Singleton<GlobalItemManager>.Instance.UnSubscribeToItem(this, oldItem);
        }

        _target = item;
        StorageUI.SetTarget(item);

        Singleton<GlobalItemManager>.Instance.SubscribeToItem(this, item);

        _displaySlot = ItemPreview.gameObject.GetOrAddComponent<DisplaySlot>();
        _displaySlot.SetItem(item);

        // Only the first SetTarget in this instance's lifetime schedules the delayed refresh,
        // because the flag is never set back.
        if (_initialOpen)
        {
            StartCoroutine(DelayedSlotInvalidate());
            _initialOpen = false;
        }
    }

    private IEnumerator DelayedSlotInvalidate()
    {
        yield return null; //wait a frame

        // After that frame the slot is refreshed and its LateUpdate is called directly instead of
        // waiting for Unity to call it.
        _displaySlot.Refresh(true);

        _displaySlot.LateUpdate();
    }

    protected override void OnInteractionEnded() { }

    public override void OnTargetSet(GameObject target) { }

    public void ItemUpdated(ItemObject item)
    {
        StorageUI.Invalidate();
        _displaySlot.Refresh(true);
    }

    public void ItemDestroyed(ItemObject item)
    {
        if(item == _target)
        {
            Close();
        }
    }

}
