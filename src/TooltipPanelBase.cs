/// <summary>
/// Base for tooltip panels. Each subclass reports its panel type, fills itself from an item through
/// SetData, and hides itself through Hide. Shared helpers build localized text from an item's
/// components. The defaults report the title type, return false from SetData and refuse blueprint
/// items.
/// </summary>
[SDKScript]
public class TooltipPanelBase : HurtMonoBehavior
{

    public virtual EToolTipPanel GetPanelType()
    {
        return EToolTipPanel.Title;
    }

    public virtual bool SetData(IItemComponentObject instance, IItemComponentObject toCompare)
    {
        return false;
    }

    public virtual void Hide()
    {
        // Skips deactivation while the game is quitting, or once this object has been destroyed
        // and Unity's object check is false.
        if (Singleton<GameManager>.IsQuitting() || !gameObject)
        {
            return;
        }
        this.gameObject.SetActive(false);
    }

    protected string GetRarityWithDescriptiveCategory(IItemComponentObject instance)
    {
        ItemComponentDataProvider dataProvider = ((IComponentizedObject<ItemComponentBase>)instance).GetComponent<ItemComponentDataProvider>(false);
        if (dataProvider == null)
        {
            return null;
        }
        string format = LocalizationUtilities.TryTranslation("UI/Tooltips/Descriptive Category");
        string category = LocalizationUtilities.TryTranslation(dataProvider.CategoryKey);
        string rarity = LocalizationUtilities.TryTranslation(instance.GetRarity());
        // The translated format gets the rarity as argument 0 and the category as argument 1.
        return StringExtensions.SafeFormat(format, new object[]
        {
            rarity,
            category
        });
    }

    protected string GetStackSize(IItemComponentObject instance)
    {
        ItemObject itemObject = instance as ItemObject;
        if (itemObject == null)
        {
            return null;
        }
        // Stackable items give "current/max", such as "5/20". Items with a max of 1 give an empty
        // string, and instances that are not an ItemObject give null.
        if (itemObject.GetMaxStackSize() > 1)
        {
            return string.Format("{0}/{1}", itemObject.StackSize, itemObject.GetMaxStackSize());
        }
        return string.Empty;
    }

    protected string GetItemClass(IItemComponentObject instance)
    {
        ItemComponentDataProvider dataProvider = ((IComponentizedObject<ItemComponentBase>)instance).GetComponent<ItemComponentDataProvider>(false);
        return LocalizationUtilities.TryTranslation(dataProvider.CategoryKey);
    }

    public virtual bool CanTargetBlueprintItem()
    {
        return false;
    }
}
