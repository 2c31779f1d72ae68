/// <summary>
/// Classes a build-limit cost as Structure, Machine or Plant, with each value carrying an explicit
/// localization key for its label.
/// </summary>
public enum EStructureCostType
{
    [ExplicitLocalizationKey("Construction/Structure Limit Types/Structure")]
    Structure = 0,
    [ExplicitLocalizationKey("Construction/Structure Limit Types/Machine")]
    Machine = 1,
    [ExplicitLocalizationKey("Construction/Structure Limit Types/Plant")]
    Plant = 2,
}
