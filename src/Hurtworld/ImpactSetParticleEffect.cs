/*
 * Plays a reusable burst effect. Awake sizes one burst per child particle system. Trigger moves
 * the object to the hit point, emits every burst and optionally shows a pooled flash scaled by
 * distance from the camera.
 */
using Hurtworld;
using UnityEngine;

#pragma warning disable 1591

namespace Hurtworld
{
    public class ImpactSetParticleEffect : OneShotParticleEffect
    {
        public GameObject ImpactFlashObject;

        private ParticleSystem[] Emitters;
        private int[] EmitAmount;

        private Transform _transform;

        public void Awake()
        {
            _transform = transform;
            Emitters = GetComponentsInChildren<ParticleSystem>();

            EmitAmount = new int[Emitters.Length];
            for (int i = 0; i < Emitters.Length; i++)
            {
                int emissionTimes = 0;
                float rateOverTime = Emitters[i].GetEmissionRate();

                // Burst size is the emission rate times the duration, rounded, so 20 per second
                // over 0.5 s gives 10 particles.
                emissionTimes = Mathf.RoundToInt(rateOverTime * Emitters[i].main.duration);

                EmitAmount[i] = emissionTimes;

                var mainModule = Emitters[i].main;
                {
                    // World space keeps earlier bursts in place when the object moves to a new
                    // impact. Ten times the particle cap leaves room for overlapping bursts.
                    mainModule.simulationSpace = ParticleSystemSimulationSpace.World;
                    mainModule.maxParticles = Emitters[i].main.maxParticles * 10;
                }
            }
        }

        public override void Trigger(Vector3 position, Quaternion rotation)
        {
            _transform.position = position;
            _transform.rotation = rotation;

            for (int i = 0; i < Emitters.Length; i++)
            {
                Emitters[i].Emit(EmitAmount[i]);
            }

            if (ImpactFlashObject != null)
            {
                GameObject flash = Singleton<GameObjectPool>.Instance.GetPooledObject(ImpactFlashObject);
                flash.SetActive(true);
                flash.transform.position = position;
                float length = Vector3.Magnitude(position - Singleton<CameraManager>.Instance.transform.position);
                // Scale grows with the log of camera distance: 10 units gives 0.1 and 100 units
                // gives 0.2.
                flash.transform.localScale = Vector3.one * (Mathf.Log10(length) / 10);
            }
        }
    }
}
