/*
 * Networked area effect whose EffectZone weight, and on clients a projector's _Strength, follow
 * WeightOverLifetime across Lifetime seconds. The server destroys it over the network once
 * Lifetime has passed.
 */
using UnityEngine;

public class TokarPoison : SlowUpdater
{
    public float Lifetime = 30.0f;
    public AnimationCurve WeightOverLifetime = new AnimationCurve();

    private EffectZone _effectZone;
    private float _timeAlive;

    private Projector _projector;
    private Material _materialInstance;

    private void Awake()
    {
        _effectZone = GetComponent<EffectZone>();

        if (uLink.Network.isClient)
        {
            _projector = GetComponentInChildren<Projector>();
            if (_projector)
            {
                // The projector material is copied so that changing _Strength affects only this
                // instance. The copy is destroyed in OnDestroy.
                _materialInstance = new Material(_projector.material);
                _projector.material = _materialInstance;
            }
        }
    }

    public override void OnNetInstantiate()
    {
        // Resetting here makes each network instantiation start at full weight from age zero.
        _timeAlive = 0;
        _effectZone.Weight = 1;

        if (uLink.Network.isClient)
        {
            // Clients rely on Awake having found a Projector.
            _projector.material.SetFloat("_Strength", 1.0f);
        }

        else
        {
            Invoke("DelayDestroy", Lifetime);
        }

        base.OnNetInstantiate();
    }

    private void DelayDestroy()
    {
        Singleton<HNetworkManager>.Instance.NetDestroy(networkView);
    }

    public override float SlowUpdate(float tickSizes)
    {
        _timeAlive += tickSizes;
        // The curve is sampled at normalised age, so 15 s into 30 samples at 0.5, and the result
        // is clamped to 0..1.
        var weight = Mathf.Clamp(WeightOverLifetime.Evaluate(_timeAlive/Lifetime), 0f, 1f);

        if (uLink.Network.isClient)
            _projector.material.SetFloat("_Strength", weight);

        _effectZone.Weight = weight;

        return 5f;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        if (_materialInstance != null)
        {
            Destroy(_materialInstance);
        }
    }
}
