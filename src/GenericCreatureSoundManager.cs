/*
 * Plays a creature's footstep, attack, alert, idle and death sounds. Most of these go through
 * AudioManager using ImpulseSoundConfig assets, while footsteps use the local AudioSource. An idle
 * loop coroutine restarts whenever the component is enabled. The current alert session is
 * remembered so alerts do not overlap and a death can cut one short.
 */
using System.Collections;
using UnityEngine;

public class GenericCreatureSoundManager : HurtMonoBehavior, ICreatureSoundManager
{
	public ImpulseSoundConfig AttackSoundConfig;

	public ImpulseSoundConfig AlertSoundConfig;

	public ImpulseSoundConfig IdleSoundConfig;

	public ImpulseSoundConfig DeathSoundConfig;

	public AudioSource SoundSource;

	private AudioSourceSession _alertSession;

	private int _alertSessionIndex = -1;

	private WaitForSeconds[] _waitCache;

	public AudioSource GetAudioSource()
	{
		return SoundSource;
	}

	private void Awake()
	{
		// Ten waits of 20 to 49 whole seconds are built once and reused by AmbientSoundLoop, so no
		// new wait object is allocated each cycle.
		_waitCache = new WaitForSeconds[10];
		// In Unity, priority 0 is highest and 256 lowest, so this source yields to most others.
		SoundSource.priority = 200;
		for (int i = 0; i < 10; i++)
		{
			_waitCache[i] = new WaitForSeconds(Random.Range(20, 50));
		}
	}

	private void OnEnable()
	{
		if ((bool)SoundSource)
		{
			SoundSource.enabled = true;
		}
		// Stopping by name first keeps a single idle loop running across repeated enables.
		StopCoroutine("AmbientSoundLoop");
		StartCoroutine("AmbientSoundLoop");
	}

	public void OnNetDestroy()
	{
		_alertSession = null;
		_alertSessionIndex = -1;
	}

	public void PlayFootstep()
	{
		if (SoundSource.isActiveAndEnabled)
		{
			SoundSource.PlayOneShot(Singleton<AudioClipManager>.Instance.GetRandomFootstepSound(EMaterialType.Dirt));
		}
	}

	public void PlayAttack()
	{
		if (!(AttackSoundConfig == null))
		{
			Singleton<AudioManager>.Instance.Play(AttackSoundConfig, base.transform.position, false, base.transform);
		}
	}

	public void PlayAlert()
	{
		// A new alert starts only if none has played yet or the last one will have finished by the
		// next frame's DSP time.
		if (!(AlertSoundConfig == null) && (_alertSession == null || _alertSession.IsFinished(AudioSettings.dspTime + (double)Time.deltaTime)))
		{
			_alertSession = Singleton<AudioManager>.Instance.Play(AlertSoundConfig, base.transform.position, false, base.transform);
			_alertSessionIndex = _alertSession.SessionIndex;
		}
	}

	public void OnDead()
	{
		if (_alertSession != null && _alertSession.SessionIndex == _alertSessionIndex && !_alertSession.IsFinished(AudioSettings.dspTime + (double)Time.deltaTime))
		{
			_alertSession.Cancel();
		}
		PlayDeath();
	}

	public void PlayDeath()
	{
		if (!(DeathSoundConfig == null))
		{
			// Unlike the other AudioManager calls, the death sound is given no parent transform.
			Singleton<AudioManager>.Instance.Play(DeathSoundConfig, base.transform.position, false, null);
		}
	}

	public IEnumerator AmbientSoundLoop()
	{
		if (IdleSoundConfig == null)
		{
			yield break;
		}
		yield return null;
		AudioSourceSession audioSession = Singleton<AudioManager>.Instance.Play(IdleSoundConfig, base.transform.position, false, base.transform);
		while (true)
		{
			if (audioSession == null || audioSession.IsFinished(AudioSettings.dspTime + (double)Time.deltaTime))
			{
				audioSession = Singleton<AudioManager>.Instance.Play(IdleSoundConfig, base.transform.position, false, base.transform);
			}
			yield return _waitCache.Random();
		}
	}
}
