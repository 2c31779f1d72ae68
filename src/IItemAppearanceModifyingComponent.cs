/// <summary>
/// Marks item components that change how an item looks, so the item needs its own appearance.
/// </summary>
public interface IItemAppearanceModifyingComponent
{
}
