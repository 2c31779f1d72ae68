/// <summary>
/// Takes a float weight through a single SetWeight call.
/// </summary>
[SDKScript]
public interface IHurtBiomeClientEffect
{
	void SetWeight(float weight);
}
