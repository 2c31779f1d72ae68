/// <summary>
/// Marks a component of a biome definition (ambient sources, entity effects, skybox modifiers,
/// nested biome references). Biomes store them as JSON rows and look them up by type.
/// </summary>
public interface IHurtBiomeComponent
{
}
