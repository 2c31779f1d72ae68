/*
 * Network-destroys its object a short time after the attached Inventory becomes empty. Awake
 * subscribes to the inventory's Invalidated event, and each invalidation that finds no items
 * starts a coroutine that waits DestroyTime and destroys only if the inventory is still empty.
 */
using System.Collections;
using UnityEngine;

public class InventoryDestroyOnEmpty : HurtMonoBehavior
{
    private Inventory _inventory;
    public float DestroyTime = 1f;
    private WaitForSeconds _destroyTimeWaiter;

    public void Awake()
    {
        _inventory = GetComponent<Inventory>();

        _inventory.Invalidated += InventoryOnInvalidated;
        // The wait object is built once here, so changing DestroyTime after Awake has no effect.
        _destroyTimeWaiter = new WaitForSeconds(DestroyTime);
    }

    private void InventoryOnInvalidated(Inventory sender)
    {
        if (_inventory.GetTotalItemCount() == 0)
        {
            StartCoroutine(DestroyTimeCheck());
        }
    }

    private IEnumerator DestroyTimeCheck()
    {
        yield return _destroyTimeWaiter;

        if (_inventory.GetTotalItemCount() == 0)
        {
            Singleton<HNetworkManager>.Instance.NetDestroy(networkView);
        }
    }
}
