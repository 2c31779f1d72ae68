/*
 * Holds a fake light and plays its burst particles on FireBurst.
 */
using UnityEngine;

public class MeteorEffects : HurtMonoBehavior {
    public Light FakePointLight;
    public ParticleSystem BurstParticleSystem;

    public void FireBurst()
    {
        BurstParticleSystem.Play();
    }
}
