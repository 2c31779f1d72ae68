/*
 * Plays an explosion's child particle systems and impact sound when the Explode or ExplodeScaled
 * RPC arrives. It also shakes the focused player's camera, with strength falling off linearly with
 * distance. Awake caches the particle systems that Explode plays and OnDisable stops and clears.
 */
using uLink;
using UnityEngine;

public class ExplosionProxy : HurtMonoBehavior
{
	public ImpulseSoundConfig Config;

	private ParticleSystem[] _particleSystems;

	public float CamShakeDistance = 50;

	public float CamShakeForce = 10;

	[ContextMenu("TestEffects")]
	private void PlayEffects()
	{
		_particleSystems = GetComponentsInChildren<ParticleSystem>();
		for (int i = 0; i < _particleSystems.Length; i++)
		{
			_particleSystems[i].Play();
		}
	}

	public void Awake()
	{
		_particleSystems = GetComponentsInChildren<ParticleSystem>();
	}

	[RPC]
	private void Explode()
	{
		for (int i = 0; i < _particleSystems.Length; i++)
		{
			_particleSystems[i].Play();
		}

		Singleton<AudioManager>.Instance.Play( Config, transform.position );

		//focus player camera shake
		var cache = GameManager.Instance.FocusedPlayerReferenceCache;

		if (cache != null)
		{
			var camPos = cache.Transform.position;

			var distance = Vector3.Magnitude(transform.position - camPos);

			if (CamShakeDistance > distance)
			{
				// Example: with CamShakeDistance 50 and CamShakeForce 10, an explosion 20 units
				// away gives (1 - 0.4) * 10 = 6.
				var force = Mathf.Clamp01(1f - (distance/CamShakeDistance))*CamShakeForce;

				cache.PlayerCamera.ApplyForceToCamera(Vector3.up * 2f, (transform.position - camPos).normalized * force);
			}
		}
	}

	[RPC]
	private void ExplodeScaled(float scale)
	{
		transform.localScale = new Vector3(scale, scale, scale);
		Explode();
	}

	public void OnDisable()
	{
		for (int i = 0; i < _particleSystems.Length; i++)
		{
			_particleSystems[i].Stop();
			_particleSystems[i].Clear();
		}
	}
}
