/// <summary>
/// A set of time-of-day sky parameters that a skybox can blend (stack) with a weight.
/// </summary>
public interface ISkyboxSettings : IHurtBiomeComponent
{
}
