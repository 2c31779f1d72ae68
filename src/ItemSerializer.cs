/*
 * Sends items over the network as uLink BitStream data. A full item is an Int32 item id, then a
 * baseline, then each unique component's frequent and full data in list order. The baseline holds
 * the generator identity, the generator configuration block when the item has generation history,
 * a one-byte modifier count with each modifier's identity and configuration block, and an Int16
 * stack size. Each reader consumes fields in exactly the order its writer produced them, looks up
 * generators and modifiers through GlobalItemManager or RuntimeHurtDB, and reuses an item already
 * known under the same id. Component updates carry only a byte index and frequent data.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class ItemSerializer
{


    /// <summary>
    /// Names the generator and modifiers by RuntimeHurtDB asset name and GUID strings instead of
    /// numeric ids, so its data can only be read by ReadFullItemWithAssetGuid.
    /// </summary>
    public static void WriteFullItemWithAssetGuid(this uLink.BitStream stream, ItemObject item)
    {
        stream.WriteInt32(item.ItemId);
        
        WriteItemBaseline(stream, item, true);
        
        WriteFullComponentData(stream, item);
    }
    
    /// <summary>
    /// Numeric-id form: ReadFullItem must read it, taking the generator as Int16 and modifiers as
    /// UInt16.
    /// </summary>
    public static void WriteFullItem(this uLink.BitStream stream, ItemObject item)
    {
        stream.WriteInt32(item.ItemId);
        
        WriteItemBaseline(stream, item);
        
        WriteFullComponentData(stream, item);
    }

    /// <summary>
    /// No component count or index is written, so the reader walks its own item's UniqueComponents
    /// in the same order and both sides need matching component lists. A null list writes nothing.
    /// </summary>
    public static void WriteFullComponentData(uLink.BitStream stream, ItemObject item)
    {
        if (item.UniqueComponents != null)
        {
            for (int i = 0; i < item.UniqueComponents.Count; i++)
            {
                var component = item.UniqueComponents[i];
                WriteComponentFull(stream, component);
            }
        }
    }

    /// <summary>
    /// Exceptions while reading component data are logged, and the item is still returned with
    /// whatever components were read. ReadFullItem instead lets them reach the caller.
    /// </summary>
    public static ItemObject ReadFullItemWithAssetGuid(this uLink.BitStream stream)
    {
        var itemId = stream.ReadInt32();
        var newItem = ReadItemBaseline(stream, itemId, true);
        try
        {
            ReadFullComponentData(stream, newItem);
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }

        return newItem;
    }

    public static ItemObject ReadFullItem(this uLink.BitStream stream)
    {
        var itemId = stream.ReadInt32();
        var newItem = ReadItemBaseline(stream, itemId);
        ReadFullComponentData(stream, newItem);
        return newItem;
    }

    /// <summary>
    /// The number of components read comes from newItem's own list, not from the stream.
    /// </summary>
    public static void ReadFullComponentData(uLink.BitStream stream, ItemObject newItem)
    {
        if (newItem.UniqueComponents != null)
        {
            for (int i = 0; i < newItem.UniqueComponents.Count; i++)
            {
                var component = newItem.UniqueComponents[i];

                ReadComponentFull(stream, component);
            }
        }
    }

    public static void WriteItemBaseline(this uLink.BitStream stream, ItemObject item, bool useGuid = false)
    {
        // The asset-GUID form writes two strings, name then GUID. The numeric form writes one
        // Int16.
        if (useGuid)
        {
            var record = Singleton<RuntimeHurtDB>.Instance.GetAssetDetails(item.Generator);
            // With no database record the error is logged but two strings are still written, so
            // the reader's two ReadString calls stay aligned. The GUID is newly generated on each
            // call.
            if (record == null)
            {
                Debug.LogError($"Generator for item not found in HurtDB");
                if (item.Generator != null)
                {
                    Debug.Log("Non null generator: " + item.Generator.name);
                }
                stream.WriteString(string.Empty);
                stream.WriteString(Guid.NewGuid().ToString());
            }
            else
            {
                stream.WriteString(record.Name);
                stream.WriteString(record.Guid);
            }
        }
        else
        {
            // Cast to short to match the ReadInt16 in ReadItemBaseline.
            stream.WriteInt16((short)item.Generator.GeneratorId);
        }

        if (item.HasGenerationHistory())
        {
            item.Generator.WriteConfigurationBlock(stream, item.GenerationHistory.GenerationConfigurationBlock);
            // The count goes out as one byte, which ReadItemBaseline reads back to size its
            // modifier loop.
            stream.WriteByte((byte)item.GenerationHistory.GetModifierCount());
            for (int i = 0; i < item.GenerationHistory.GetModifierCount(); i++)
            {
                var configPair = item.GenerationHistory.ModifierStack[i];
                // The identity comes before the configuration block because the reader needs the
                // modifier before it can read that block.
                WriteModifierDefinition(configPair.Key, stream, useGuid);
                configPair.Key.WriteConfigurationBlock(stream, configPair.Value);
            }
        }
        else
        {
            // Without generation history only a zero modifier count is written, with no
            // configuration block before it.
            stream.WriteByte(0);
        }

        // Stack size is the last baseline field on both the write and read side.
        WriteBaseItemState(stream, item);
    }

    private static void WriteModifierDefinition(ItemObjectMutatorStack modifier, uLink.BitStream stream, bool useGuid)
    {
        // Numeric form: the UInt16 ModifierId that ReadModifierDefinition looks up in
        // GlobalItemManager.ItemModifiers.
        if (!useGuid)
        {
            stream.WriteUInt16((ushort)modifier.ModifierId);
        }
        else
        {
            var record = Singleton<RuntimeHurtDB>.Instance.GetAssetDetails(modifier);
            // A modifier missing from the database still writes one GUID string, so the stream
            // layout stays the same.
            if (record == null)
            {
                Debug.LogError("Modifier asset not in HurtDB ModifierId:" +modifier.ModifierId);
                stream.WriteString(Guid.NewGuid().ToString());
            }
            else
            {
                stream.WriteString(record.Guid);
            }

        }
    }

    /// <summary>
    /// Returns null when the id or GUID is unknown. ReadItemBaseline then returns null without
    /// reading the rest of the item.
    /// </summary>
    private static ItemObjectMutatorStack ReadModifierDefinition(uLink.BitStream stream, bool useGuid)
    {
        if (useGuid)
        {
            var modifierGuid = stream.ReadString();

            var modifier = Singleton<RuntimeHurtDB>.Instance.GetObjectByGuid<ItemObjectMutatorStack>(modifierGuid);
            if (modifier == null)
            {
                Debug.LogError("Item Modifier not found with guid " + modifierGuid);
                return null;
            }

            return modifier;
        }
        else
        {
            var modifierId = stream.ReadUInt16();
            ItemObjectMutatorStack modifier;
            if (!Singleton<GlobalItemManager>.Instance.ItemModifiers.TryGetValue(modifierId, out modifier))
            {
                Debug.LogError("Item Modifier not found with id " + modifierId);
                return null;
            }

            return modifier;
        }
    }

    /// <summary>
    /// Baseline : The bare item components essential for it's operation
    /// </summary>
    public static ItemObject ReadItemBaseline(this uLink.BitStream stream, int itemId, bool useGuid = false)
    {
        // Resolved first from the stream. If it is not found, the error is logged and null is
        // returned at once.
        ItemGeneratorAsset generator;

        // Any exception during the read is logged and null is returned, leaving the stream
        // wherever the failure happened.
        try
        {
            if (useGuid)
            {
                // The asset name is read only for the error message; the lookup uses the GUID.
                var assetName = stream.ReadString();
                var guidString = stream.ReadString(); //guid
                generator = Singleton<RuntimeHurtDB>.Instance.GetObjectByGuid<ItemGeneratorAsset>(guidString);
                if (generator == null)
                {
                    Debug.LogError("Missing generator from stream. Original name:" + assetName + " guid: " + guidString +
                              " current count: " +
                              Singleton<GlobalItemManager>.Instance.ItemGenerators.Count);
                    return null;
                }
            }
            else
            {
                //generator id
                var newItemIndex = stream.ReadInt16();
                if (
                    !Singleton<GlobalItemManager>.Instance.ItemGenerators.TryGetValue(newItemIndex, out generator))
                {
                    Debug.LogError("Missing generator from stream " + newItemIndex + " current count: " +
                              Singleton<GlobalItemManager>.Instance.ItemGenerators.Count);
                    return null;
                }
            }

            // Looks for an item already registered under this id, so an update reuses it instead
            // of creating a second one.
            var item = Singleton<GlobalItemManager>.Instance.GetItem(itemId, false);
            // Consumes the generator's configuration block so the next byte read is the modifier
            // count. The result is not assigned here.
            generator.ReadConfigurationBlock(stream);

            // An existing item with a different generator is reloaded through LoadItem with the
            // new generator, with the old item passed in. The mismatch is logged only when the old
            // generator was set.
            if (item != null && item.Generator != generator)
            {
                if (item.Generator != null)
                {
                    Debug.LogError(
                        $"Existing item doesn't match the deserialized generator, overwriting. Old: {item.Generator.GetNameKey()} New: {generator.GetNameKey()} ID: {itemId}");
                }
                item = Singleton<GlobalItemManager>.Instance.LoadItem(generator, itemId, item);
            }

            // modifierCount is how many modifiers the existing item already has. It stays 0 for a
            // new item, so every streamed modifier is added.
            int modifierCount = 0;
            byte itemMutatorStackCount = stream.ReadByte();
            if (item != null)
            {
                modifierCount = item.HasGenerationHistory() ? item.GenerationHistory.GetModifierCount() : 0;
            }

            // A new item gets a cloned configuration block from the generator, when one is
            // returned, instead of sharing the generator's block.
            if (item == null)
            {
                item = Singleton<GlobalItemManager>.Instance.LoadItem(generator, itemId, null);
                var propertyItemGenerationConfigurationBlock = generator.CloneConfigurationBlock();
                if (propertyItemGenerationConfigurationBlock != null)
                {
                    item.GenerationHistory.GenerationConfigurationBlock = propertyItemGenerationConfigurationBlock;
                }
            }

            // Every streamed modifier is read, skipped ones included, so the stream stays aligned
            // for the stack size that follows.
            for (int i = 0; i < itemMutatorStackCount; i++)
            {
                var mutator = ReadModifierDefinition(stream, useGuid);
                if (mutator == null)
                    return null;

                mutator.ReadConfigurationBlock(stream); //must read config otherwise stream will be off

                //skip adding modifiers if they already exist on the object (usually client requesting new info on existing item)
                if (modifierCount - 1 >= i)
                {
                    // Example: an existing item has 2 modifiers and the stream carries 3. i = 0
                    // and 1 pass 1 >= i and are skipped, and only i = 2 is added. Matching is by
                    // position, not by comparing modifiers.
                    continue;
                }

                // The added modifier gets a clone of its own configuration block, not the values
                // just read from the stream.
                var itemConfigurationBlock = mutator.CloneConfigurationBlock();

                item.AddMutator(mutator,itemConfigurationBlock); 
            }

            // Mirrors WriteBaseItemState, the last field the writer puts down.
            ReadBaseItemState(stream, item);
            return item;
        }
        catch (Exception ex)
        {
            Debug.LogError("Exception reading item baseline, " + ex.Message +" "+ex.StackTrace);
        }

        return null;
    }

    /// <summary>
    /// Writes the stack size as Int16. ReadBaseItemState must read it back in exactly the same
    /// form.
    /// </summary>
    public static void WriteBaseItemState(uLink.BitStream stream, ItemObject item)
    {
        //StackSize
        stream.WriteInt16((short) item.StackSize);
    }

    
    public static void ReadBaseItemState(uLink.BitStream stream, ItemObject item)
    {
        //StackSize
        item.StackSize = stream.ReadInt16();
    }

    /// <summary>
    /// Refers to an item only by its Int32 id.
    /// </summary>
    public static void WriteBaseItemObjectRef(this uLink.BitStream bitStream, ItemObject item)
    {
        bitStream.WriteInt32(item.ItemId);
    }
    
    /// <summary>
    /// Resolves the id through GlobalItemManager.GetItem; nothing else is read.
    /// </summary>
    public static ItemObject ReadBaseItemObjectRef(this uLink.BitStream bitStream)
    {
        return Singleton<GlobalItemManager>.Instance.GetItem(bitStream.ReadInt32(), true);
    }

    /// <summary>
    /// Frequent data is written before full data, the same order ReadComponentFull reads them.
    /// </summary>
    public static void WriteComponentFull(uLink.BitStream stream, ItemComponentBase itemComponentBase)
    {
        itemComponentBase.WriteFrequent(stream);
        itemComponentBase.WriteFull(stream);
    }

    public static void ReadComponentFull(uLink.BitStream stream, ItemComponentBase itemComponentBase)
    {
        itemComponentBase.ReadFrequent(stream);
        itemComponentBase.ReadFull(stream);
    }

    /// <summary>
    /// Sends one component's frequent data, prefixed with its index in UniqueComponents so the
    /// receiver can find the matching component.
    /// </summary>
    public static void WriteComponentUpdate(uLink.BitStream stream, ItemObject item, ItemComponentBase itemComponentBase)
    {
        var componentIndex = item.UniqueComponents.IndexOf(itemComponentBase);
        // A component not on the item is logged, but -1 is still written and the byte cast turns
        // it into 255.
        if (componentIndex == -1)
        {
            Debug.LogError("Component doesn't belong to this item... " + item.GetNameKey() + " " + item.ItemId +" "+itemComponentBase.GetType().FullName);
        }
        //index of component
        stream.WriteByte((byte)componentIndex);

        itemComponentBase.WriteFrequent(stream);
    }

    public static ItemComponentBase ReadComponentUpdate(ItemObject item, uLink.BitStream stream)
    {
		// This early return reads nothing from the stream, not even the index byte.
		if (item.UniqueComponents == null)
        {
            Debug.LogWarning("Failed readcomponentupdate on item without unique components "+item.ItemId+": "+item.GetNameKey());
            return null;
        }

        var componentIndex = stream.ReadByte();
        // An index past the end, such as 255 for an unknown component, is logged and returns null,
        // leaving the frequent payload unread.
        if (componentIndex >= item.UniqueComponents.Count)
        {
            Debug.LogErrorFormat("Index of frequent item update out of bounds. Index: {0} Components: {1}", componentIndex,
                item.UniqueComponents.Count);
            return null;
        }

        var component = item.UniqueComponents[componentIndex];

        component.ReadFrequent(stream);
        return component;
    }
}
