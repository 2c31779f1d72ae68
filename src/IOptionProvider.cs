/// <summary>
/// Marks a class whose public instance fields are settings shown in the options menu; the menu
/// finds every implementer by reflection.
/// </summary>
public interface IOptionProvider
{
}
