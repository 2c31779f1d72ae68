/*
 * Plays a particle system while an animator float parameter is above a threshold and stops it
 * otherwise. The system is also stopped on state exit. On first state entry it is found once,
 * either by index in the animator object's ParticleReference list or as a ParticleSystem on that
 * object.
 */
using UnityEngine;

[SDKScript]
public class PlayParticlesByParameter : StateMachineBehaviour
{
	public string ParamName = "Speed";

	public float MinimumValue = 0.1f;


    public bool UseParticleReference;

    public int ParticleReferenceIndex;


    ParticleSystem _particles;

    /// <summary>
    /// Set even when the lookup failed, so the search and its error log happen only once per
    /// behaviour instance.
    /// </summary>
    bool _init;

	void Init(Animator animator)
	{
        if (UseParticleReference)
        {
            ParticleReference refs = animator.GetComponent<ParticleReference>();
            
            if (refs != null && refs.Particles.Length > ParticleReferenceIndex)
            {
                _particles = refs.Particles[ParticleReferenceIndex];
            }
        }
        else
        {
            _particles = animator.GetComponent<ParticleSystem>();
        }

		if (_particles == null)
		{
			Debug.LogError(string.Format("Couldn't find a particle system for PlayParticlesByParameter on animator {0}", animator.name), animator);
		}

		_init = true;
	}

	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (!_init)
			Init(animator);
	}

	override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		float val = animator.GetFloat(ParamName);

		// A value exactly equal to MinimumValue counts as off. Passing false to Play and Stop
		// leaves child particle systems untouched.
		if (val > MinimumValue && !_particles.isPlaying)
		{
			_particles.Play(false);
		}
		else if (val <= MinimumValue && _particles.isPlaying)
		{
			_particles.Stop(false);
		}
	}

	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		_particles.Stop(false);
	}
}
