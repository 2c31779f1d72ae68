/*
 * Asset that owns a root roll group node and passes loot rolls on to it. The root is a polymorphic
 * node type, so Unity's serialization callbacks store it as JSON tagged with its
 * assembly-qualified type name. After loading, Root is rebuilt from that text, which makes the
 * JSON row the persisted form.
 */
using System;
using System.Collections.Generic;
using Items.ItemGenerationTypes.Manager;
using ParadoxNotion.Design;
using ParadoxNotion.Serialization;
using UnityEngine;

namespace Items.ItemGenerationTypes.Loot
{
	[SDKScript(Full = true)]
	[CreateAssetMenu(menuName = "Items/LootTree")]
	[HurtDBPublish]
	public class LootTree : HurtDataBaseScriptableObject, ISerializationCallbackReceiver
	{
		[AllowDerived] public LootTreeNodeRollGroup Root = new LootTreeNodeRollGroup();

		[SerializeField, HideInInspector] public DerivedComponentJsonDataRow TreeJsonData = new DerivedComponentJsonDataRow();
		
		public void ExecuteLootRoll(HurtRandom random, List<LootConfigSimple> items, SpawnEventSourceData sourceData)
		{
            Root.ExecuteLootRoll(random, items, sourceData);
		}
        
        public void OnBeforeSerialize()
        {
            if (Root != null)
            {
                var targetType = Root.GetType();

                var entry = new DerivedComponentJsonDataRow
                {
                    AssemblyQualifiedName = targetType.AssemblyQualifiedName,
                    
                };
                
                // Serialized against the runtime type so fields of derived node classes survive,
                // with entry.SerializedObjects passed along for object references.
                entry.JsonText = JSONSerializer.Serialize(targetType, Root, false, entry.SerializedObjects);
                    
                TreeJsonData = entry;
            }
        }
        public void OnAfterDeserialize()
        {
            if (TreeJsonData == null || TreeJsonData.AssemblyQualifiedName == null)
            {
                return;
            }
            
            Root = (LootTreeNodeRollGroup)JSONSerializer.Deserialize(Type.GetType(this.TreeJsonData.AssemblyQualifiedName), TreeJsonData.JsonText, this.TreeJsonData.SerializedObjects);
            // Validate runs after every load; the base version gives a fresh Guid to any node
            // whose Guid is empty.
            Root.Validate();
        }
	}
}
