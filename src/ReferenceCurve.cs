/*
 * A database asset that maps a float through an ordered chain of value mutators, each taking the
 * previous output as its input. The interface list is stored for Unity as JSON rows of type name
 * and text: written before serialization with nulls skipped, and rebuilt in order after
 * deserialization. A NaN result is logged with the curve name and the input, then replaced by 0.
 */
using System;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using ParadoxNotion.Design;
using ParadoxNotion.Serialization;
using UnityEngine;

[SDKScript(Full = true)]
[HurtDBPublish]
[CreateAssetMenu(menuName = "Assets/ReferenceCurve")]
public class ReferenceCurve : HurtDataBaseScriptableObject, ISerializationCallbackReceiver, IHurtDBYAMLDumpInManifest
{
  [System.NonSerialized]
  [AllowDerivedAttribute]
  [ReorderableList]
  public List<IValueMutator<float>> Components = new List<IValueMutator<float>>();

  [HideInInspector] 
  public List<DerivedComponentJsonDataRow> ComponentsJson = new List<DerivedComponentJsonDataRow>();

  public void OnBeforeSerialize()
  {
    ComponentsJson.Clear();

    for (var i = 0; i < Components.Count; i++)
    {
      var mutator = Components[i];
      // Null mutators are dropped, so they do not survive a save and load cycle.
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

    // A row that throws during deserialization aborts the loop, leaving the later rows unloaded.
    for (var i = 0; i < ComponentsJson.Count; i++)
    {
      var mutator = ComponentsJson[i];
      Components.Add((IValueMutator<float>)JSONSerializer.Deserialize(System.Type.GetType(mutator.AssemblyQualifiedName),
        mutator.JsonText,
        mutator.SerializedObjects));
    }
  }

  /// <summary>
  /// With mutators f then g, the result is g(f(x)). An empty list returns the input unchanged,
  /// except that a NaN input becomes 0.
  /// </summary>
  public float Calculate(float sourceValue)
  {
    var initialValue = sourceValue;

    for (var i = 0; i < Components.Count; i++)
    {
      var mutator = Components[i];
      // A null entry is skipped, so it passes the value through untouched.
      if (mutator == null)
        continue;

      sourceValue = mutator.Calculate(sourceValue);
    }

    // Only NaN is replaced; infinities are returned as they are.
    if (float.IsNaN(sourceValue))
    {
      Debug.LogError($"Curve {name} returning NaN from input {initialValue}. Setting to 0 instead", this);
      sourceValue = 0;
    }

    return sourceValue;
  }
}
