/*
 * A ScriptableObject asset that holds a list of polymorphic configuration components. Unity cannot
 * serialise that list directly, so the live list sits in a non-serialised field and is mirrored
 * into JSON rows. Unity calls OnBeforeSerialize to refill ComponentsJSON from Components, and
 * OnAfterDeserialize to rebuild Components from those rows in the same order. The accessors scan
 * the live list from the start and match by type, either against the component interface or
 * against any class type.
 */
using System;
using System.Collections.Generic;

using Pathfinding.Serialization.JsonFx;

using ParadoxNotion.Design;
using ParadoxNotion.Serialization;

using UnityEngine;

[CreateAssetMenu(menuName = "Assets/Construction/Construction Configuration")]
public class ConstructionConfiguration : ScriptableObject, ISerializationCallbackReceiver, IComponentizedObject<IConstructionConfigurationComponent>
{
    /// <summary>
    /// Live components. Unity does not serialise this list itself; it is rebuilt from
    /// ComponentsJSON each time the asset is deserialised.
    /// </summary>
    [NonSerialized, AllowDerived]
    List<IConstructionConfigurationComponent> Components = new List<IConstructionConfigurationComponent>();
    /// <summary>
    /// Serialised mirror of Components, hidden from the inspector: one row per component, holding
    /// its type name, its JSON text and its referenced objects.
    /// </summary>
    [SerializeField, HideInInspector]
    List<DerivedComponentJsonDataRow> ComponentsJSON = new List<DerivedComponentJsonDataRow>();

    //
    // Accessors
    //

    public T GetComponent<T>(bool throwError = false) 
        where T : IConstructionConfigurationComponent
    {
        // The scan runs in list order and the first match wins, so of two components of the same
        // type only the earlier one is returned. With no match it returns default, which is null
        // for reference types.
        foreach (var component in Components)
        {
            if (component is T target)
                return target;
        }

        return default(T);
    }
    public IList<T> GetComponents<T>(IList<T> cache = null)
        where T : IConstructionConfigurationComponent
    {
        // A cache passed in by the caller is appended to and never cleared, so a reused list keeps
        // its earlier entries.
        if(cache == null)
            cache = new List<T>();

        foreach (var component in Components)
        {
            if (component is T target)
                cache.Add(target);
        }

        return cache;
    }
    /// <summary>
    /// Uses the same scan as GetComponent, but T may be any class type, so lookups can go through
    /// interfaces that do not derive from IConstructionConfigurationComponent.
    /// </summary>
    public T GetComponentByInterface<T>()
        where T : class
    {
        foreach (var component in Components)
        {
            if (component is T target)
                return target;
        }

        return null;
    }
    public IList<T> GetComponentsByInterface<T>(IList<T> cache = null)
        where T : class
    {
        if (cache == null)
            cache = new List<T>();

        foreach (var component in Components)
        {
            if (component is T target)
                cache.Add(target);
        }

        return cache;
    }

    //
    // Serialization
    //

    public void OnBeforeSerialize()
    {
        // Cleared first so the rows always mirror the current component list exactly, in the same
        // order.
        ComponentsJSON.Clear();
        foreach (var component in Components)
        {
            var row = new DerivedComponentJsonDataRow()
            {
                AssemblyQualifiedName = component.GetType().AssemblyQualifiedName
            };

            // The row's SerializedObjects list goes to the serializer with the component, and
            // OnAfterDeserialize hands the same list back when rebuilding it.
            row.JsonText = JSONSerializer.Serialize(component.GetType(), component, false, row.SerializedObjects);
            ComponentsJSON.Add(row);
        }
    }

    public void OnAfterDeserialize()
    {
        Components.Clear();
        foreach (DerivedComponentJsonDataRow row in ComponentsJSON)
        {
            // The stored assembly-qualified name resolves the concrete type, so each row is
            // rebuilt as its own derived class rather than as the interface.
            var component = JSONSerializer.Deserialize
            (
                Type.GetType(row.AssemblyQualifiedName),
                row.JsonText,
                row.SerializedObjects
            );

            Components.Add((IConstructionConfigurationComponent)component);
        }
    }
}
