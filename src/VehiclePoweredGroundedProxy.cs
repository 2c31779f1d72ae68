/*
 * Drives the client-side look of a wheeled vehicle from compact network updates. ReadStateUpdate
 * unpacks a flag byte and three quantized RPM bytes into target steer, throttle, skid and wheel
 * speeds. Update eases the visible values toward those targets each frame. While powered, it also
 * casts a ray down each wheel's suspension to place and spin the wheel, and collects a grounded
 * flag and an averaged ground normal. The eased rear skid picks the ground material under most
 * wheels to colour the smoke, and starts or stops the skid effects. When unpowered, wheels are
 * only re-placed through ForceRecalcWheelPositions after the body moves.
 */
using System;
using System.Collections.Generic;
using uLink;
using UnityEngine;

public class VehiclePoweredGroundedProxy : VehicleProxyBase
{
    /// <summary>
    /// Per-wheel setup and cached state; each entry's collider transform gives the rest position
    /// and suspension direction, and its renderer transform is what gets moved and spun.
    /// </summary>
    public ClientWheelData[] Wheels;
    /// <summary>
    /// Extra ray length past the wheel radius, and how far a wheel hangs below its rest point when
    /// nothing is hit.
    /// </summary>
    public float SuspensionDistance = 0.6f;
    /// <summary>
    /// Steering angle in degrees for full left or right; a networked steer is always
    /// -SteeringRange, 0 or +SteeringRange.
    /// </summary>
    public float SteeringRange = 25f;
    /// <summary>
    /// Smoothed engine speed, eased toward the networked target in Update and read through
    /// GetEngineData.
    /// </summary>
    [NonSerialized]
    public float EngineRPM;
    [NonSerialized]
    public float ThrottleAmount;
    private WheelEffect _wheelEffect;
    /// <summary>
    /// _rearRPM and _frontRPM are the networked wheel spins in revolutions per minute, used
    /// directly without easing.
    /// </summary>
    private float _rearRPM;
    private float _steerAngle;
    private float _frontRPM;
    /// <summary>
    /// Targets written by ReadStateUpdate; Update eases the matching visible values toward them.
    /// </summary>
    private float _steerTarget;
    private float _targetEngineRPM;
    private float _throttleTarget;
    /// <summary>
    /// _rearSkid is 0 or 1 from the network; _rearSkidAverage is its eased copy, which gates the
    /// skid effects.
    /// </summary>
    private float _rearSkid;
    private float _rearSkidAverage;
    private bool _grounded;
    /// <summary>
    /// Grounded wheels this frame, used to divide the summed hit normals.
    /// </summary>
    private int _groundedCount;
    private Vector3 _averageNormal = Vector3.up;

    protected override void OnNetInstantiate()
    {
        base.OnNetInstantiate();
        // Targets are reset so a spawned instance starts still; EngineRPM and ThrottleAmount are
        // not reset here and ease down toward the zero targets.
        _rearRPM = 0f;
        _steerAngle = 0f;
        _frontRPM = 0f;
        _steerTarget = 0f;
        _targetEngineRPM = 0f;
        _throttleTarget = 0f;
        _rearSkid = 0f;
        _rearSkidAverage = 0f;
        _grounded = false;
        _groundedCount = 0;
    }

    protected override void Awake()
    {
        base.Awake();
        // The skid branch of Update uses this, so a powered vehicle is expected to have a
        // WheelEffect among its children.
        _wheelEffect = this.GetComponentInChildren<WheelEffect>();
        for (int index = 0; index < Wheels.Length; ++index)
        {
            ClientWheelData wheel = Wheels[index];
            // Each collider's starting local position becomes its suspension rest point; both
            // placement methods rotate it by the body pose every time.
            wheel.WheelCache.BasePosition = wheel.ColliderTransform.localPosition;
        }
        // Leaving the driver seat drops power and zeroes the targets.
        DriverSeat.OnExit += OnExitVehicle;
    }

