/// <summary>
/// Empty biome component marker; at most one per biome is kept.
/// </summary>
[SDKScript(Full= true)]
[UniqueBiomeComponent]
public class HurtBiomeClientEffectMute : IHurtBiomeComponent
{
}
