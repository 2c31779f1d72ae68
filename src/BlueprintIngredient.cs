/// <summary>
/// Pairs two 16-bit unsigned values, a generator id and a stack size.
/// </summary>
[SDKScript]
public struct BlueprintIngredient
{
	public ushort GeneratorId;

	public ushort StackSize;
}
