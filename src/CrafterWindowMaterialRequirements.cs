/*
 * Shows the materials for the crafter's selected recipe, scaled by the current craft count, and
 * lets the player step through the alternatives of a recipe group. SetTarget binds a Crafter and
 * subscribes to its craft-failed event. Invalidated then redraws the count input, the "n/m" index
 * bar and the child DisplaySlots, and skips the work when recipe, group index and count match the
 * last draw. The step methods change the group index on the crafter and raise its Invalidated
 * event. A failed craft pings the slots of the missing items.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[SDKScript(NoMethods=false)]
public class CrafterWindowMaterialRequirements : MonoBehaviour, IMachineUIComponent<Crafter>
{
	public GameObject MaterialListIndexBar;
	public Text MaterialListText;
	public InputField CraftCountInput;
	private Crafter _crafter;
	/// <summary>
	/// Recipe, group index and craft count from the last full redraw; _lastIndex is -1 when no
	/// multi-recipe group was shown.
	/// </summary>
	private ICraftable _currentCraftable;
	private int _lastIndex = 0;
	private int _lastCount;
	private List<DisplaySlot> _materialSlots = new List<DisplaySlot>();

	public void IncrementGroupIndex()
	{
		RecipeDefinitionGroup recipeDefinitionGroup = this._crafter.GetCurrentSelectedRecipe() as RecipeDefinitionGroup;
		if (recipeDefinitionGroup == null)
		{
			return;
		}
		// The new index is pushed to the crafter, and its Invalidated event is raised so this view
		// and any other listeners redraw.
		recipeDefinitionGroup.CurrentIndex++;
		this._crafter.SetRecipeSubIndex(recipeDefinitionGroup.CurrentIndex);
		this._crafter.Invalidated.Invoke();
	}

	public void DecrementGroupIndex()
	{
		RecipeDefinitionGroup recipeDefinitionGroup = this._crafter.GetCurrentSelectedRecipe() as RecipeDefinitionGroup;
		if (recipeDefinitionGroup == null)
		{
			return;
		}
		recipeDefinitionGroup.CurrentIndex--;
		this._crafter.SetRecipeSubIndex(recipeDefinitionGroup.CurrentIndex);
		this._crafter.Invalidated.Invoke();
	}

	public void Invalidated()
	{
		// Child slots are gathered on the first call only, while the list is still empty.
		if (this._materialSlots.IsNullOrEmpty<DisplaySlot>())
		{
			this._materialSlots.AddRange(base.GetComponentsInChildren<DisplaySlot>());
		}
		if (this._crafter == null)
		{
			return;
		}
		ICraftable currentSelectedRecipe = this._crafter.GetCurrentSelectedRecipe();
		if (currentSelectedRecipe == null)
		{
			return;
		}
		RecipeDefinitionGroup recipeDefinitionGroup = currentSelectedRecipe as RecipeDefinitionGroup;
		int currentCraftCount = this._crafter.GetCurrentCraftCount();
		// The redraw is skipped only when nothing shown has changed. For example, the same recipe
		// and index with the count going from 1 to 3 still redraws.
		if (this._currentCraftable == currentSelectedRecipe)
		{
			if (recipeDefinitionGroup == null || recipeDefinitionGroup.CurrentIndex == this._lastIndex)
			{
				if (this._lastCount == currentCraftCount)
				{
					return;
				}
			}
		}
		this._currentCraftable = currentSelectedRecipe;
		this._lastCount = currentCraftCount;
		if (this.CraftCountInput != null)
		{
			// The count input is shown only when the crafted item can stack.
			bool stackable = this._currentCraftable.GetGeneratorAsset().IsStackable();
			this.CraftCountInput.gameObject.SetActive(stackable);
			if (stackable)
			{
				this.CraftCountInput.text = currentCraftCount.ToString();
			}
		}
		if (recipeDefinitionGroup != null && recipeDefinitionGroup.Recipes.Count > 1)
		{
			this._lastIndex = recipeDefinitionGroup.CurrentIndex;
			this._crafter.SetRecipeSubIndex(recipeDefinitionGroup.CurrentIndex);
			this.MaterialListIndexBar.SetActive(true);
			// Shows a one-based position, so CurrentIndex 1 of 3 recipes reads "2/3".
			this.MaterialListText.text = string.Format("{0}/{1}", recipeDefinitionGroup.CurrentIndex + 1, recipeDefinitionGroup.Recipes.Count);
		}
		else
		{
			this._lastIndex = -1;
			this.MaterialListIndexBar.SetActive(false);
		}
		List<LootConfigSimple> craftingMaterials = this._currentCraftable.GetCraftingMaterials();
		int usedSlots = 0;
		// Materials with no item are skipped, so filled slots stay packed from index 0. Each
		// amount is the per-craft count times the craft count, e.g. 5 × 3 = 15.
		for (int i = 0; i < craftingMaterials.Count; i++)
		{
			LootConfigSimple lootConfigSimple = craftingMaterials[i];
			if (lootConfigSimple.Item != null)
			{
				this._materialSlots[usedSlots].SetGenerator(lootConfigSimple.Item, lootConfigSimple.Count * currentCraftCount);
				ItemSlotPing.Clear(this._materialSlots[usedSlots].RectTransform);
				usedSlots++;
			}
		}
		for (int j = usedSlots; j < this._materialSlots.Count; j++)
		{
			this._materialSlots[j].Clear();
			ItemSlotPing.Clear(this._materialSlots[j].RectTransform);
		}
	}

	public void SetTarget(Crafter target)
	{
		this._crafter = target;
		// Removing the handler before adding it stops a repeated SetTarget on the same crafter
		// from subscribing twice.
		this._crafter.OnCraftFailed -= new Crafter.CraftFailedEvent(this.OnCraftFailed);
		this._crafter.OnCraftFailed += new Crafter.CraftFailedEvent(this.OnCraftFailed);
	}

	private void OnCraftFailed(List<LootConfigSimple> missingMats)
	{
		for (int i = 0; i < missingMats.Count; i++)
		{
			LootConfigSimple lootConfigSimple = missingMats[i];
			for (int j = 0; j < this._materialSlots.Count; j++)
			{
				DisplaySlot displaySlot = this._materialSlots[j];
				// Only the first slot showing the missing item is pinged.
				if (displaySlot.GetGenerator() == lootConfigSimple.Item)
				{
					ItemSlotPing.Ping(displaySlot);
					break;
				}
			}
		}
	}

	public void Clear()
	{
		this._crafter = null;
	}
}
