/// <summary>
/// Item component that reports an ERarity.
/// </summary>
public interface IItemComponentRarityProvider
{
	ERarity GetRarity();
}
