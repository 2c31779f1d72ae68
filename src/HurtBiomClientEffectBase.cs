/// <summary>
/// MonoBehaviour base for client biome effects driven through an abstract SetWeight.
/// </summary>
[SDKScript]
[HurtDBPublish]
public abstract class HurtBiomClientEffectBase : HurtMonoBehavior, IHurtBiomeClientEffect
{
	public abstract void SetWeight(float weight);
}
