/*
 * Client-side helicopter visuals. UpdateStateClient applies the powered and lights state broadcast
 * by the server, starting or stopping engine audio and toggling lights. Each frame, Update ramps
 * its own engine speed, spins the rotor transforms, places a ground-dust plume under the craft,
 * and swaps high-speed rotor meshes in or out around SwitchPercent. Muting and the rotor flags,
 * set through SetEffectsMute, SetHasGearbox and SetHasTailRotor, gate these effects.
 */
using System;
using UnityEngine;

[SDKScript]
public class VehicleHelicopterProxy : VehicleProxyBase, IVehicleProxy
{
    public GameObject MainRotor;

    public GameObject TailRotor;

    public GameObject GroundDustPloom;

    public float MaxDustDistance = 20f;

    private Quaternion OriginalDustRotation;

    private float OriginalEmissionRate;

    /// <summary>
    /// RPM used while the high-speed main rotor mesh is not attached; once it is attached, RPM
    /// lerps between the min and max below by engine speed.
    /// </summary>
    public float LowSpeedRotorRPM = 400f;

    public float HighSpeedRotorRPM_Min = 80f;

    public float HighSpeedRotorRPM_Max = 130f;

    public float SwitchPercent = 0.5f;

    /// <summary>
    /// Ramped every frame in Update; StartEngine can jump it straight to 1.
    /// </summary>
    public float EngineSpeedNormalized;

    [NonSerialized]
    public float ThrottleAmount;

    public float EngineStartupTime;

    public float EngineShutdownTime;

    private ParticleSystem _groundDustParticleSystem;

    public GameObject AudioManagerObject;

    private HelicopterAudio _audioManager;

    public MeshAttachmentConfigGroup MainRotorHighSpeedAttachment;

    public MeshAttachmentConfigGroup TailRotorHighSpeedAttachment;

    private bool _highSpeedAttachedMain;

    private bool _highSpeedAttachedTail;

    private VehicleAttachmentManager _vehicleManager;

    private bool _frozen;

    private bool _effectsMuted;

    private bool _hasMainRotor;

    private bool _hasTailRotor;

    protected override void Awake()
    {
        base.Awake();
        // The original dust rotation and emission rate are cached so the plume can be reset and
        // scaled later.
        OriginalDustRotation = GroundDustPloom.transform.rotation;
        _groundDustParticleSystem = GroundDustPloom.GetComponent<ParticleSystem>();
        OriginalEmissionRate = _groundDustParticleSystem.emission.rateOverTime.Evaluate(0f);
        _audioManager = AudioManagerObject.GetComponent<HelicopterAudio>();
        _vehicleManager = GetComponent<VehicleAttachmentManager>();
    }

    protected override void OnNetInstantiate()
    {
        base.OnNetInstantiate();
        _groundDustParticleSystem.SetEmissionRate(0f);
        EngineSpeedNormalized = 0f;
        _frozen = false;
        _effectsMuted = false;
        _hasMainRotor = false;
        _hasTailRotor = false;
        _highSpeedAttachedMain = false;
        _highSpeedAttachedTail = false;
        _audioManager.OnNetInstantiate();
    }

    public void Update()
    {
        // Casts along the vehicle's down axis. Emission falls linearly with ground distance; at 5
        // of 20 and full speed the plume runs at 0.75 of its original rate.
        if (Physics.Raycast(base.transform.position, base.transform.rotation * Vector3.down, out RaycastHit hitInfo, MaxDustDistance, (int)LayerMaskManager.TerrainAndConstructions) && !_effectsMuted && _hasMainRotor)
        {
            _groundDustParticleSystem.SetEmissionRate(OriginalEmissionRate * (1f - hitInfo.distance / MaxDustDistance) * EngineSpeedNormalized);
            GroundDustPloom.transform.position = hitInfo.point;
            // Rotation is reset to the cached world rotation, so the plume doesn't tilt with the
            // helicopter.
            GroundDustPloom.transform.rotation = OriginalDustRotation;
        }
        else
        {
            _groundDustParticleSystem.SetEmissionRate(0f);
        }
        if (Powered)
        {
            if (EngineSpeedNormalized < 1f)
            {
                EngineSpeedNormalized += Time.deltaTime / EngineStartupTime;
            }
        }
        else if (EngineSpeedNormalized > 0f)
        {
            EngineSpeedNormalized -= Time.deltaTime / EngineShutdownTime;
        }
        // For example, with the high-speed mesh attached and engine speed 0.5, RPM is 105. That is
        // 630 degrees per second, multiplied again by 0.5 to give 315; the tail spins twice as
        // fast.
        float rotorRPM = ((!_highSpeedAttachedMain) ? LowSpeedRotorRPM : Mathf.Lerp(HighSpeedRotorRPM_Min, HighSpeedRotorRPM_Max, EngineSpeedNormalized));
        MainRotor.transform.rotation *= Quaternion.Euler(Vector3.up * rotorRPM * 360f / 60f * Time.deltaTime * EngineSpeedNormalized);
        TailRotor.transform.rotation *= Quaternion.Euler(Vector3.right * rotorRPM * 360f / 60f * 2f * Time.deltaTime * EngineSpeedNormalized);
        HandleHighSpeedAttachment(MainRotorHighSpeedAttachment, _hasMainRotor, ref _highSpeedAttachedMain);
        HandleHighSpeedAttachment(TailRotorHighSpeedAttachment, _hasTailRotor, ref _highSpeedAttachedTail);
    }