    private void Update()
    {
        // Each frame closes 4*deltaTime of the gap, about 6.7% at 60 fps, so a sudden change is
        // roughly two thirds complete after a quarter second.
        _steerAngle = Mathf.Lerp(_steerAngle, _steerTarget, 4f * Time.deltaTime);
        EngineRPM = Mathf.Lerp(EngineRPM, _targetEngineRPM, 4f * Time.deltaTime);
        ThrottleAmount = Mathf.Lerp(ThrottleAmount, _throttleTarget, 4f * Time.deltaTime);
        // These four run even when unpowered, so after OnExitVehicle zeroes the targets the engine
        // data and skid average wind down smoothly.
        _rearSkidAverage = Mathf.Lerp(_rearSkidAverage, _rearSkid, 4f * Time.deltaTime);

        // Unpowered vehicles re-place their wheels only after a real move or turn. Powered
        // vehicles place them in the smoothed update below.
        if (!IsPowered() && ((transform.position - _positionCache).sqrMagnitude > 0.001f || Quaternion.Angle(transform.rotation, _rotationCache) > 0.5f))
        {
            _positionCache = transform.position;
            _rotationCache = transform.rotation;
            ForceRecalcWheelPositions();
        }

        if (!IsPowered())
            return;

        // The cached pose anchors this frame's wheel rays; grounded data is rebuilt from zero by
        // the wheel loop.
        _positionCache = transform.position;
        _rotationCache = transform.rotation;
        _grounded = false;
        _averageNormal = Vector3.zero;
        _groundedCount = 0;

        for (int index = 0; index < Wheels.Length; ++index)
        {
            ClientWheelData wheel = Wheels[index];
            // Rear wheels spin at the rear RPM and front wheels at the front RPM; only front
            // wheels take the steer angle, and the suspension ray points along the collider's
            // local -up.
            UpdateWheel(wheel.RendererTransform, wheel.WheelCache, !wheel.IsFront ? _rearRPM : _frontRPM, wheel.Radius, -wheel.ColliderTransform.up, wheel.IsFront, wheel.Flip);
        }
        // Summed normals divided by the grounded count; e.g. hits with (0,1,0) and (0,0.8,0.6)
        // give (0,0.9,0.3). With no hits the result falls back to world up.
        if (_averageNormal != Vector3.zero)
            _averageNormal /= (float)_groundedCount;
        else
            _averageNormal = Vector3.up;
        // The raw skid is 0 or 1, so the eased average crosses 0.5 about 0.17 s after skidding
        // starts or stops, which keeps the effects from flickering on brief changes.
        if ((double)_rearSkidAverage > 0.5)
        {
            // Smoke colour follows the material under most grounded wheels.
            EMaterialType groundedMaterial = GetGroundedMaterial();
            ParticleSystem.MinMaxGradient materialSkidColors = GetMaterialSkidColors(groundedMaterial);
            // The colour range is modified as a struct copy and then assigned back, which is what
            // applies it.
            var skidMain = this._wheelEffect.skidParticles.main;
            var currentMain = skidMain.startColor;
            currentMain.colorMin = materialSkidColors.colorMin;
            currentMain.colorMax = materialSkidColors.colorMax;
            skidMain.startColor = currentMain;
            this._wheelEffect.EmitTyreSmoke();
            // Audio is started only when not already playing, so it does not restart every frame.
            if (!this._wheelEffect.PlayingAudio)
                this._wheelEffect.PlayAudio();
        }
        else
        {
            this._wheelEffect.EndSkidTrail();
            this._wheelEffect.StopAudio();
        }
        UpdateAnimationData();
    }

