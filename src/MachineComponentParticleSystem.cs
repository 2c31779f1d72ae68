/*
 * Plays or stops all child particle systems from power and broken state, checked every frame in
 * Update. Turning power on starts a wait of StartDelay seconds before playing. Broken-only effects
 * play only while the machine is broken, and StopWhenBroken stops everything while it is broken.
 */
using System.Collections.Generic;
using UnityEngine;

public class MachineComponentParticleSystem : HurtMonoBehavior, IClientMachineComponent
{
    public float StartDelay;

    public bool IsBrokenEffect;

    public bool StopWhenBroken;

    private float _timeToPlay;

    private bool _powered;

    private bool _broken;

    private List<ParticleSystem> _particleSystems;

    public void Awake()
    {
        // Collected once in Awake; particle systems added as children later are not controlled.
        this._particleSystems = new List<ParticleSystem>(base.GetComponentsInChildren<ParticleSystem>());
    }

    public void OnEnable()
    {
        this.StopAll();
        // Forces the unpowered state, so the next SetPowered(true) starts a fresh delay.
        this.SetPowered(false);
    }

    public void SetPowered(bool powered)
    {
        if (this._powered == powered)
        {
            return;
        }
        this._powered = powered;
        if (this._powered)
        {
            // The delay is set only when power switches from off to on.
            this._timeToPlay = Time.time + this.StartDelay;
        }
    }

    public void SendMachineMessage(EMachineMessage message, object param = null)
    {
        switch (message)
        {
            case EMachineMessage.Broken:
                this._broken = true;
                break;
            case EMachineMessage.Fixed:
                this._broken = false;
                break;
        }
    }

    public void Update()
    {
        // Stop-when-broken takes precedence over everything else, including broken effects.
        if (this.StopWhenBroken && this._broken)
        {
            this.StopAll();
            return;
        }
        if (this._powered)
        {
            float single = Time.time;
            if (single > this._timeToPlay)
            {
                // Normal effects play once the delay passes. Broken effects stop when the machine
                // is fixed and play when it is broken.
                if (!this.IsBrokenEffect)
                {
                    this.PlayAll();
                }
                else if (!this._broken)
                {
                    this.StopAll();
                }
                else
                {
                    this.PlayAll();
                }
            }
        }
        else
        {
            this.StopAll();
        }
    }

    private void StopAll()
    {
        for (int i = 0; i < this._particleSystems.Count; i++)
        {
            // The isPlaying checks keep systems from being restarted or stopped again every frame.
            if (this._particleSystems[i].isPlaying)
            {
                this._particleSystems[i].Stop();
            }
        }
    }

    private void PlayAll()
    {
        for (int i = 0; i < this._particleSystems.Count; i++)
        {
            if (!this._particleSystems[i].isPlaying)
            {
                this._particleSystems[i].Play();
            }
        }
    }
}
