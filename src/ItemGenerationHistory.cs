/*
 * Records how an item was generated: the generator's configuration block plus an ordered list of
 * mutator stacks, each paired with the block it used. OnDestroy hands every block back to its
 * owner for disposal and clears the state, so it needs the same generator that produced the base
 * block. Clone copies the list but shares the block references.
 */
using System.Collections.Generic;

public class ItemGenerationHistory
{
    public ItemGeneratorConfigurationBlock GenerationConfigurationBlock;
    public List<KeyValuePair<ItemObjectMutatorStack, ItemGeneratorConfigurationBlock>> ModifierStack;

    public void AddModifier(ItemObjectMutatorStack modifier, ItemGeneratorConfigurationBlock configBlock)
    {
        if (ModifierStack == null)
        {
            ModifierStack = new List<KeyValuePair<ItemObjectMutatorStack, ItemGeneratorConfigurationBlock>>();
        }

        ModifierStack.Add(new KeyValuePair<ItemObjectMutatorStack, ItemGeneratorConfigurationBlock>(modifier, configBlock));
    }

    public void OnDestroy(ItemGeneratorAsset generator)
    {
        generator.DisposeConfigurationBlock(GenerationConfigurationBlock);
        GenerationConfigurationBlock = null;

        if (ModifierStack != null)
        {
            for (int i = 0; i < ModifierStack.Count; ++i)
            {
                var modifier = ModifierStack[i];

                // Each modifier block is disposed by the mutator stack recorded with it, not by
                // the generator.
                modifier.Key.DisposeConfigurationBlock(modifier.Value);
            }
            ModifierStack.Clear();
            ModifierStack = null;
        }
    }

    public int GetModifierCount()
    {
        // Zero when no modifier has ever been added.
        return ModifierStack?.Count ?? 0;
    }

    public ItemGenerationHistory Clone()
    {
        ItemGenerationHistory clonedHistory = new ItemGenerationHistory();
        clonedHistory.GenerationConfigurationBlock = GenerationConfigurationBlock;
        // The pair list is copied, but the configuration blocks inside it are the same objects as
        // the source's, so disposing one history's blocks affects the other.
        clonedHistory.ModifierStack = ModifierStack != null ? new List<KeyValuePair<ItemObjectMutatorStack, ItemGeneratorConfigurationBlock>>(ModifierStack) : null;

        return clonedHistory;
    }

    public bool HasMutator(ItemObjectMutatorStack mutator)
    {
        if (ModifierStack == null)
        {
            return false;
        }

        for (int i = 0; i < ModifierStack.Count; i++)
        {
            // Matches on the mutator key only and ignores the paired block.
            if (ModifierStack[i].Key == mutator)
            {
                return true;
            }
        }

        return false;
    }
}