    public override void ReadStateUpdate(uLink.BitStream stream)
    {
        // State is applied only on clients and only while powered.
        if (!Powered || uLink.Network.isServer)
            return;
        // The packet is four bytes: flags, rear RPM, front RPM, engine RPM. Flag bits 0-1 steer,
        // 2-3 throttle, 4 lights, values of 32 and above mean skid. For example 37 gives steer
        // code 1 (centred), 37 % 16 = 5 (forward), 37 % 32 = 5 (lights bit clear) and 37 >= 32
        // (skidding).
        byte flags = stream.ReadByte();
        int steerBits = (int)flags % 4;
        // A low nibble of 0-3 means no throttle, 4-7 forward (1), and 8-15 reverse (-1).
        _throttleTarget = flags % 16 < 8 ? (flags % 16 < 4 ? 0 : 1) : -1;
        _rearSkid = flags < 32 ? 0 : 1;
        // Steer code 0 is full left, 1 is centred, and 2 or 3 is full right.
        _steerTarget = steerBits != 0 ? (steerBits != 1 ? SteeringRange : 0f) : -SteeringRange;
        // Wheel spins decode to the range -200..200 RPM and the engine speed to -6500..6500.
        _rearRPM = UnQuantizeRPM(stream.ReadByte(), 200f);
        _frontRPM = UnQuantizeRPM(stream.ReadByte(), 200f);
        _targetEngineRPM = UnQuantizeRPM(stream.ReadByte(), 6500f);
        var lightBit = flags % 32 >= 16;
        if (Powered)
        {
            // Brake lights come on for the lights bit or for negative throttle.
            if (lightBit || (double)_throttleTarget < 0.0)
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
        // The animator gets this frame's grounded state and the raw network skid rather than the
        // eased average.
        this._vehiclePlayerAnimator.SetIsGrounded(this._grounded);
        this._vehiclePlayerAnimator.SetDriftWeight(_rearSkid);
    }

    public void SetWheelRadius(int wheelIndex, float radius)
    {
        // wheelIndex must lie within Wheels.
        Wheels[wheelIndex].SetRadius(radius);
    }

    private void OnExitVehicle()
    {
        // Dropping power stops Update from placing wheels, and zeroing every target lets the eased
        // values settle to rest.
        Powered = false;
        _rearRPM = 0f;
        _frontRPM = 0f;
        _rearSkid = 0f;
        _steerTarget = 0f;
        _throttleTarget = 0f;
        _targetEngineRPM = 0f;
    }

    private void UpdateWheel(Transform wheel, WheelCache cache, float rpm, float radius, Vector3 suspensionDirection, bool steer = false, bool flip = false)
    {
        // Angle between body forward and the suspension direction; a suspension pointing straight
        // down gives 90 degrees.
        float suspensionAngle = Vector3.Angle(this.transform.forward, suspensionDirection);
        // The ray origin backs off along forward by radius/tan(angle). At 90 degrees the tangent
        // is huge, so the offset is near zero; at 60 degrees with radius 0.4 it is about 0.23.
        float rayBackOffset = radius / Mathf.Tan(suspensionAngle * ((float)Math.PI / 180f));
        // Rest point in world space, taken from the cached body pose rather than the live
        // transform.
        Vector3 restPosition = this.transform.rotation * cache.BasePosition + this._positionCache;
        RaycastHit hitInfo;
        // The ray reaches SuspensionDistance + radius, e.g. 0.6 + 0.4 = 1.0, and hits the
        // VisualWheel layer only.
        cache.LastGrounded = Physics.Raycast(restPosition + -this.transform.forward * rayBackOffset, suspensionDirection, out hitInfo, this.SuspensionDistance + radius, LayerMaskManager.VisualWheel);
        // A miss hangs the wheel at full extension, which is the rest point plus
        // SuspensionDistance along the suspension.
        Vector3 targetPosition;
        if (cache.LastGrounded)
        {
            // The wheel centre sits one radius above the hit point along body up.
            targetPosition = hitInfo.point + this.transform.up * radius;
            this._grounded = true;
            this._averageNormal += hitInfo.normal;
            ++this._groundedCount;

            // Terrain asks its lookup for the material at the hit point, and other colliders use
            // their MaterialConfig; if either component is missing, the material falls back to
            // Dirt.
            if (hitInfo.collider is TerrainCollider)
            {
                TerrainMaterialLookup terrainLookup = ((Component)hitInfo.transform).GetComponent<TerrainMaterialLookup>();
                if (terrainLookup != null)
                    cache.LastGroundMaterial = terrainLookup.GetMaterialAtPoint(hitInfo.point);
                else
                    cache.LastGroundMaterial = EMaterialType.Dirt;
            }
            else
            {
                MaterialConfig materialConfig = ((Component)hitInfo.transform).GetComponent<MaterialConfig>();
                if (materialConfig != null)
                    cache.LastGroundMaterial = materialConfig.Material;
                else
                    cache.LastGroundMaterial = EMaterialType.Dirt;
            }
        }
        else
            targetPosition = restPosition + suspensionDirection * this.SuspensionDistance;
        // The target is made local to the renderer's parent and eased at 20*deltaTime, about a
        // third of the gap per frame at 60 fps, which softens suspension jumps.
        Vector3 localPosition = wheel.parent.InverseTransformPoint(targetPosition);
        cache.LastPosition = Vector3.Lerp(cache.LastPosition, localPosition, 20f * Time.deltaTime);
        wheel.localPosition = cache.LastPosition;
        // Spin adds rpm/60 revolutions per second times 360 degrees; e.g. 200 RPM at 0.02 s per
        // frame adds 24 degrees.
        cache.LastRotation += rpm / 60f * 360f * Time.deltaTime;
        // Euler X is the spin, Y the steer for front wheels, and Z a 180 degree flip for mirrored
        // wheels.
        wheel.localRotation = Quaternion.Euler(cache.LastRotation, !steer ? 0.0f : _steerAngle, !flip ? 0.0f : -180f);
        Mathf.Repeat(cache.LastRotation, 1080f);
    }

    /// <summary>
    /// Maps 0..250 linearly onto -max..max, with 125 giving zero; e.g. byte 200 with max 200 gives
    /// 200/250*400-200 = 120.
    /// </summary>
    private float UnQuantizeRPM(byte rpm, float max = 200f) => (float)rpm / 250f * (max * 2f) - max;

    public override bool IsPowered() => Powered;

    public override void GetEngineData(out float engineRPM, out float throttleAmount)
    {
        engineRPM = EngineRPM;
        throttleAmount = ThrottleAmount;
    }

    /// <summary>
    /// Snaps every wheel to its ground contact with no easing; Update calls this when an unpowered
    /// body moves or turns.
    /// </summary>
    public void ForceRecalcWheelPositions()
    {
        for (int index = 0; index < Wheels.Length; ++index)
        {
            ClientWheelData wheel = Wheels[index];
            UpdateWheelNonUpdate(wheel.RendererTransform, wheel.WheelCache, !wheel.IsFront ? _rearRPM : _frontRPM, wheel.Radius, -wheel.ColliderTransform.up, wheel.IsFront, wheel.Flip);
        }
    }

    /// <summary>
    /// Uses the same ray and material logic as UpdateWheel, but writes the target position directly
    /// and leaves _grounded, the normal sum and the count untouched.
    /// </summary>
    private void UpdateWheelNonUpdate(Transform wheel, WheelCache cache, float rpm, float radius, Vector3 suspensionDirection, bool steer = false, bool flip = false)
    {
        float suspensionAngle = Vector3.Angle(this.transform.forward, suspensionDirection);
        float rayBackOffset = radius / Mathf.Tan(suspensionAngle * ((float)Math.PI / 180f));
        Vector3 restPosition = this.transform.rotation * cache.BasePosition + this._positionCache;
        RaycastHit hitInfo;
        cache.LastGrounded = Physics.Raycast(restPosition + -this.transform.forward * rayBackOffset, suspensionDirection, out hitInfo, this.SuspensionDistance + radius, LayerMaskManager.VisualWheel);
        Vector3 targetPosition;
        if (cache.LastGrounded)
        {
            targetPosition = hitInfo.point + this.transform.up * radius;
            if (hitInfo.collider is TerrainCollider)
            {
                TerrainMaterialLookup terrainLookup = ((Component)hitInfo.transform).GetComponent<TerrainMaterialLookup>();
                if (terrainLookup != null)
                    cache.LastGroundMaterial = terrainLookup.GetMaterialAtPoint(hitInfo.point);
                else
                    cache.LastGroundMaterial = EMaterialType.Dirt;
            }
            else
            {
                MaterialConfig materialConfig = ((Component)hitInfo.transform).GetComponent<MaterialConfig>();
                if (materialConfig != null)
                    cache.LastGroundMaterial = materialConfig.Material;
                else
                    cache.LastGroundMaterial = EMaterialType.Dirt;
            }
        }
        else
            targetPosition = restPosition + suspensionDirection * this.SuspensionDistance;
        cache.LastPosition = wheel.parent.InverseTransformPoint(targetPosition);
        wheel.localPosition = cache.LastPosition;
        cache.LastRotation += rpm / 60f * 360f * Time.deltaTime;
        wheel.localRotation = Quaternion.Euler(cache.LastRotation, !steer ? 0.0f : _steerAngle, !flip ? 0.0f : -180f);
        Mathf.Repeat(cache.LastRotation, 1080f);
    }

    /// <summary>
    /// Returns the material under most grounded wheels, or Dirt when no wheel is grounded. The
    /// shared static counter is cleared first so earlier counts do not carry over. Only a strictly
    /// greater count replaces the current pick, so a tie keeps whichever material the enumerator
    /// yields first.
    /// </summary>
    private EMaterialType GetGroundedMaterial()
    {
        VehicleProxyBase._materialCounter.Clear();
        for (int index = 0; index < Wheels.Length; ++index)
        {
            WheelCache wheelCache = Wheels[index].WheelCache;
            if (wheelCache.LastGrounded)
            {
                int count;
                if (VehicleProxyBase._materialCounter.TryGetValue(wheelCache.LastGroundMaterial, out count))
                    VehicleProxyBase._materialCounter[wheelCache.LastGroundMaterial] = count + 1;
                else
                    VehicleProxyBase._materialCounter.Add(wheelCache.LastGroundMaterial, 1);
            }
        }
        if (VehicleProxyBase._materialCounter.Count == 0)
            return EMaterialType.Dirt;
        EMaterialType mostCommon = EMaterialType.Dirt;
        Dictionary<EMaterialType, int>.Enumerator materialCounts = VehicleProxyBase._materialCounter.GetEnumerator();
        int highestCount = 0;
        while (materialCounts.MoveNext())
        {
            KeyValuePair<EMaterialType, int> current = materialCounts.Current;
            if (current.Value > highestCount)
            {
                current = materialCounts.Current;
                mostCommon = current.Key;
                highestCount = materialCounts.Current.Value;
            }
        }
        return mostCommon;
    }

    /// <summary>
    /// Returns a start-colour range for each ground material; the hard surfaces share one pair, and
    /// any unlisted material, Dirt included, takes the default.
    /// </summary>
    private static ParticleSystem.MinMaxGradient GetMaterialSkidColors(
      EMaterialType material)
    {
        switch (material)
        {
            case EMaterialType.Wood:
            case EMaterialType.Stone:
            case EMaterialType.Metal:
            case EMaterialType.Brick:
            case EMaterialType.Glass:
            case EMaterialType.Road:
                return new ParticleSystem.MinMaxGradient(new Color(1f, 1f, 1f, 0.47058824f), new Color(0.47058824f, 0.47058824f, 0.47058824f, 0.47058824f));
            case EMaterialType.Snow:
                return new ParticleSystem.MinMaxGradient(new Color(1f, 1f, 1f, 0.47058824f), new Color(0.73333335f, 0.8901961f, 0.8980392f, 0.52156866f));
            case EMaterialType.Flesh:
                return new ParticleSystem.MinMaxGradient(new Color(1f, 0.0f, 0.0f, 0.47058824f), new Color(0.5058824f, 0.0f, 0.0f, 0.52156866f));
            case EMaterialType.Sand:
                return new ParticleSystem.MinMaxGradient(new Color(0.93333334f, 0.80784315f, 0.39215687f, 0.47058824f), new Color(0.39607844f, 0.3137255f, 0.050980393f, 0.5568628f));
            default:
                return new ParticleSystem.MinMaxGradient(new Color(0.29411766f, 0.2627451f, 0.22745098f, 0.46666667f), new Color(0.27058825f, 0.19215687f, 0.09019608f, 0.52156866f));
        }
    }
}
