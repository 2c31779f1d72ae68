/*
 * Plays the attached particle system while drawing back and stops it 0.14 seconds after drawing
 * ends, using a coroutine. Start must run first, because it fetches the particle system.
 */
using System.Collections;
using uLink;
using UnityEngine;

public class DrawBackAdapterGlowHand : DrawBackAdapter
{
	private ParticleSystem _particles;

	public void Start()
	{
		this._particles = base.GetComponent<ParticleSystem>();
	}

	public override void SetDrawback(bool drawing)
	{
		if (drawing)
		{
			this._particles.Play();
		}
		else
		{
			base.StartCoroutine(this.DelayStop());
		}
	}

	public IEnumerator DelayStop()
	{
		// The stop is delayed so the glow lingers briefly after release.
		yield return new WaitForSeconds(0.14f);
		this._particles.Stop();
        yield break;
    }

	public override void Launch()
	{
	}
}
