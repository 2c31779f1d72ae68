/*
 * Serializable plan for one drop: the generator asset, a count, a non-serialized blueprint flag
 * and an optional tree rolled for nested contents.
 */
using System;
using Items.ItemGenerationTypes.Manager;
using ParadoxNotion.Design;
using ParadoxNotion.Serialization;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Items.ItemGenerationTypes.Loot
{
	[Serializable]
	[SDKScript]
	public class LootConfigSimple
	{
		public ItemGeneratorAsset Item;
		[NonSerialized]
		public bool AsBlueprint = false;

        public LootTreeNodeBase ChildItemsTree = null;

		public int Count = 1;
    }
}
