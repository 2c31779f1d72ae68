/*
 * Base asset for item generators. It holds shared components, always including DataProvider, and a
 * pooled configuration block that each generated item receives a copy of. SharedComponents builds
 * its list lazily and then fills SharedComponentLookup, so GetComponent<T> is a dictionary lookup,
 * while the interface searches scan the list from the end. The configuration block is taken from
 * the ClassInstancePool in OnEnable, only when the pool exists and GetConfigurationType returns a
 * type. Clones and disposals use the same pool and type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BitStream = uLink.BitStream;

[Serializable]
[HurtDBPublish]
[SDKScript(Full = true)]
public abstract class ItemGeneratorAsset : HurtDataBaseScriptableObject, IItemComponentObject
{
    [HideInInspector]
    public int GeneratorId;
    /// <summary>
    /// Maps each component's type and every base type to the component. Later components overwrite
    /// earlier ones, so with two components deriving ItemComponentBase, that key returns the last
    /// one.
    /// </summary>
    public Dictionary<Type, ItemComponentBase> SharedComponentLookup;

    public ItemComponentDataProvider DataProvider = new ItemComponentDataProvider();

    protected List<ItemComponentBase> SharedComponentsInternal;
    
    private Type ConfigurationType;
    private ItemGeneratorConfigurationBlock ConfigurationBlock;

    public bool IsBlueprint;

    public ERarity MinRarity;
    public ERarity MaxRarity;

    public override string ToString()
    {
        return name;
    }

    public virtual bool IsStackable()
    {
        // A max stack size of 1 or less means the item cannot stack.
        return DataProvider.MaxStackSize > 1;
    }

    public virtual List<ItemComponentBase> SharedComponents
    {
        get
        {
            if (SharedComponentsInternal == null)
            {
                // The list is assigned before BuildSharedLookup runs, because that method reads
                // SharedComponents again and would otherwise re-enter this branch.
                SharedComponentsInternal = new List<ItemComponentBase>();
                SharedComponentsInternal.Add(DataProvider);

                BuildSharedLookup();
            }

            return SharedComponentsInternal;
        }
    }

    public override void OnEnable()
    {
        // Without a class pool, no configuration block is created and base OnEnable is skipped
        // too.
        if (!Singleton<ClassInstancePool>.HasInstance())
        {
            return;
        }

        base.OnEnable();

        ConfigurationType = GetConfigurationType();

        if (ConfigurationType != null)
        {
            ConfigurationBlock = (ItemGeneratorConfigurationBlock)Singleton<ClassInstancePool>.Instance.GetNewInstance(ConfigurationType);
        }
    }

    public virtual ItemGeneratorConfigurationBlock CloneConfigurationBlock()
    {
        if (ConfigurationType == null)
        {
            return null;
        }

        // Each clone is a fresh pooled instance filled from the generator's block, so the
        // generator's own block is never given to an item.
        var blockToClone = (ItemGeneratorConfigurationBlock)Singleton<ClassInstancePool>.Instance.GetNewInstance(ConfigurationType);
        ConfigurationBlock.CopyTo(blockToClone);

        return blockToClone;
    }

    public virtual void WriteConfigurationBlock(BitStream stream, ItemGeneratorConfigurationBlock configurationBlock)
    {
        if (configurationBlock != null) {
            configurationBlock.WriteFull(stream);
        }
    }

    /// <summary>
    /// Reads into the generator's own block, not into an item's block.
    /// </summary>
    public virtual void ReadConfigurationBlock(BitStream stream)
    {
        if (ConfigurationBlock != null) {
            ConfigurationBlock.ReadFull(stream);
        }
    }

    public virtual void DisposeConfigurationBlock(ItemGeneratorConfigurationBlock config)
    {
        // Blocks are released to the pool under this generator's configuration type.
        if (config == null || ConfigurationType == null)
        {
            return;
        }

        Singleton<ClassInstancePool>.Instance.ReleaseInstance(ConfigurationType, config);
    }

    protected virtual Type GetConfigurationType()
    {
        return null;
    }

    public virtual void ResetConfigurationBlock()
    {
    }

    public virtual void InitState()
    {
    }

    
    protected void BuildSharedLookup()
    {
        SharedComponentLookup = new Dictionary<Type, ItemComponentBase>();

        foreach (var comp in SharedComponents)
        {
            var t = comp.GetType();

            SharedComponentLookup[comp.GetType()] = comp;

            // Every ancestor up to System.Object is registered, so
            // GetComponent<ItemComponentBase>() resolves as well.
            while (t.BaseType != null)
            {
                SharedComponentLookup[t.BaseType] = comp;
                t = t.BaseType;
            }
        }
    }

    public void SetConfigurationFromItem(ItemObject original)
    {
        if (!original.HasGenerationHistory() || original.GenerationHistory.GenerationConfigurationBlock == null)
        {
            return;
        }
        
        // Copies the item's block into the generator's shared block, which later
        // CloneConfigurationBlock calls hand out to new items.
        original.GenerationHistory.GenerationConfigurationBlock.CopyTo(ConfigurationBlock);
    }

    public T GetConfigurationBlock<T>() where T : ItemGeneratorConfigurationBlock
    {
        // The cast throws if T does not match the block's type, and a null block returns null.
        return (T)ConfigurationBlock;
    }

    public IList<T> GetComponents<T>(IList<T> buffer = null) where T : ItemComponentBase
    {
        for (int i = SharedComponents.Count - 1; i >= 0; i--)
        {
            T comp = (SharedComponents[i] as T);

            if (comp != null)
            {
                if (buffer == null)
                {
                    buffer = new List<T>();
                }

                buffer.Add(comp);
            }
        }

        return buffer;
    }

    public T GetComponent<T>(bool errorIfMissing = false) where T : ItemComponentBase
    {
        if (SharedComponents == null)
        {
            return null;
        }

        ItemComponentBase comp;
        // Only exact and base class types are keys, so interface types must go through
        // GetComponentByInterface.
        if (SharedComponentLookup.TryGetValue(typeof(T), out comp))
        {
            return (T)comp;
        }
        else
        {
            if (errorIfMissing)
            {
                Debug.LogError(string.Format("Could not find component {0} on ItemGenerator {1}", typeof(T).Name, name));
            }
            return null;
        }
    }

    public T GetComponentByInterface<T>() where T : class
    {
        if (SharedComponents == null)
        {
            return null;
        }

        for (int i = SharedComponents.Count - 1; i >= 0; i--)
        {
            T comp = (SharedComponents[i] as T);
            if (comp != null)
            {
                return comp;
            }
        }

        return null;
    }

    public IList<T> GetComponentsByInterface<T>(IList<T> cache = null) where T : class
    {
        if (SharedComponents == null)
        {
            return cache;
        }

        // The cache is appended to rather than cleared, and it stays null when nothing matches and
        // none was passed.
        for (int i = SharedComponents.Count - 1; i >= 0; i--)
        {
            T comp = (SharedComponents[i] as T);

            if (comp != null)
            {
                if (cache == null)
                {
                    cache = new List<T>();
                }

                cache.Add(comp);
            }
        }

        return cache;
    }
    
    public virtual void GenerateItem(ItemObject newItem)
    {
        if (ConfigurationBlock != null)
        {
            // Only generators with a configuration block give items a history. The history comes
            // from the pool and holds a freshly cloned block.
            newItem.GenerationHistory = Singleton<ClassInstancePool>.Instance.GetNewInstance<ItemGenerationHistory>();
            newItem.GenerationHistory.GenerationConfigurationBlock = CloneConfigurationBlock();
        }
    }
}
