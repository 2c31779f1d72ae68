/*
 * Plays creature footstep, attack and alert sounds and exposes an AudioSource.
 */
using UnityEngine;

public interface ICreatureSoundManager
{
	void PlayFootstep();

	void PlayAttack();

	void PlayAlert();

	AudioSource GetAudioSource();
}
