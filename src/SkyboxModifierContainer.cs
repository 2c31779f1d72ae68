/// <summary>
/// Pairs a skybox modifier with its float weight.
/// </summary>
public struct SkyboxModifierContainer<T>
{
	public SkyboxModifier<T> Modifier;

	public float Weight;
}
