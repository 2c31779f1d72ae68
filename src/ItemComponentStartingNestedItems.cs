/*
 * Fills a newly created item's storage with items rolled from a loot tree, once, when the item is
 * first created. It needs an ItemComponentItemStorage on the same item; without one it logs and
 * injects nothing. Rolled items go into a pooled list that is returned to the pool when the loop
 * finishes.
 */
using System.Collections.Generic;
using ParadoxNotion.Design;
using UnityEngine;
using uLink;
using BitStream = uLink.BitStream;

public class ItemComponentStartingNestedItems : ItemComponentBase
{
    [AllowDerived]
    public LootTreeNodeRollGroup Root = new LootTreeNodeRollGroup();

    public ItemComponentStartingNestedItems()
    {
    }

    public override ItemComponentBase Clone()
    {
        var item = new ItemComponentStartingNestedItems();
        // Clone shares the same tree object, while CopyTo below gives the target the result of
        // TryClone.
        item.Root = Root;
        return item;
    }

    public void CopyTo(ItemComponentStartingNestedItems target)
    {
        var mathcingTarget = target as ItemComponentStartingNestedItems;
        if (mathcingTarget == null)
        {
            UnityEngine.Debug.LogError("Mismatching type in overriden copy method ItemComponentStartingNestedItems");
            return;
        }
        mathcingTarget.Root = Root.TryClone();
    }

    public override void Reset()
    {
        Root = null;
    }

    public override void WriteFrequent(BitStream stream)
    {

    }

    public override void ReadFrequent(BitStream stream)
    {

    }

    public override void WriteFull(BitStream stream)
    {

    }

    public override void ReadFull(BitStream stream)
    {

    }

    public override void Awake(ItemObject item, bool firstCreation)
    {
        //rolls the loot node spawn tree at item creation which injects any item in to an item that tries to spawn that item
        if (firstCreation)
        {
            ItemComponentItemStorage storage = item.GetComponent<ItemComponentItemStorage>();
            if (storage == null)
            {
                Debug.Log("Can't inject nested items on start, no storage component on item " + item.GetNameKey());
                return;
            }

            List<ItemObject> outputList = Singleton<ClassInstancePool>.Instance.GetNewInstance<List<ItemObject>>();
            // Pooled lists can come back with old entries, so the list is cleared before the roll
            // adds to it.
            outputList.Clear();
            LootCalculator.Instance.RollNode(Root, SpawnEventSourceData.Default, outputList);
            for( int i = 0; i < outputList.Count; ++i)
            {
                ItemObject itemToInject = outputList[i];
                // Each rolled item goes into this item's storage, and the storage is invalidated
                // after every insert rather than once at the end.
                storage.GiveItem(itemToInject, item);
                storage.Invalidate(item);
            }
            // The list goes back to the pool only on this path; the early return above happens
            // before any list is taken.
            Singleton<ClassInstancePool>.Instance.ReleaseInstanceExplicit<List<ItemObject>>(outputList);
        }
    }
}
