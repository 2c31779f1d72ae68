using UnityEngine;

/// <summary>
/// Tyre smoke, skid trail and skid sound of a vehicle's wheels.
/// </summary>
public class WheelEffect : MonoBehaviour
{
	public ParticleSystem skidParticles;

	public AudioSource SkidAudio;

	/// <summary>
	/// Enabled while skidding; disabled when the skid ends.
	/// </summary>
	public TrailRenderer SkidTrail;

	public int SmokeParticlesPerEmit = 1;

	public bool PlayingAudio { get; private set; }

	public void EmitTyreSmoke()
	{
		if (skidParticles != null)
		{
			skidParticles.Emit(SmokeParticlesPerEmit);
		}
		if (SkidTrail != null)
		{
			SkidTrail.enabled = true;
		}
	}

	public void PlayAudio()
	{
		if (SkidAudio != null)
		{
			SkidAudio.Play();
		}
		PlayingAudio = true;
	}

	public void StopAudio()
	{
		if (SkidAudio != null)
		{
			SkidAudio.Stop();
		}
		PlayingAudio = false;
	}

	public void EndSkidTrail()
	{
		if (SkidTrail != null)
		{
			SkidTrail.enabled = false;
		}
	}
}
