/*
 * Biome component that forwards every component lookup to SubBiome, so HurtBiome searches descend
 * into another biome; ToString shows that biome's name.
 */
using System.Collections.Generic;

[SDKScript(Full= true)]
public class NestedBiomeReference : IHurtBiomeComponent, IComponentizedObject<IHurtBiomeComponent>
{
	public HurtBiome SubBiome;

	public override string ToString()
	{
		if (SubBiome == null)
			return base.ToString();
		return "SubBiome: " + SubBiome.name;
	}

	/// <summary>
	/// A null SubBiome makes each lookup throw NullReferenceException.
	/// </summary>
	public T GetComponent<T>(bool throwError = false) where T : IHurtBiomeComponent
	{
		return SubBiome.GetComponent<T>(throwError);
	}

	public IList<T> GetComponents<T>(IList<T> cache = null) where T : IHurtBiomeComponent
	{
		return SubBiome.GetComponents(cache);
	}

	public T GetComponentByInterface<T>() where T : class
	{
		return SubBiome.GetComponentByInterface<T>();
	}

	public IList<T> GetComponentsByInterface<T>(IList<T> cache = null) where T : class
	{
		return SubBiome.GetComponentsByInterface(cache);
	}
}
