/*
 * An item generator asset whose component list is stored for Unity as JSON rows. Before
 * serialization, each component becomes one row holding its assembly-qualified type name and its
 * JSON text. After deserialization, each row is turned back into a component instance.
 * SharedComponents builds a list once, with the data provider first and these components after it,
 * and then builds the lookup. Items generated here are stamped with this asset as their generator.
 */
using System;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using ParadoxNotion.Design;
using ParadoxNotion.Serialization;
using uLink;
using UnityEngine;
using Random = System.Random;

[SDKScript(Full = true)]
[CreateAssetMenu(fileName = "ItemGeneratorStatic", menuName = "Items/Item Generator Static")]
public class ItemGeneratorStaticAsset : ItemGeneratorAsset, ISerializationCallbackReceiver
{
  [System.NonSerialized]
  [AllowDerivedAttribute]
  public List<ItemComponentBase> Components = new List<ItemComponentBase>();
  public List<DerivedComponentJsonDataRow> ComponentJsonData = new List<DerivedComponentJsonDataRow>();
  public virtual void OnBeforeSerialize()
  {
    ComponentJsonData.Clear();
    foreach (var component in Components)
    {
      var type = component.GetType();
      var newRow = new DerivedComponentJsonDataRow
      {
        AssemblyQualifiedName = type.AssemblyQualifiedName,
      };
      // The row's SerializedObjects collection is handed to the serializer along with the JSON. It
      // is passed back with the same text in OnAfterDeserialize.
      newRow.JsonText = JSONSerializer.Serialize(type, component, false, newRow.SerializedObjects);;

      ComponentJsonData.Add(newRow);
    }
  }

  public virtual void OnAfterDeserialize()
  {
    Components.Clear();
    if (ComponentJsonData == null)
      return;

    foreach (var serializedComponent in ComponentJsonData)
    {
      // A row whose deserialization throws is logged against this asset and skipped, so the
      // remaining rows still load.
      try
      {
        var component = (ItemComponentBase)JSONSerializer.Deserialize(Type.GetType(serializedComponent.AssemblyQualifiedName), serializedComponent.JsonText, serializedComponent.SerializedObjects);
        Components.Add(component);
      }
      catch (Exception exception)
      {
        Debug.LogException(exception, this);
      }
    }
  }

  public override List<ItemComponentBase> SharedComponents
  {
    get
    {
      // The list is built only on first access. Later calls return the cached list as it is.
      if (SharedComponentsInternal == null)
      {
        SharedComponentsInternal = new List<ItemComponentBase>();

        // Add data provider first
        SharedComponentsInternal.Add(DataProvider);
        SharedComponentsInternal.AddRange(Components);

        // The lookup is built only after the provider and all components are in the list.
        BuildSharedLookup();
      }

      return SharedComponentsInternal;
    }
  }

  public override void GenerateItem(ItemObject item)
  {
    base.GenerateItem(item);

    // Mark the generator on the item
    item.Generator = this;
  }
}
