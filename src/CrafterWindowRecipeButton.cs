/*
 * One entry in the crafter's recipe list. SetData binds it to a window and a recipe, and Update
 * restyles it every frame against the crafter's selected recipe. A left click makes its recipe the
 * selection. Show and Hide let a search filter it without deactivating it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[AddComponentMenu("Hurtworld UI/Crafter/Recipe Selection Button"), SDKScript(NoMethods=false)]
public class CrafterWindowRecipeButton : MonoBehaviour, IPointerUpHandler, IEventSystemHandler
{
	public DisplaySlotProxy DisplaySlot;
	public ICraftable Recipe;
	public Button RemoveButton;
	public Text ItemName;
	private CrafterWindow _crafterWindow;
	private LayoutElement _layoutElement;
	private CanvasGroup _canvasGroup;
	private ButtonColorLerp _buttonColorLerp;
	private Color _defaultColorLerpColor;
	private Slider _slider;
	private bool _initialised;
	public float HeightChangeSpeed = 10f;
	private float _targetPreferredHeight = 32f;

	/// <summary>
	/// Running it twice does nothing more, which is why both Update and SetData call it: either may
	/// run first. It saves the lerp's original colour so the highlight is always computed from that
	/// value.
	/// </summary>
	public void Initialise()
	{
		if (this._initialised)
		{
			return;
		}
		this._initialised = true;
		this._slider = base.GetComponentInChildren<Slider>();
		this._buttonColorLerp = base.GetComponent<ButtonColorLerp>();
		this._defaultColorLerpColor = this._buttonColorLerp.DefaultColor;
		this._layoutElement = base.gameObject.GetOrAddComponent<LayoutElement>();
		this._canvasGroup = base.gameObject.GetOrAddComponent<CanvasGroup>();
	}

	public void Update()
	{
		this.Initialise();
		this.ItemName.fontStyle = FontStyle.Normal;
		this.ItemName.color = new Color32(26, 26, 26, 255);
		if (this._crafterWindow.Target.GetCurrentSelectedRecipe() == this.Recipe)
		{
			// A selected button uses 1.2 times the saved colour, turns the lerp off and aims for a
			// height of 48 instead of 32.
			this._buttonColorLerp.DefaultColor = this._defaultColorLerpColor * 1.2f;
			this._buttonColorLerp.SetEnabled(false);
			this._targetPreferredHeight = 48f;
		}
		else
		{
			this._buttonColorLerp.DefaultColor = this._defaultColorLerpColor;
			this._buttonColorLerp.SetEnabled(true);
			this._targetPreferredHeight = 32f;
		}
		this._buttonColorLerp.Invalidate();
		// Height eases at HeightChangeSpeed units per second. With the default of 10, growing from
		// 32 to 48 takes 1.6 seconds.
		this._layoutElement.preferredHeight = Mathf.MoveTowards(this._layoutElement.preferredHeight, this._targetPreferredHeight, Time.deltaTime * this.HeightChangeSpeed);
		this.ItemName.text = LocalizationUtilities.TryTranslation(this.Recipe.GetItemNameKey());
		this._slider.gameObject.SetActive(false);
	}

	public void SetData(CrafterWindow crafterWindow, CrafterWindowRecipeList crafterWindowRecipeList, ICraftable recipe)
	{
		this._crafterWindow = crafterWindow;
		this.Initialise();
		this.Recipe = recipe;
		this.DisplaySlot.Slot.SetGenerator(recipe.GetGeneratorAsset(), recipe.GetStackSize());
		// Update later replaces this with the translation of GetItemNameKey.
		this.ItemName.text = LocalizationUtilities.TryTranslation(recipe.GetGeneratorAsset().DataProvider.NameKey);
		this.RemoveButton.gameObject.SetActive(false);
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		if (eventData.button == PointerEventData.InputButton.Left)
		{
			// Only the left button selects, after which the window refreshes.
			this._crafterWindow.Target.SetCurrentSelectedRecipe(this.Recipe);
			this._crafterWindow.Refresh();
		}
	}

	public void Show()
	{
		this._canvasGroup.alpha = 1f;
		this._canvasGroup.blocksRaycasts = true;
		this._layoutElement.ignoreLayout = false;
	}

	/// <summary>
	/// Hidden buttons stay active, but they are invisible, let clicks through and take no room in
	/// the layout.
	/// </summary>
	public void Hide()
	{
		this._canvasGroup.alpha = 0f;
		this._canvasGroup.blocksRaycasts = false;
		this._layoutElement.ignoreLayout = true;
	}
}
