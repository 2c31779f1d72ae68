/*
 * Runs a fabricator that turns the blueprint item in storage slot 0 into copies of the items
 * stored inside it. A client asks through BeginCraftingClient, which checks ingredients locally.
 * The server's BeginCraftingServer then creates a CraftItemServer iterator, which Think advances
 * once per tick instead of Unity's coroutine runner. The iterator consumes ingredients, wears the
 * blueprint, records start and end in network server time, keeps the machine powered until the
 * end, then hands out clones of the nested items and clears itself. GetProgress reads the same
 * timestamps, which are also persisted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Oxide.Core;
using uLink;

public class FabricatorMachine : BaseMachine<FabricatorMachine>
{
	public FabricatorMachine.FabricatorSettings Settings = new FabricatorMachine.FabricatorSettings();

	public bool BeginCraftingClient()
	{
		// This is a client-side pre-check; the server repeats CanCraft before taking anything.
		if (!this.CanCraft(this.Storage.GetSlot(0)))
		{
			return false;
		}
		base.RPC("BeginCraftingServer", uLink.RPCMode.Server, new object[0]);
		return true;
	}

	[uLink.RPC]
	private void BeginCraftingServer(uLink.NetworkMessageInfo info)
	{
		// Only one craft runs at a time: requests arriving while an iterator exists are ignored.
		if (this._currentCraftingCoroutine != null)
		{
			return;
		}
		this._currentCraftingCoroutine = this.CraftItemServer();
	}

	private bool CanCraft(ItemObject recipeObject)
	{
		if (recipeObject == null)
		{
			return false;
		}
		ItemComponentBlueprintStorage blueprint = recipeObject.GetComponent<ItemComponentBlueprintStorage>(false);
		if (blueprint == null)
		{
			Debug.LogError("Item in blueprint slot didn't have ItemComponentBlueprintStorage!");
			return false;
		}
		bool hasIngredients = true;
		for (int i = 0; i < blueprint.ResearchCost.Count; i++)
		{
			BlueprintIngredient blueprintIngredient = blueprint.ResearchCost[i];
			ItemGeneratorAsset itemGeneratorAsset;
			if (!Singleton<GlobalItemManager>.Instance.ItemGenerators.TryGetValue(blueprintIngredient.GeneratorId, out itemGeneratorAsset))
			{
				Debug.LogError(string.Format("Failed to find generator for recipe! GeneratorID was {0}", blueprintIngredient.GeneratorId));
			}
			else
			{
				// A missing ingredient makes the result false, but an ingredient with an unknown
				// generator is only logged and does not block crafting; an empty cost list always
				// passes.
				hasIngredients &= InventoryExtensions.HasItem(this.Storage, itemGeneratorAsset, blueprintIngredient.StackSize);
			}
		}
		if (!hasIngredients)
		{
			// The server notifies every player currently using the machine, while a client shows
			// the alert to its own player.
			if (uLink.Network.isServer)
			{
				IEnumerator<WorldItemInteractServer> currentlyUsingEnumerator = base.Usable.GetCurrentlyUsingEnumerator();
				while (currentlyUsingEnumerator.MoveNext())
				{
					if (currentlyUsingEnumerator.Current != null)
					{
						AlertManager.Instance.GenericTextNotificationServer("Alerts/Insufficient Resources", currentlyUsingEnumerator.Current.Owner);
					}
				}
			}
			else
			{
				AlertManager.Instance.GenericTextClient("Alerts/Insufficient Resources");
			}
		}
		return hasIngredients;
	}

	public float GetProgress()
	{
		double serverTime = uLink.NetworkTime.serverTime;
		if (serverTime > this._endCraftTime)
		{
			return 0f;
		}
		// Gives the fraction of the craft elapsed: start 100, end 160 and server time 130 give
		// 0.5. After the end time, including before any craft when both are 0, it reports 0.
		return (float)((serverTime - this._startCraftTime) / (this._endCraftTime - this._startCraftTime));
	}

	private IEnumerator CraftItemServer()
	{
		ItemObject recipeObject = this.Storage.GetSlot(0);
		// An empty slot or missing ingredients end the iteration on its first step, clearing the
		// field so Think stops advancing it.
		if (recipeObject == null)
		{
			this._currentCraftingCoroutine = null;
		}
		else if (!this.CanCraft(recipeObject))
		{
			this._currentCraftingCoroutine = null;
		}
		else
		{
			ItemComponentDurabilityStorage durabilityComponent = recipeObject.GetComponent<ItemComponentDurabilityStorage>(false);
			if (durabilityComponent != null)
			{
				if (durabilityComponent.IsBroken())
				{
					this._currentCraftingCoroutine = null;
					yield break;
				}
				// Applies wear of 1 to the blueprint on each craft; a broken blueprint is refused
				// before any ingredients are taken.
				durabilityComponent.TriggerWear(recipeObject, 1f, null, null);
			}
			this.ConsumeItems(recipeObject);
			this._startCraftTime = uLink.NetworkTime.serverTime;
			// The CraftTime curve is always read at 0 here, then scaled by the blueprint's rarity.
			this._endCraftTime = this._startCraftTime + this.Settings.GetCraftTime(0f, recipeObject.GetRarity());
			base.Powered = true;
			this.InvalidateServer();
			while (uLink.NetworkTime.serverTime < this._endCraftTime)
			{
				// Each Think tick resumes here until network server time passes the end time.
				yield return null;
			}
			ItemComponentItemStorage storage = recipeObject.GetComponent<ItemComponentItemStorage>(false);
			foreach (ItemObject itemObject in storage.NestedItems)
			{
				if (!(itemObject == null))
				{
					ItemObject clone = Singleton<GlobalItemManager>.Instance.CloneItem(itemObject);
					if (!this.Storage.GiveItemServer(clone, 1, 1, true, false))
					{
						// Clones that the storage refuses are dropped into the world instead.
						GlobalItemManager.SpawnWorldItem(clone, this.Storage);
					}
				}
			}
			// If the wear broke the blueprint, it is removed from storage and destroyed.
			if (durabilityComponent != null && durabilityComponent.IsBroken())
			{
				InventoryUtilities.RemoveItem(this.Storage, recipeObject);
				Singleton<GlobalItemManager>.Instance.DestroyItem(recipeObject, false);
			}
			base.Powered = false;
			this.InvalidateServer();
			this._currentCraftingCoroutine = null;
			yield break;
		}
		yield break;
	}

	private void ConsumeItems(ItemObject recipeObject)
	{
		ItemComponentBlueprintStorage blueprint = recipeObject.GetComponent<ItemComponentBlueprintStorage>(false);
		for (int i = 0; i < blueprint.ResearchCost.Count; i++)
		{
			BlueprintIngredient blueprintIngredient = blueprint.ResearchCost[i];
			ItemGeneratorAsset itemGeneratorAsset;
			if (!Singleton<GlobalItemManager>.Instance.ItemGenerators.TryGetValue(blueprintIngredient.GeneratorId, out itemGeneratorAsset))
			{
				Debug.LogError(string.Format("Failed to find generator for recipe! GeneratorID was {0}", blueprintIngredient.GeneratorId));
			}
			else
			{
				InventoryUtilities.ConsumeItem(this.Storage, itemGeneratorAsset, blueprintIngredient.StackSize);
			}
		}
		this.Storage.Invalidate(false);
	}

	private void RefundItems(ItemObject recipeObject)
	{
		ItemComponentBlueprintStorage blueprint = recipeObject.GetComponent<ItemComponentBlueprintStorage>(false);
		for (int i = 0; i < blueprint.ResearchCost.Count; i++)
		{
			BlueprintIngredient blueprintIngredient = blueprint.ResearchCost[i];
			ItemGeneratorAsset itemGeneratorAsset;
			if (!Singleton<GlobalItemManager>.Instance.ItemGenerators.TryGetValue(blueprintIngredient.GeneratorId, out itemGeneratorAsset))
			{
				Debug.LogError(string.Format("Failed to find generator for recipe! GeneratorID was {0}", blueprintIngredient.GeneratorId));
			}
			else
			{
				// Each ingredient is recreated at its listed stack size and returned, spilling
				// into the world when storage has no room.
				ItemObject itemObject = Singleton<GlobalItemManager>.Instance.CreateItem(itemGeneratorAsset, blueprintIngredient.StackSize);
				if (!this.Storage.GiveItemServer(itemObject, 0, int.MaxValue, false, false))
				{
					GlobalItemManager.SpawnWorldItem(itemObject, this.Storage);
				}
			}
		}
	}

	public override void SerializeForSave(uLink.BitStream stream)
	{
		base.SerializeForSave(stream);
		stream.WriteDouble(this._startCraftTime);
		stream.WriteDouble(this._endCraftTime);
	}

	public override void DeSerializeForSave(uLink.BitStream stream)
	{
		base.DeSerializeForSave(stream);
		this._startCraftTime = stream.ReadDouble();
		this._endCraftTime = stream.ReadDouble();
	}

	protected override float Think(float tickSize)
	{
		if (this._currentCraftingCoroutine != null)
		{
			// Each call runs the iterator up to its next yield.
			this._currentCraftingCoroutine.MoveNext();
			return 0.1f;
		}
		return 0f;
	}

	private IEnumerator _currentCraftingCoroutine;

	private double _startCraftTime;

	private double _endCraftTime;

	[Serializable]
	public class FabricatorSettings
	{
		public float GetCraftTime(float diff, ERarity rarity)
		{
			// Base time comes from the CraftTime curve at diff; Common and any rarity not listed
			// keep it unchanged. A curve value of 10 for a Rare blueprint gives 20 with the
			// default multiplier.
			float time = this.CraftTime.Evaluate(diff);
			switch (rarity)
			{
			case ERarity.Uncommon:
				time *= this.UncommonMultiplier;
				break;
			case ERarity.Rare:
				time *= this.RareMultiplier;
				break;
			case ERarity.Legendary:
				time *= this.LegendaryMultiplier;
				break;
			case ERarity.Unique:
				time *= this.UniqueMultiplier;
				break;
			}
			return time;
		}

		public AnimationCurve CraftTime;

		public float UncommonMultiplier = 1.5f;

		public float RareMultiplier = 2f;

		public float LegendaryMultiplier = 3f;

		public float UniqueMultiplier = 4f;
	}
}
