/*
 * A data asset that builds an entity's fluid stats from a list of stat definitions, each of which
 * adds one or more cloned effects to an EntityStats. The definitions are polymorphic, so Unity
 * serialization goes through JSON rows that record each concrete type, and OnAfterDeserialize
 * rebuilds the list from those rows. After proxy references resolve, a builder with
 * MergeIntoBuilder set appends its own definitions to that builder's list.
 */
using System;
using System.Collections.Generic;
using ParadoxNotion.Design;
using ParadoxNotion.Serialization;
using UnityEngine;

[CreateAssetMenu(menuName = "Assets/EntityStats/Stat Builder")]
[SDKScript(Full = true)]
[HurtDBPublish]
[ResolveProxyReferences]
public class EntityStatsBuilder : ScriptableObject, ISerializationCallbackReceiver, IPostProxyResolutionCallback {
    [AllowDerived]
    [ReorderableList]
    public List<StatDefinition> StatDefinitions = new List<StatDefinition>();

    public EntityStatsBuilder MergeIntoBuilder;

    [HideInInspector]
    public List<DerivedComponentJsonDataRow> ComponentJsonData = new List<DerivedComponentJsonDataRow>();

    public void Build(EntityStats entity)
    {
        // An exception from one definition is logged with the builder's name and the loop moves
        // on, so one bad definition does not stop the rest.
        for (int index = 0; index < StatDefinitions.Count; index++)
        {
            try
            {
                StatDefinitions[index].Build(entity);
            }
            catch (Exception e)
            {
                Debug.Log("Exception in builder " + this.name);
                Debug.LogException(e);
            }
        }
    }
    
    public void OnBeforeSerialize() {
        ComponentJsonData.Clear();
        foreach (StatDefinition jse in StatDefinitions) {
            Type derivedType = jse.GetType();
            var row = new DerivedComponentJsonDataRow
            {
                AssemblyQualifiedName = derivedType.AssemblyQualifiedName
            };
            row.JsonText = JSONSerializer.Serialize(derivedType, jse, false, row.SerializedObjects);
            ComponentJsonData.Add(row);
        }
    }

    public void OnAfterDeserialize() {
        StatDefinitions.Clear();
        if (ComponentJsonData == null) {
            return;
        }

        foreach (DerivedComponentJsonDataRow serializedJseFactory in ComponentJsonData) {
            // Each row is read back as the concrete type it was written as, using its stored
            // assembly-qualified name.
            StatDefinitions.Add((StatDefinition)JSONSerializer.Deserialize(Type.GetType(serializedJseFactory.AssemblyQualifiedName), serializedJseFactory.JsonText, serializedJseFactory.SerializedObjects));
        }
    }

    public void OnPostProxyResolution()
    {
        if (MergeIntoBuilder != null)
        {
            // The definitions are added by reference, not copied, and calling this again appends
            // them again.
            MergeIntoBuilder.StatDefinitions.AddRange(StatDefinitions);
        }
    }

    /// <summary>
    ///     A class for defining a stat. Each StatDefinition is interpreted individually
    ///     on an EntityStats before creation to build the final set of stats for an entity.
    /// </summary>
    public abstract class StatDefinition {
        public abstract void Build(EntityStats stats);
    }

    /// <summary>
    ///     The standard, basic implementation of a single stat definition.
    /// </summary>
    public class StandardStatDefinition : StatDefinition {
        [AllowDerived]
        public IEntityFluidEffect Effect;

        /// <summary>
        /// Throws when the key is missing, which EntityStatsBuilder.Build catches and logs. The
        /// clone is added, not the template.
        /// </summary>
        public override void Build(EntityStats stats) {
            if (Effect.GetEffectKey() == null)
            {
                throw new Exception("Effect Key was null!");
            }
            stats.AddFluidEffect(Effect.TryClone());
        }

        public override string ToString() {
            if (Effect == null) {
                return string.Empty;
            }

            EntityFluidEffectKey key = Effect.GetEffectKey();
            if (key == null) {
                return "Undefined Key";
            }
            return Effect.GetEffectKey().name;
        }
    }

    public class DuplicatedListStatDefinition : StatDefinition
    {
        [AllowDerived]
        public StandardEntityFluidEffect Effect;

        public List<EntityFluidEffectKey> KeyList = new List<EntityFluidEffectKey>();
         
        /// <summary>
        /// Reuses one template effect: each key is written into it and a clone is added for that
        /// key. After Build, the template is left holding the last key in the list.
        /// </summary>
        public override void Build(EntityStats stats)
        {
            foreach (var entityFluidEffectKey in KeyList)
            {
                Effect.EffectKey = entityFluidEffectKey;
                if (Effect.GetEffectKey() == null)
                {
                    throw new Exception("Effect Key was null!");
                } 
                stats.AddFluidEffect(Effect.TryClone());
            }
        }

        public override string ToString()
        {
            if (Effect == null)
            {
                return string.Empty;
            }
            // For three keys this reads "3 items".
            return KeyList.Count + " items";
        }
    }
}
