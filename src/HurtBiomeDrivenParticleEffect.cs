/*
 * Scales the emission of every child particle system by the biome weight and by a curve over the
 * TimeManager's biased time, while following the focused player.
 */
using System.Collections.Generic;
using UnityEngine;

public class HurtBiomeDrivenParticleEffect : HurtBiomClientEffectBase, IPostProxyResolutionCallback
{
	private struct ParticleSystemData
	{
		public ParticleSystem System;
		public float InitialEmissionRate;
	}
    
	public AnimationCurve WeightCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
	public AnimationCurve TimeCurve;

	private List<ParticleSystemData> _particleSystems = null;
	private GameObject _focusedPlayer = null;

	public void Awake()
	{
		_particleSystems = new List<ParticleSystemData>();
		var systems = new List<ParticleSystem>(GetComponentsInChildren<ParticleSystem>());
		for (int i = 0; i < systems.Count; i++)
		{
			ParticleSystem system = systems[i];
			_particleSystems.Add(new ParticleSystemData()
			{
				System = system,
				InitialEmissionRate = system.GetEmissionRate()
			});
		}
		SetWeight(0f);
	}

	public void Update()
	{
		// A frame that finds no player only fetches one, and following starts on the next frame.
		if (_focusedPlayer == null)
		{
			_focusedPlayer = Singleton<GameManager>.Instance.FocusedPlayer;
			return;
		}
		transform.position = _focusedPlayer.transform.position;
	}

	public override void SetWeight(float weight)
	{
		weight = WeightCurve.Evaluate(weight);
		float normalizedTime = Singleton<TimeManager>.Instance.GetBiasedTime() / 24f;
		float timeCurveEval = TimeCurve.Evaluate(normalizedTime);
		for (int i = 0; i < _particleSystems.Count; i++)
		{
			ParticleSystemData psData = _particleSystems[i];
			// Example: a weight curve value of 0.5, an initial rate of 100 and a time curve value
			// of 0.8 give 40. The time curve is sampled only when SetWeight is called.
			float finalEmission = weight * psData.InitialEmissionRate * timeCurveEval;
			psData.System.SetEmissionRate(finalEmission);
		}
	}

	public void OnPostProxyResolution()
	{
		// The child particle systems are disposed only on the server.
		if (!uLink.Network.isServer)
			return;
		var children = GetComponentsInChildren<ParticleSystem>();
		foreach (var child in children)
		{
			child.DeepDispose();
		}
	}
}
