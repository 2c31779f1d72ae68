/*
 * Keeps a pool of recipe buttons in sync with the bound crafter's recipe definitions and shows the
 * selected recipe's output item. SetTarget and Clear only swap the crafter. The list changes when
 * Invalidated runs, which Awake also calls once. SetSearchString filters the pooled buttons by
 * showing or hiding them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("Hurtworld UI/Crafter/Recipe List"), SDKScript(NoMethods=false)]
public class CrafterWindowRecipeList : MonoBehaviour, IMachineUIComponent<Crafter>
{
	public DisplaySlotProxy TargetItemSprite;
	public CrafterWindowRecipeButton RecipeButtonPrefab;
	public RectTransform ListContainer;
	private Crafter _crafter;
	private CrafterWindow _crafterWindow;
	private Scrollbar _scrollBar;
	private bool _initialized;
	private List<CrafterWindowRecipeButton> _recipeButtons = new List<CrafterWindowRecipeButton>();

	public void SetSearchString(string s)
	{
		for (int i = 0; i < this._recipeButtons.Count; i++)
		{
			CrafterWindowRecipeButton crafterWindowRecipeButton = this._recipeButtons[i];
			if (crafterWindowRecipeButton.Recipe.SatisfiesSearch(s))
			{
				crafterWindowRecipeButton.Show();
			}
			else
			{
				crafterWindowRecipeButton.Hide();
			}
		}
		// After filtering, the scrollbar value is set back to 1.
		this._scrollBar.value = 1f;
	}

	private void Awake()
	{
		this.Initialize();
		this.Invalidated();
	}

	private void Initialize()
	{
		this._scrollBar = base.GetComponentInChildren<Scrollbar>();
		this._crafterWindow = base.transform.GetComponentInAncestors<CrafterWindow>();
		this._initialized = true;
	}

	public void Invalidated()
	{
		// Invalidated may arrive before Awake, so setup can also run here.
		if (!this._initialized)
		{
			this.Initialize();
		}
		if (this._crafter == null)
		{
			// With no crafter, every pooled button is deactivated and nothing else is drawn.
			for (int i = 0; i < this._recipeButtons.Count; i++)
			{
				this._recipeButtons[i].gameObject.SetActive(false);
			}
			return;
		}
		List<ICraftable> recipeDefinitions = this._crafter.GetRecipeDefinitions();
		for (int j = 0; j < recipeDefinitions.Count; j++)
		{
			ICraftable craftable = recipeDefinitions[j];
			CrafterWindowRecipeButton crafterWindowRecipeButton = null;
			// Buttons are reused by index and created only when the pool is too small. For
			// example, 12 pooled buttons and 8 recipes reuse 8 buttons and deactivate the other 4.
			if (j >= this._recipeButtons.Count)
			{
				crafterWindowRecipeButton = UnityEngine.Object.Instantiate<CrafterWindowRecipeButton>(this.RecipeButtonPrefab);
				this._recipeButtons.Add(crafterWindowRecipeButton);
			}
			else
			{
				crafterWindowRecipeButton = this._recipeButtons[j];
			}
			crafterWindowRecipeButton.transform.SetParent(this.ListContainer);
			// Activating a button does not undo a search Hide, which works through the
			// CanvasGroup.
			crafterWindowRecipeButton.gameObject.SetActive(true);
			crafterWindowRecipeButton.SetData(this._crafterWindow, this, craftable);
		}
		for (int k = recipeDefinitions.Count; k < this._recipeButtons.Count; k++)
		{
			this._recipeButtons[k].gameObject.SetActive(false);
		}
		this.TargetItemSprite.OnEnable();
		ICraftable currentSelectedRecipe = this._crafter.GetCurrentSelectedRecipe();
		if (currentSelectedRecipe == null)
		{
			return;
		}
		int currentCraftCount = this._crafter.GetCurrentCraftCount();
		// The output count is stack size times craft count, e.g. 2 × 5 = 10.
		this.TargetItemSprite.Slot.SetGenerator(currentSelectedRecipe.GetGeneratorAsset(), currentSelectedRecipe.GetStackSize() * currentCraftCount);
	}

	public void SetTarget(Crafter target)
	{
		this._crafter = target;
	}

	public void Clear()
	{
		this._crafter = null;
	}
}
