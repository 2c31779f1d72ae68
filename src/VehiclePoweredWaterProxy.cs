/*
 * Drives the client-side look of a powered vehicle that has no wheels. ReadStateUpdate unpacks a
 * flag byte and a quantized engine RPM into throttle, skid and light state, and Update eases
 * engine RPM and throttle toward those targets for GetEngineData. Leaving the driver seat drops
 * power and zeroes the targets.
 */
using System;
using uLink;
using UnityEngine;

public class VehiclePoweredWaterProxy : VehicleProxyBase
{
    [NonSerialized]
    public float EngineRPM;
    [NonSerialized]
    public float ThrottleAmount;
    private float _rearRPM;
    private float _steerAngle;
    private float _frontRPM;
    private float _steerTarget;
    private float _targetEngineRPM;
    private float _throttleTarget;
    private float _rearSkid;
    private float _rearSkidAverage;
    private bool _grounded;
    private int _groundedCount;
    private Vector3 _averageNormal = Vector3.up;

    /// <summary>
    /// Easing rate for engine RPM; the default 0.5 closes only about 0.8% of the gap per frame at
    /// 60 fps, so revs rise and fall slowly.
    /// </summary>
    public float EngineRPMChaseSpeed = 0.5f;

    protected override void OnNetInstantiate()
    {
        base.OnNetInstantiate();
        this._rearRPM = 0.0f;
        this._steerAngle = 0.0f;
        this._frontRPM = 0.0f;
        this._steerTarget = 0.0f;
        this._targetEngineRPM = 0.0f;
        this._throttleTarget = 0.0f;
        this._rearSkid = 0.0f;
        this._rearSkidAverage = 0.0f;
        this._grounded = false;
        this._groundedCount = 0;
    }

    protected override void Awake()
    {
        base.Awake();
        DriverSeat.OnExit += new SimpleDelegate(OnExitVehicle);
    }

    public override bool IsPowered() => Powered;

    public override void GetEngineData(out float engineRPM, out float throttleAmount)
    {
        engineRPM = EngineRPM;
        throttleAmount = ThrottleAmount;
    }

    private void Update()
    {
        this.EngineRPM = Mathf.Lerp(this.EngineRPM, this._targetEngineRPM, this.EngineRPMChaseSpeed * Time.deltaTime);
        // Throttle eases at the fixed, faster rate of 4*deltaTime.
        this.ThrottleAmount = Mathf.Lerp(this.ThrottleAmount, this._throttleTarget, 4f * Time.deltaTime);
        this._positionCache = this.transform.position;
        this._rotationCache = this.transform.rotation;
        if (!this.IsPowered())
            return;
        this._positionCache = this.transform.position;
        this._rotationCache = this.transform.rotation;
        this._grounded = false;
        this._averageNormal = Vector3.zero;
        this._groundedCount = 0;
        if (this._averageNormal != Vector3.zero)
            this._averageNormal /= (float)this._groundedCount;
        else
            this._averageNormal = Vector3.up;
        this.UpdateAnimationData();
    }

    public override void ReadStateUpdate(uLink.BitStream stream)
    {
        if (!this.Powered || uLink.Network.isServer)
            return;
        // The packet is two bytes: flags, then engine RPM. Bits 2-3 carry throttle, bit 4 lights,
        // and values of 32 and above skid; the steer bits are not read.
        byte flags = stream.ReadByte();
        this._throttleTarget = (int)flags % 16 < 8 ? ((int)flags % 16 < 4 ? 0 : 1) : -1;
        this._rearSkid = flags >= (byte)32 ? 1 : 0;
        // Decodes to -6500..6500 through byte/250 scaling; e.g. byte 250 gives 6500 and byte 125
        // gives 0.
        this._targetEngineRPM = this.UnQuantizeRPM(stream.ReadByte(), 6500f);
        bool lightBit = (int)flags % 32 >= 16;
        if (this.Powered)
        {
            // Negative throttle also turns the brake lights on.
            if (lightBit || (double)this._throttleTarget < 0.0)
                this.SetLights(true);
            else
                this.SetLights(false);
        }
        else
            this.SetLights(false);
    }

    public Vector3 AverageNormal => this._averageNormal;

    protected override void UpdateAnimationData()
    {
    }

    private void OnExitVehicle()
    {
        // Dropping power makes later state packets ignored, and zeroing the targets lets the eased
        // values settle.
        this.Powered = false;
        this._rearRPM = 0.0f;
        this._frontRPM = 0.0f;
        this._rearSkid = 0.0f;
        this._steerTarget = 0.0f;
        this._throttleTarget = 0.0f;
        this._targetEngineRPM = 0.0f;
    }

    private float UnQuantizeRPM(byte rpm, float max = 200f) => (float)rpm / 250f * (max * 2f) - max;
}
