/// <summary>
/// Root intention kinds: rest, dealing with threats, maintaining nutrition and exploring.
/// </summary>
public enum ERootIntentionType
{
    Rest = 0,
    DealWithThreats = 1,
    MaintainNutrition = 2,
    Explore = 3,
}
