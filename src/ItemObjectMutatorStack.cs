/*
 * A database asset holding an ordered list of item mutators. The interface list is stored for
 * Unity as JSON rows. Before serialization, each non-null mutator is written with its
 * assembly-qualified type name. After deserialization, the rows are rebuilt into mutators in the
 * same order. Apply runs each mutator on the item in list order. The asset also holds a
 * spawn-source configuration block: a copy can be taken from the instance pool and released back
 * to it, a block can be written to a network bit stream, and the asset's own block can be read
 * from one.
 */
using System.Collections.Generic;
using System.Text;
using ParadoxNotion.Design;
using ParadoxNotion.Serialization;
using uLink;
using UnityEngine;

[SDKScript(Full = true, QuickAction = "OpenInItemBuilder")]
[HurtDBPublish]
[CreateAssetMenu(menuName = "Items/Item Mutator Stack")]
public class ItemObjectMutatorStack : HurtDataBaseScriptableObject, ISerializationCallbackReceiver
{
  public int ModifierId;

  [System.NonSerialized]
  [AllowDerived]
  public List<IItemMutator> Components = new List<IItemMutator>();

  [HideInInspector]
  public List<DerivedComponentJsonDataRow> ComponentsJson = new List<DerivedComponentJsonDataRow>();

  [HideInInspector]
  public ItemGeneratorConfigurationBlockSpawnSource ConfigBlock = new ItemGeneratorConfigurationBlockSpawnSource();

  public void OnBeforeSerialize()
  {
    ComponentsJson.Clear();

    for (var i = 0; i < Components.Count; i++)
    {
      var mutator = Components[i];
      // Null entries are dropped here, so a save and load cycle removes them and moves later
      // mutators up.
      if (mutator == null)
        continue;

      var type = mutator.GetType();
      var newRow = new DerivedComponentJsonDataRow
      {
        AssemblyQualifiedName = type.AssemblyQualifiedName,
      };
      newRow.JsonText = JSONSerializer.Serialize(type,
        mutator,
        false,
        newRow.SerializedObjects);
      ComponentsJson.Add(newRow);
    }
  }

  public void OnAfterDeserialize()
  {
    Components.Clear();
    if (ComponentsJson == null)
      return;

    // There is no exception handling here. A row whose deserialization throws ends the loop, and
    // the rows after it are not loaded.
    for (var i = 0; i < ComponentsJson.Count; i++)
    {
      var mutator = ComponentsJson[i];
      Components.Add((IItemMutator)JSONSerializer.Deserialize(System.Type.GetType(mutator.AssemblyQualifiedName),
        mutator.JsonText,
        mutator.SerializedObjects));
    }
  }

  public void Apply(ItemObject item, SpawnEventSourceData sourceData, HurtRandom random)
  {
    for (var i = 0; i < Components.Count; i++)
    {
      Components[i].Apply(item, sourceData, random);
    }
  }

  public virtual ItemGeneratorConfigurationBlock CloneConfigurationBlock()
  {
    // The block comes from the shared pool and is filled from this asset's ConfigBlock. Pass it to
    // DisposeConfigurationBlock when done.
    var block = Singleton<ClassInstancePool>.Instance.GetNewInstance<ItemGeneratorConfigurationBlockSpawnSource>();
    ConfigBlock.CopyTo(block);
    return block;
  }

  public virtual void WriteConfigurationBlock(uLink.BitStream stream, ItemGeneratorConfigurationBlock configurationBlock)
  {
    // A null block writes nothing to the stream.
    if (configurationBlock == null)
      return;

    configurationBlock.WriteFull(stream);
  }

  public virtual void ReadConfigurationBlock(uLink.BitStream stream)
  {
    // Reads into the asset's own ConfigBlock rather than into a pooled copy. Nothing is read when
    // ConfigBlock is null.
    ConfigBlock?.ReadFull(stream);
  }

  public virtual void DisposeConfigurationBlock(ItemGeneratorConfigurationBlock config)
  {
    if (config == null)
      return;

    // The release uses the same spawn-source type that CloneConfigurationBlock requests from the
    // pool.
    Singleton<ClassInstancePool>.Instance.ReleaseInstance(typeof(ItemGeneratorConfigurationBlockSpawnSource), config);
  }

  public string GetDescriptionText()
  {
    var builder = new StringBuilder();
    for (int i = 0; i < Components.Count; i++)
    {
      var mutator = Components[i];
      var target = mutator.GetDescriptionText();
      // Mutators that return null add no line. Each described mutator contributes one line, ending
      // in a newline.
      if (target != null)
        builder.AppendLine(target);
    }

    return builder.ToString();
  }
}
