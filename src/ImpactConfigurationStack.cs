/*
 * Keeps a list of impact behaviors of any derived type inside an asset. The list itself is not
 * serialized. Before serialization each behavior becomes a row holding its assembly-qualified type
 * name and its JSON. After deserialization the list is rebuilt from those rows in the same order.
 */
using System;
using System.Collections.Generic;
using ParadoxNotion.Design;
using ParadoxNotion.Serialization;
using UnityEngine;

[SDKScript(Full = true)]
[CreateAssetMenu(fileName = "ImpactConfigurationStack", menuName = "Assets/Weapons/ImpactConfigurationStack")]
[HurtDBPublish]
public class ImpactConfigurationStack : HurtDataBaseScriptableObject, ISerializationCallbackReceiver
{
	[NonSerialized]
	[AllowDerived]
	public List<BaseImpactBehavior> Components = new List<BaseImpactBehavior>();

	public List<DerivedComponentJsonDataRow> ComponentJsonData = new List<DerivedComponentJsonDataRow>();

	public virtual void OnBeforeSerialize()
	{
		// Rows are rebuilt from scratch each time, so removed behaviors leave no stale entries.
		ComponentJsonData.Clear();
		foreach (BaseImpactBehavior component in Components)
		{
			Type type = component.GetType();
			DerivedComponentJsonDataRow derivedComponentJsonDataRow = new DerivedComponentJsonDataRow
			{
				AssemblyQualifiedName = type.AssemblyQualifiedName
			};
			// The row's SerializedObjects list goes to the serializer here and comes back to
			// Deserialize on load, keeping object references paired with the JSON.
			derivedComponentJsonDataRow.JsonText = JSONSerializer.Serialize(type, component, full: false, derivedComponentJsonDataRow.SerializedObjects);
			ComponentJsonData.Add(derivedComponentJsonDataRow);
		}
	}

	public virtual void OnAfterDeserialize()
	{
		// Clearing first stops repeated deserialization from duplicating behaviors.
		Components.Clear();
		if (ComponentJsonData == null)
		{
			return;
		}
		foreach (DerivedComponentJsonDataRow ComponentJsonDatum in ComponentJsonData)
		{
			// Any exception from a row is logged against this asset and that row is skipped, so
			// later rows still load.
			try
			{
				Type type = Type.GetType(ComponentJsonDatum.AssemblyQualifiedName);
				Components.Add((BaseImpactBehavior)JSONSerializer.Deserialize(type, ComponentJsonDatum.JsonText, ComponentJsonDatum.SerializedObjects));
			}
			catch (Exception exception)
			{
				Debug.LogException(exception, this);
			}
		}
	}
}
