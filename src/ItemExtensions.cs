/*
 * Extension methods for item queries: client cloning, effect and component lookups, stacking and
 * generator identity, context menu assembly, slot types and container authority. Most lookups go
 * through IItemComponentObject's GetComponent or GetComponentByInterface. Blueprints are handled
 * by redirecting to the first nested item in their item storage. Unique components live on the
 * item and are searched from last to first, while shared components come from the item's
 * generator. Several helpers dereference the generator or data provider without checks, so they
 * expect a fully deserialized item, which IsDeserialized reports.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Network = uLink.Network;
using NetworkPlayer = uLink.NetworkPlayer;

public static class ItemExtensions
{
    public static ItemObject ClientClone(this ItemObject item)
    {
        // Cloning is refused on the server, which receives null.
        if (Network.isServer)
        {
            return null;
        }

        var clonedItem = new ItemObject();

        clonedItem.Generator = item.Generator;
        // Each unique component is replaced by its Clone result, while the generator stays shared
        // with the source.
        clonedItem.UniqueComponents = new List<ItemComponentBase>();
        clonedItem.UniqueComponents.Clear();
        for (int i = 0; i < item.UniqueComponents.Count; i++)
        {
            clonedItem.UniqueComponents.Add(item.UniqueComponents[i].Clone());
        }
        // The clone gets Int32.MinValue as its id instead of the source's id.
        clonedItem.ItemId = Int32.MinValue;
        // The history is copied through ItemGenerationHistory.Clone, so the configuration blocks
        // stay shared with the source item.
        clonedItem.GenerationHistory = item.GenerationHistory != null ? item.GenerationHistory.Clone() : null;
        clonedItem.StackSize = item.StackSize;

        return clonedItem;
    }

    public static bool IsComparable(this IItemComponentObject item)
    {
        return item.GetComponentByInterface<IItemComponentComparable>() != null;
    }

    public static IEntityEffect GetEffect(this IItemComponentObject item, EntityFluidEffectKey key)
    {
        // A blueprint forwards to its first nested item, and the storage and slot 0 are assumed
        // present.
        if (IsBlueprint(item))
        {
            var storage = item.GetComponent<ItemComponentItemStorage>();

            return GetEffect(storage.NestedItems[0], key);
        }

        // The search order is attack effects, then gear provider effects, then equip passive
        // effects. The first key match wins, so a key present in several sources resolves to the
        // attack effect.
        var attackEffects = item.GetComponent<ItemComponentAttackEffects>();

        int ii;
        IEntityEffect attackEffect;
        if (attackEffects != null)
        {
            for (ii = 0; ii < attackEffects.Effects.Count; ii++)
            {
                attackEffect = attackEffects.Effects[ii];

                if (attackEffect.GetEffectKey() == key)
                {
                    return attackEffect;
                }
            }
        }

        var gearProvider = item.GetComponent<ItemComponentGearProvider>();
        int i;
        IEntityEffect staticEffect;
        if (gearProvider != null)
        {
            for (i = 0; i < gearProvider.Effects.Count; i++)
            {
                staticEffect = gearProvider.Effects[i];

                if (staticEffect.GetEffectKey() == key)
                {
                    return staticEffect;
                }
            }
        }

        var equipPassive = item.GetComponent<ItemComponentEquipPassiveEffects>();
        if (equipPassive != null)
        {
            for (int i2 = 0; i2 < equipPassive.Effects.Count; i2++)
            {
                IEntityEffect passiveEffect = equipPassive.Effects[i2];

                if (passiveEffect.GetEffectKey() == key)
                {
                    return passiveEffect;
                }
            }
        }

        return null;
    }

    public static bool IsDeserialized(this ItemObject item)
    {
        // A null item or one without a generator is not deserialized, while an item without nested
        // storage counts as deserialized.
        if (item == null || item.Generator == null)
        {
            return false;
        }

        var itemStorage = item.GetComponent<ItemComponentItemStorage>();

        if (itemStorage == null || itemStorage.NestedItems == null)
        {
            return true;
        }

        for (int i = 0; i < itemStorage.NestedItems.Length; ++i)
        {
            // Empty nested slots are allowed. Only a nested item that lacks a generator fails the
            // check.
            if (itemStorage.NestedItems[i] != null && itemStorage.NestedItems[i].Generator == null)
            {
                return false;
            }
        }

        return true;
    }

    public static bool HasUniqueAppearance(this ItemObject item)
    {
        if (item == null || item.UniqueComponents == null)
        {
            return false;
        }

        for (int i = 0; i < item.UniqueComponents.Count; i++)
        {
            // Only unique components are considered, so appearance changes coming from shared
            // components do not count.
            if (item.UniqueComponents[i] is IItemAppearanceModifyingComponent)
            {
                return true;
            }
        }

        return false;
    }

    public static string GetNameKey(this IItemComponentObject item)
    {
        if (item == null)
        {
            // A null item yields the literal key "null" rather than a null string.
            return "null";
        }

        var nameProvider = item.GetComponentByInterface<IItemComponentNameProvider>();
        
        if (nameProvider != null)
        {
            return nameProvider.GetNameKey(item);
        }
        else
        {
            return "Placeholder Item";
        }
    }

    public static bool IsComponentUnique(this ItemObject thisItem, ItemComponentBase component)
    {
        if (thisItem == null || thisItem.Generator == null)
        {
            // A missing item or generator logs an error and treats the component as unique.
            Debug.LogError("Wierd call on undefied object or placeholder item");
            return true;
        }

        // A component is unique exactly when the generator's shared list does not contain it.
        return !thisItem.Generator.SharedComponents.Contains(component);
    }

    public static bool StacksWith(this ItemObject thisItem, ItemObject newItem)
    {
        // Only room on this stack is checked, not how much newItem carries. For example, with a
        // max of 10, this stack at 9 and newItem at 5, the result is still true.
        return thisItem.Generator.IsStackable()
               && newItem.Generator == thisItem.Generator
               && thisItem.StackSize < thisItem.GetMaxStackSize();
    }

    public static bool IsFromSameGenerator(this ItemObject first, ItemObject second)
    {
        // Items match when their generator ids agree and either both lack history or both history
        // blocks have the same custom hash.
        if (first.Generator.GeneratorId != second.Generator.GeneratorId)
        {
            return false;
        }

        if (!first.HasGenerationHistory() && !second.HasGenerationHistory())
        {
            return true;
        }

        // An item with history never matches one without history.
        if (!first.HasGenerationHistory() || !second.HasGenerationHistory())
        {
            return false;
        }

        return
            first.GenerationHistory.GenerationConfigurationBlock.GetCustomHash()
            ==
            second.GenerationHistory.GenerationConfigurationBlock.GetCustomHash();
    }

    public static int GetSeed(this ItemObject item)
    {
        // Zero is returned when there is no history, no block, or a block that is not a
        // spawn-source block.
        if (!item.HasGenerationHistory() || item.GenerationHistory.GenerationConfigurationBlock == null)
        {
            return 0;
        }

        var srcConfig = item.GenerationHistory.GenerationConfigurationBlock as ItemGeneratorConfigurationBlockSpawnSource;

        if (srcConfig == null)
        {
            return 0;
        }

        return srcConfig.Seed;
    }

    public static T GetUniqueComponent<T>(this ItemObject item) where T : class
    {
        if (item.UniqueComponents == null)
        {
            return null;
        }

        // Searching from the end returns the most recently added matching component.
        for (int i = item.UniqueComponents.Count - 1; i >= 0; i--)
        {
            T comp = (item.UniqueComponents[i] as T);
            if (comp != null)
            {
                return comp;
            }
        }

        return null;
    }

    public static T GetOrAddUniqueComponent<T>(this ItemObject item) where T : ItemComponentBase, new()
    {
        T existingComp = item.GetUniqueComponent<T>();

        if (existingComp == null)
        {
            // New components go through AddUniqueComponent, so Awake runs on them before they are
            // returned.
            existingComp = item.AddUniqueComponent<T>();
        }

        return existingComp;
    }

    public static List<ItemComponentBase.ContextMenuData> GetContextMenuItems(this ItemObject itemObject, bool isReadOnly)
    {
        if (itemObject.Generator == null)
        {
            return null;
        }

        List<ItemComponentBase.ContextMenuData> ret = null;

        // Shared components contribute before unique ones. The first non-null list becomes the
        // result object itself, so later AddRange and RemoveAll calls modify that component's
        // returned list.
        for (int i = 0; i < itemObject.Generator.SharedComponents.Count; ++i)
        {
            ItemComponentBase comp = itemObject.Generator.SharedComponents[i];
            var menu = comp.GetContextMenuItems(itemObject);
            if (menu != null)
            {
                if (ret == null)
                {
                    ret = menu;
                }
                else
                {
                    ret.AddRange(menu);
                }
            }
        }

        if (itemObject.UniqueComponents != null)
        {
            for (int i = 0; i < itemObject.UniqueComponents.Count; ++i)
            {
                ItemComponentBase comp = itemObject.UniqueComponents[i];
                var menu = comp.GetContextMenuItems(itemObject);
                if (menu != null)
                {
                    if (ret == null)
                    {
                        ret = menu;
                    }
                    else
                    {
                        ret.AddRange(menu);
                    }
                }
            }
        }

        // Read-only callers keep only entries marked AllowOnReadonly. A null result means no
        // component offered any entry.
        if (isReadOnly && ret != null)
        {
            ret.RemoveAll(x => !x.AllowOnReadonly);
        }

        return ret;
    }

    public static void AddUniqueComponent(this ItemObject itemObject, ItemComponentBase comp)
    {
        if (itemObject.UniqueComponents == null)
        {
            itemObject.UniqueComponents = new List<ItemComponentBase>();
        }

        itemObject.UniqueComponents.Add(comp);

        // The component is already in UniqueComponents before Awake is called on it.
        comp.Awake(itemObject, true);
    }

    public static T AddUniqueComponent<T>(this ItemObject itemObject) where T : ItemComponentBase, new()
    {
        T comp = new T();

        itemObject.AddUniqueComponent((ItemComponentBase)comp);

        return comp;
    }
    
    public static bool IsVanity(this IItemComponentObject obj)
    {
        return obj != null && obj.GetComponent<ItemComponentVanityItem>() != null;
    }

    public static bool IsBlueprint(this IItemComponentObject obj)
    {
        return obj != null && obj.GetComponent<ItemComponentHasBlueprint>() != null;
    }

    public static ERarity GetRarity(this IItemComponentObject obj)
    {
        // Objects without a rarity provider default to Common.
        IItemComponentRarityProvider rarityObj = obj.GetComponentByInterface<IItemComponentRarityProvider>();

        if (rarityObj != null) {
            return rarityObj.GetRarity();
        }
        
        return ERarity.Common;
    }

    public static Coord GetIconSize(this IItemComponentObject obj)
    {
        ItemComponentDataProvider dataProvider = obj.GetDataProvider();

        if (dataProvider == null)
        {
            // Objects without a data provider get a 1 by 1 icon.
            return new Coord(1, 1);
        }

        return obj.GetDataProvider().IconSize;
    }

    public static ItemComponentDataProvider GetDataProvider(this IItemComponentObject obj)
    {
        if (obj == null)
        {
            return null;
        }

        // Blueprints resolve recursively to their first nested item's provider. If the storage is
        // missing or empty, an error is logged and the blueprint's own provider is used instead.
        if (obj.IsBlueprint())
        {
           ItemComponentItemStorage bpCont = obj.GetComponent<ItemComponentItemStorage>();

            if (bpCont == null || bpCont.NestedItems == null || bpCont.NestedItems.Length == 0 || bpCont.NestedItems[0] == null)
            {
                Debug.LogError("Had blueprint with null storage!");
            }
            else
            {
                return bpCont.NestedItems[0].GetDataProvider();
            }
        }

        return obj.GetComponent<ItemComponentDataProvider>();
    }

    public static int GetMaxStackSize(this ItemObject obj)
    {
        // A data provider must exist, because its result is dereferenced directly.
        return obj.GetDataProvider().MaxStackSize;
    }

    public static bool IsSlotType(this ItemObject obj, ESlotType type)
    {
        // Blueprints match only the Blueprint slot type, whatever their nested item accepts.
        if (obj.IsBlueprint()) {
            return type == ESlotType.Blueprint;
        }

        return obj.GetDataProvider().IsSlotType(type);
    }

    /// <summary>
    /// HeadSlot through BackpackSlot in the enum, plus OuterShoulder, count as player gear slots, so this
    /// relies on the enum's ordering.
    /// </summary>
    public static bool IsPlayerGearSlotType(this ItemObject obj)
    {
        // The generator's DataProvider field is read directly instead of GetDataProvider, so
        // blueprints are not redirected to their nested item.
        for (int i = 0; i < obj.Generator.DataProvider.OptionalSlotTypes.Count; i++)
        {
            ESlotType type = obj.Generator.DataProvider.OptionalSlotTypes[i];
            if ((type >= ESlotType.HeadSlot && type <= ESlotType.BackpackSlot) || type == ESlotType.OuterShoulder)
            {
                return true;
            }
        }

        return false;
    }

    public static bool GetWillDropOnDeath(this ItemObject obj)
    {
        return obj.GetDataProvider().DropsOnDeath;
    }

    public static string GetDescriptionKey(this IItemComponentObject obj)
    {
        // Unlike GetDataProvider, this reads the object's own provider, so a blueprint's
        // description does not come from its nested item.
        return obj.GetComponent<ItemComponentDataProvider>().DescriptionKey;
    }

    public static List<EntityStatResourceTransition> GetResourceTransitions(this IItemComponentObject obj)
    {
        var transitions = obj.GetComponent<ItemComponentTransition>();

        if (transitions != null)
        {
            return transitions.GetTransitions();
        }

        return null;
    }

    public static bool HasWriteAuthority(this ItemObject item, NetworkPlayer player)
    {
        // Write authority requires a container, authority over it for the player, the item being
        // found in a slot (-1 means not found), and that slot allowing both take and put.
        var inventory = item.GetContainer();

        if (inventory == null)
        {
            return false;
        }

        if (!inventory.HasAuthority(player))
        {
            return false;
        }

        int slotIdx = inventory.GetSlotIndex(item);

        if (slotIdx == -1)
        {
            return false;
        }

        return inventory.CanTake(slotIdx) && inventory.CanPut(slotIdx);
    }

    public static bool HasCustomizeAuthority(this ItemObject item, NetworkPlayer player)
    {
        var inventory = item.GetContainer();

        if (inventory == null)
        {
            return false;
        }

        if (!inventory.HasAuthority(player))
        {
            return false;
        }

        // Customize authority stops once the slot is found and does not check take or put
        // permissions.
        int slotIdx = inventory.GetSlotIndex(item);

        if (slotIdx == -1)
        {
            return false;
        }

        return true;
    }
}
