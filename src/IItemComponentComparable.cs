/// <summary>
/// Marks item components that take part in item comparison tooltips.
/// </summary>
public interface IItemComponentComparable
{
}
