/*
 * Gives an item nested item storage. On construction it adds an ItemComponentItemStorage if the
 * item lacks one. It holds the StorageConfig for that storage and a flag that decides whether the
 * tooltip lists the nested items. Clone shares the config reference, CopyTo takes a TryClone copy,
 * and the stream methods carry no data.
 */
using UnityEngine;
using ParadoxNotion.Design;
using uLink;


[Name("Properties/Storage"), AOTRequireComponent(typeof(ItemComponentItemStorage))]
public class ItemComponentHasStorage : ItemComponentBase
{
    public StorageConfig StorageConfig;

    /// <summary>
    /// Defaults to true on a new instance, but Reset sets it to false, so a reset component hides
    /// the nested items panel until it is switched back on.
    /// </summary>
    public bool ShowInTooltip = true;

    public ItemComponentHasStorage()
    {
    }

    public override ItemComponentBase Clone()
    {
        ItemComponentHasStorage clone = new ItemComponentHasStorage();
        clone.ShowInTooltip = ShowInTooltip;
        clone.StorageConfig = this.StorageConfig;
        return clone;
    }

    public void CopyTo(ItemComponentHasStorage target)
    {
        var derived = target as ItemComponentHasStorage;
        if (derived == null)
        {
            Debug.LogError("Mismatching type in overriden copy method ItemComponentHasStorage");
            return;
        }

        derived.ShowInTooltip = ShowInTooltip;
        derived.StorageConfig = this.StorageConfig.TryClone();
    }

    public override void ConstructRequiredComponents(ItemObject item)
    {
        var comp = item.GetComponent<ItemComponentItemStorage>(false);
        if (comp != null)
            return;

        var toAdd = new ItemComponentItemStorage();
        toAdd.Reset();
        item.AddUniqueComponent(toAdd);
    }

    public override void Reset()
    {
        ShowInTooltip = false;
        StorageConfig = null;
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

    public override EToolTipPanel? GetTooltipPanel()
    {
        // Returning null means this component adds no panel to the tooltip.
        if (ShowInTooltip)
            return new EToolTipPanel?(EToolTipPanel.NestedItems);
        return null;
    }
}
