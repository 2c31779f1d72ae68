/// <summary>
/// Six inventory clear modes, from None at 0 through GivenItemsOnly at 5.
/// </summary>
[SDKEnum]
public enum EInventoryClearType
{
	None,
	All,
	HotbarOnly,
	GearOnly,
	AllButGear,
	GivenItemsOnly
}
