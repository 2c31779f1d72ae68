using UnityEngine;

/// <summary>
/// Creature sound hooks; GetAudioSource exposes the underlying Unity AudioSource.
/// </summary>
public interface ICreatureSoundManager
{
	// Token: 0x0600033E RID: 830
	void PlayFootstep();

	// Token: 0x0600033F RID: 831
	void PlayAttack();

	// Token: 0x06000340 RID: 832
	void PlayAlert();

	// Token: 0x06000341 RID: 833
	AudioSource GetAudioSource();
}
