/*
 * Static helpers that spawn a networked loot cache and remove or consume items from an Inventory.
 * ConsumeItem, ClearItems and RemoveAllOfItem wrap their loops in SuspendSync and ResumeSync and
 * locate items with the GetSlot and IndexOf extensions.
 */
using System;
using UnityEngine;

public static class InventoryUtilities
{
    /// <summary>
    /// Spawns the loot cache prefab 1.8 units above pos over the network at the current scene time,
    /// zeroes its rigidbody velocity, and returns its Inventory.
    /// </summary>
    public static Inventory CreateDropCache(Vector3 pos, Quaternion rot)
    {
        var offset = Vector3.up*1.8f;

        var cacheObj = Singleton<HNetworkManager>.Instance.NetInstantiate(
            Singleton<RuntimeAssetManager>.Instance.RefList.LootCachePrefab, 
            pos + offset, 
            rot, 
            GameManager.GetSceneTime());
        
        var cacheRigidBody = cacheObj.GetComponent<Rigidbody>();
        cacheRigidBody.velocity = Vector3.zero;

        return cacheObj.GetComponent<Inventory>();
    }



    /// <summary>
    /// Removes only the first slot that holds the item; returns false when the item is absent.
    /// </summary>
    public static bool RemoveItem(this Inventory storage, ItemObject item)
    {
        var index = storage.IndexOf(item);
        if (index >= 0)
        {
            storage.RemoveItem(index);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Reduces matching stacks in slot order until stackSize is used up and returns the part that
    /// could not be consumed. The return value of ReduceStackSize is subtracted as the amount
    /// removed, so consuming 5 from stacks of 3 and 4 returns 0.
    /// </summary>
    public static int ConsumeItem(this Inventory inventory, ItemGeneratorAsset itemGenerator, int stackSize)
    {
        inventory.SuspendSync();

        var total = stackSize;

        for (var i = 0; i < inventory.Capacity; i++)
        {
            var item = inventory.GetSlot(i);

            if (item != null && item.Generator == itemGenerator)
            {
                var stackReduce = item.ReduceStackSize(total);
                total -= stackReduce;
            }

            if (total <= 0)
            {
                break;
            }
        }

        inventory.ResumeSync();

        return total;
    }

    /// <summary>
    /// Removes items in slots minSlot to maxSlot-1. With destroyItems on the server, each item is
    /// also destroyed through GlobalItemManager before removal. Invalidate runs once after sync
    /// resumes.
    /// </summary>
    public static void ClearItems(this Inventory inventory, bool destroyItems = false, int minSlot = 0, int maxSlot = 500)
    {
        inventory.SuspendSync();

        for (var i = minSlot; i < maxSlot; i++)
        {
            var item = inventory.GetSlot(i);
            if (item != null)
            {
                if (destroyItems && uLink.Network.isServer)
                {
                    Singleton<GlobalItemManager>.Instance.DestroyItem(item);
                }

                inventory.RemoveItem(item);
            }
        }

        inventory.ResumeSync();

        inventory.Invalidate(false);
    }

    /// <summary>
    /// Walks slots from last to first, removing every item from the given generator and, when
    /// destroyItems is set, destroying it after removal. Unlike ClearItems, it makes no server
    /// check and no Invalidate call.
    /// </summary>
    public static void RemoveAllOfItem(this Inventory inventory, ItemGeneratorAsset itemGeneratorAsset, bool destroyItems = false)
    {
        inventory.SuspendSync();

        for (var i = inventory.Capacity - 1; i >= 0; i--)
        {
            var item = inventory.GetSlot(i);

            if (item != null && item.Generator == itemGeneratorAsset)
            {
                inventory.RemoveItem(item);

                if (destroyItems)
                {
                    Singleton<GlobalItemManager>.Instance.DestroyItem(item);
                }
            }
        }

        inventory.ResumeSync();
    }
}
