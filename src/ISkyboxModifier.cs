/// <summary>
/// Biome component that applies a weighted change to a skybox stack of any element type.
/// </summary>
public interface ISkyboxModifier : IHurtBiomeComponent
{
	void Apply<TStack>(SkyboxStackBase<TStack> sky, float weight);
}
