/*
 * Reads and sets a ParticleSystem's emission rate and on/off state. DeepDispose immediately
 * destroys the system's renderer materials, its renderer and the system itself, and does nothing
 * for null.
 */
using JetBrains.Annotations;

using UnityEngine;

using Object = UnityEngine.Object;

[SDKScript( Full = true )]
public static class ParticleSystemExtensions
{
    public static float GetEmissionRate([NotNull] this ParticleSystem system)
    {
        // Reads only constantMax, so for a rate that is random between two constants this gives
        // the upper bound.
        return system.emission.rateOverTime.constantMax;
    }

    public static void SetEmissionRate([NotNull] this ParticleSystem particleSystem, float emissionRate)
    {
        // The emission module and its rate curve are structs. The curve is copied, changed and
        // assigned back, while the module itself writes through to the system.
        var emissionModule = particleSystem.emission;
        var rate = emissionModule.rateOverTime;
        rate.constantMax = emissionRate;
        emissionModule.rateOverTime = rate;
    }

    public static void EnableEmission([NotNull] this ParticleSystem particleSystem, bool enabled)
    {
        var emissionModule = particleSystem.emission;
        emissionModule.enabled = enabled;
    }

    public static void DeepDispose( [CanBeNull] this ParticleSystem ps )
    {
        if ( ps == null )
        {
            return;
        }

        var renderer = ps.GetComponent<ParticleSystemRenderer>();
        if ( renderer )
        {
            for ( var i = 0; i < renderer.sharedMaterials.Length; i++ )
            {
                renderer.sharedMaterials[i].TryDestroyImmediate();
                renderer.sharedMaterials[i] = null;
            }

            renderer.TryDestroyImmediate();
        }

        ps.TryDestroyImmediate();
    }
}
