/*
 * On the server, network-spawns ExplosionPrefab at the impact point and sets off its IExplosion
 * with ExplosionConfig. The constructor makes sure the config has a damage falloff, by default a
 * linear curve from 1 at the centre to 0 at the edge.
 */
using UnityEngine;

[SDKScript(Full = true)]
public class ImpactBehaviorExplosion : BaseImpactBehavior
{
	public GameObject ExplosionPrefab;

	public ExplosionConfiguration ExplosionConfig;

	public ImpactBehaviorExplosion()
	{
		// Any exception while reading the config replaces the whole configuration with a new one
		// that has only the default falloff.
		try
		{
			if (ExplosionConfig.DamageFalloff == null)
			{
				ExplosionConfig.DamageFalloff = AnimationCurve.Linear(0f, 1f, 1f, 0f);
			}
		}
		catch
		{
			ExplosionConfig = new ExplosionConfiguration
			{
				DamageFalloff = AnimationCurve.Linear(0f, 1f, 1f, 0f)
			};
		}
	}

	public override void ImpactServer(ImpactDataContext context)
	{
		NetworkInstantiateConfig instantiateConfig = ExplosionPrefab.GetComponent<NetworkInstantiateConfig>();
		// The prefab must carry a NetworkInstantiateConfig; without one the error is logged and
		// nothing spawns.
		if (instantiateConfig == null)
		{
			Debug.LogError("Couldn't find NetworkInstantiateConfig on ExplosionPrefab", ExplosionPrefab);
			return;
		}
		Vector3 point = context.HitInfo.Point;
		GameObject explosionObject = Singleton<HNetworkManager>.Instance.NetInstantiate(instantiateConfig, point, Quaternion.identity, GameManager.GetSceneTime(), ushort.MaxValue);
		IExplosion explosion = explosionObject.GetComponent<IExplosion>();
		explosion.SetData(ExplosionConfig);
		explosion.Explode();
	}
}
