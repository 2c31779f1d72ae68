/*
 * Builds an effect zone configuration whose effect is a new EntityEffectAddBinaryEffect wrapping
 * NoBuildEffect, a fresh one on each call.
 */
using UnityEngine;
 public class NoBuildNotifier : HurtMonoBehavior, IEffectZoneBuilder
 {
    public EntityBinaryEffect NoBuildEffect;

    public EffectZoneConfiguration GetEffect()
    {
        EffectZoneConfiguration config = new EffectZoneConfiguration();
        config.Effect = new EntityEffectAddBinaryEffect(NoBuildEffect);
        return config;
    }
}
