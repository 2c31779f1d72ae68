/*
 * Varies a particle system's emission rate each frame with a sum of sine and cosine waves, scaled
 * by the rate it had on the first update.
 */
using UnityEngine;

public class ParticleRandomEmission : HurtMonoBehavior
{
    private ParticleSystem _particleSystem;
    private float _initialEmissionRate;

    public float Frequency = 10f;

    private void Update()
    {
        if (!_particleSystem)
        {
            // Fetched on first use; if there is no particle system, the component removes itself.
            _particleSystem = GetComponent<ParticleSystem>();

            if (!_particleSystem)
            {
                Destroy(this);
                return;
            }

            _initialEmissionRate = _particleSystem.GetEmissionRate();
        }

        float time = Time.time * Frequency;
        float t = Mathf.Sin(time) + Mathf.Cos(time) + Mathf.Sin(time * 2) + Mathf.Cos(time * 2);
        // At time 0 the sum is 2, which gives half the initial rate; negative sums clamp to no
        // emission.
        t = Mathf.Clamp(t / 4, 0, 1) * _initialEmissionRate;
        _particleSystem.SetEmissionRate(t);
    }
}