    /// <summary>
    /// The ref flag records attachment state, so the mesh group is equipped or removed only on
    /// transitions. It is dropped when speed falls to SwitchPercent, effects are muted or the part
    /// is missing.
    /// </summary>
    private void HandleHighSpeedAttachment(MeshAttachmentConfigGroup group, bool hasItem, ref bool isAttachedAlready)
    {
        if (EngineSpeedNormalized > SwitchPercent && !_effectsMuted && hasItem && !isAttachedAlready)
        {
            _vehicleManager.EquipMeshAttachmentGroup(group);
            isAttachedAlready = true;
        }
        else if ((EngineSpeedNormalized <= SwitchPercent || _effectsMuted || !hasItem) && isAttachedAlready)
        {
            _vehicleManager.RemoveMeshAttachmentGroup(group);
            isAttachedAlready = false;
        }
    }

    [uLink.RPC]
    public void SetFrozen(bool isFrozen)
    {
        _frozen = isFrozen;
    }

    [uLink.RPC]
    public override void UpdateStateClient(uLink.BitStream stream, uLink.NetworkMessageInfo info)
    {
        // State is read in the order the server wrote it: powered, lights, server time.
        if (!uLink.Network.isServer)
        {
            bool powered = stream.ReadBoolean();
            bool lightsOn = stream.ReadBoolean();
            double sentTime = stream.ReadDouble();
            // A message under 3 s old spins up gradually; older buffered state, such as for a
            // client joining later, starts at full speed. Sent at 100.0 and read at 101.5, it
            // spins up; read at 110, it jumps.
            bool doSpinup = uLink.NetworkTime.serverTime - sentTime < 3.0;
            if (powered != Powered)
            {
                if (powered)
                {
                    StartEngine(doSpinup);
                }
                else
                {
                    StopEngine();
                }
                Powered = powered;
            }
            if (lightsOn != _lightsOn)
            {
                // Light attachments and light components are switched only when the lights state
                // changes.
                for (int i = 0; i < LightObjectKeys.Length; i++)
                {
                    _attachmentManager.SetAttachmentVisible(LightObjectKeys[i], lightsOn);
                }
                _lightsOn = lightsOn;
                for (int j = 0; j < _lights.Count; j++)
                {
                    if (_lights[j] == null)
                    {
                        Debug.LogWarning($"Light at index {j} is null", this);
                    }
                    else
                    {
                        _lights[j].SetPowered(_lightsOn);
                    }
                }
            }
        }
    }

    private void StartEngine(bool doSpinup = false)
    {
        // While muted, neither the speed jump nor the engine audio happens.
        if (!_effectsMuted)
        {
            if (!doSpinup)
            {
                EngineSpeedNormalized = 1f;
            }
            _audioManager.StartEngine(doSpinup);
        }
    }

    private void StopEngine()
    {
        if (!_effectsMuted)
        {
            _audioManager.StopEngine();
        }
    }

    public override void ReadStateUpdate(uLink.BitStream stream)
    {
    }

    protected override void UpdateAnimationData()
    {
    }

    public void SetEffectsMute(bool mute)
    {
        _effectsMuted = mute;
        // Muting stops the engine audio; unmuting does not restart it.
        if (_effectsMuted)
        {
            _audioManager.StopEngine();
        }
    }

    public void SetHasGearbox(bool val)
    {
        _hasMainRotor = val;
    }

    public void SetHasTailRotor(bool val)
    {
        _hasTailRotor = val;
    }
}
