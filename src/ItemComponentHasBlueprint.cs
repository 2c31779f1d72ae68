/*
 * Marks an item as a blueprint. It supplies an optional icon overlay and builds the displayed name
 * from the first item held in the item's nested storage. When the item is built,
 * ConstructRequiredComponents adds an ItemComponentBlueprintStorage if none exists yet. Clone
 * shares the icon effect reference, while CopyTo asks TryClone for a copy. The four stream methods
 * write and read nothing, so these fields are not sent over the network by this component.
 */
using System.Collections.Generic;
using UnityEngine;
using ParadoxNotion.Design;
using uLink;


[Name("Properties/Has Blueprint"), AOTRequireComponent(typeof(ItemComponentBlueprintStorage))]
public class ItemComponentHasBlueprint : ItemComponentBase, IItemComponentIconEffectProvider, IItemComponentNameProvider
{
    public bool Handcraftable;
    public IconEffectBase BlueprintIconEffect;

    public ItemComponentHasBlueprint()
    {
    }

    public override ItemComponentBase Clone()
    {
        ItemComponentHasBlueprint clone = new ItemComponentHasBlueprint();
        clone.Handcraftable = Handcraftable;
        clone.BlueprintIconEffect = this.BlueprintIconEffect;
        return clone;
    }

    public void CopyTo(ItemComponentHasBlueprint target)
    {
        var derived = target as ItemComponentHasBlueprint;
        if (derived == null)
        {
            Debug.LogError("Mismatching type in overriden copy method ItemComponentHasBlueprint");
            return;
        }

        derived.Handcraftable = Handcraftable;
        derived.BlueprintIconEffect = this.BlueprintIconEffect.TryClone();
    }

    public override void ConstructRequiredComponents(ItemObject item)
    {
        // Returning early when a storage is already present means a second construction pass does
        // not add a second storage.
        var comp = item.GetComponent<ItemComponentBlueprintStorage>(false);
        if (comp != null)
            return;

        var toAdd = new ItemComponentBlueprintStorage();
        toAdd.Reset();
        item.AddUniqueComponent(toAdd);
    }

    public override void Reset()
    {
        Handcraftable = false;
        BlueprintIconEffect = null;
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

    public void GetEffects(List<IIconEffect> buffer)
    {
        // With no effect set, nothing is added and the caller's buffer is left unchanged.
        if (BlueprintIconEffect != null)
            buffer.Add(BlueprintIconEffect);
    }

    public string GetNameKey(IItemComponentObject item)
    {
        var itemStorage = item.GetComponent<ItemComponentItemStorage>(false);
        // With no storage or an empty first slot, the literal fallback is returned without going
        // through translation.
        if (itemStorage == null || itemStorage.NestedItems[0] == null)
            return "EMPTY BLUEPRINT";
        // The first nested item's name provider is passed the nested item itself.
        // The result is a key that goes through translation on the next line.
        var target = itemStorage.NestedItems[0].GetComponentByInterface<IItemComponentNameProvider>().GetNameKey(itemStorage.NestedItems[0]);
        // For a nested key "Axe", the result is the translation of "Axe" followed by the
        // translation of " Blueprint". What this method returns is display text, not a key.
        var nameDestination = target.TryTranslation() + " Blueprint".TryTranslation();
        return nameDestination;
    }
}
