/*
 * Computes a player's camera pivot, camera pose, aim pose and fire ray, and writes them into
 * CamData objects. There are two entry paths. UpdateCamDataForPerspective reads motor state and
 * simulation recoil to fill SimData or a scratch object. UpdateCameraRender takes caller-supplied
 * pose values, steps a recoil spring and fills RenderData. Both paths load the shared _inputData
 * and call UpdateCameraData, which composes look direction, recoil and the active equipment
 * configuration, and goes through the vehicle's transform when the player is inside one.
 * ApplyForceToCamera adds to the spring's angular velocity, which the next UpdateCameraRender
 * integrates.
 */
using UnityEngine;

public class PlayerCamera : HurtMonoBehavior
{
	/// <summary>
	/// Pulls CameraSpringRotationOffset toward the render recoil effect angles; each
	/// UpdateCameraRender steps it by Time.deltaTime.
	/// </summary>
	public SpringVector3NoStore RenderRecoilSpring;
    [System.NonSerialized]
    public Vector3 CameraSpringAngularVelocity;
    [System.NonSerialized]
    public Vector3 CameraSpringRotationOffset;

    public EquipmentCameraConfiguration DefaultConfiguration;

    [System.NonSerialized]
    public EquipmentCameraConfiguration OverrideConfiguration = null;
    
    protected EntityReferenceCache _refCache;

    /// <summary>
    /// SimData is filled by UpdateCameraTickServer and RenderData by UpdateCameraRender; both
    /// references are readonly, so their contents are overwritten in place.
    /// </summary>
    public readonly CamData SimData = new CamData();
	public readonly CamData RenderData = new CamData();

	/// <summary>
	/// Pivot heights are lerped by the crouching amount (0 gives standing, 1 gives crouching) and
	/// added only in Y.
	/// </summary>
	public float StandingPivotHeight = 1.78f;
	public float CrouchingPivotHeigt = 1.17f;

	/// <summary>
	/// The inertia tensor for the camera spring rotation
	/// </summary>
	public Vector3 CameraSpringInertiaTensor = Vector3.one;
	/// <summary>
	/// The mass of the camera spring rotation
	/// </summary>
	public float CameraSpringMass = 1f;
	
	/// <summary>
	/// Used to remap crouch and sighted amounts as (a + o) / (1 + 2o); with o = 0.1, a = 0 becomes
	/// about 0.083 and a = 1 becomes about 0.917, so the 0..1 input lands strictly inside 0..1.
	/// </summary>
	public float CrouchOvershoot = 0.1f;

    /// <summary>
    /// Reused by both update paths, so GetSightedAmount reports whichever path ran last.
    /// </summary>
    private readonly CamUpdateInputData _inputData = new CamUpdateInputData();
    /// <summary>
    /// Target when UpdateCamDataForPerspective gets null; the returned object is overwritten by the
    /// next such call.
    /// </summary>
    private readonly CamData _tempCamData = new CamData();

    public void OnNetInstantiate()
    {
        // Clients fill RenderData once from the spawn transform. The crouching value 0 becomes 1 −
        // 0.083 ≈ 0.917 inside UpdateCameraRender, so the pivot sits at about 1.22, near the
        // crouching height.
        if (!uLink.Network.isServer)
        {
            UpdateCameraRender(transform.position, transform.rotation, transform.rotation, transform.rotation, 0, 0, true);
        }
    }
    public void Awake()
    {
        // Every update method dereferences _refCache without a null check, so Awake must run
        // first.
        _refCache = GetComponent<EntityReferenceCache>();
    }

    /// Updates the target camera data for the current simulation frame. This uses the camera position to 
    /// determinstically calculate the pivot both for accurary calculation and camera position. Makes determinstic 
    /// assumptions about the configuaration of the camera in the bounds and about the pivot shifting in the Y, not XZ
    /// plane.
    public void UpdateCameraData(CamUpdateInputData inputData)
    {
        // These stay at zero or identity outside a vehicle and are read only in the vehicle
        // branch.
        Vector3 insidePosition = Vector3.zero;
        Quaternion insideRotation = Quaternion.identity;
        var insideRootPosition = Vector3.zero;

        var data = inputData.data;

        data.IsFPS = inputData.isFPS;
        inputData.data.RootPosition = inputData.rootPosition;

        bool isInsideVehicle = false;
        if (_refCache.Motor.InsideVehicle != null)
        {
            isInsideVehicle = true;
            // Gives the vehicle's position and rotation plus the player's root offset in vehicle
            // space.
            _refCache.Motor.InsideVehicle.GetTransformInChildTime(out insidePosition, out insideRotation, out insideRootPosition);
        }

        EquipmentCameraConfiguration config = OverrideConfiguration ?? DefaultConfiguration;
        
        data.SightedAmount = inputData.sightedAmount;

        // calculate cam pivot posoition in camera space first
        Vector3 camPivotCameraSpace = new Vector3(0, Mathf.Lerp(StandingPivotHeight, CrouchingPivotHeigt, inputData.crouchingAmount));
        
        Vector3 calculatedPosition;
        Quaternion calculatedRotation;
        // The configuration supplies a local offset position and rotation that depend on crouch,
        // sight and perspective.
        config.GetData(out calculatedPosition, out calculatedRotation, inputData.crouchingAmount, inputData.sightedAmount, inputData.isFPS);

        // The configuration rotation is applied last, in the local frame of look direction plus
        // aim recoil; the configuration offset is then rotated by the result, so it orbits the
        // pivot with the view.
        var aimRot = inputData.lookDirection * inputData.aimRecoil * calculatedRotation;
        var aimCamPosFromCameraPivot = aimRot * calculatedPosition;

        // The aim pose uses the actual aim rotation and bullet recoil instead of look direction
        // and aim recoil, and feeds the fire ray below.
        var currentAimRot = inputData.currentAim * inputData.bulletRecoil * calculatedRotation;
        var currentAimPositionFromCameraPivot = currentAimRot * calculatedPosition;
        
        if(!isInsideVehicle)
        {
            // The pivot offset has only a Y component, so the root rotation is not needed to place
            // it.
            data.CamPivotWorldSpace = data.RootPosition + camPivotCameraSpace;
            data.CamPositionWorldSpace = data.CamPivotWorldSpace + aimCamPosFromCameraPivot;
            data.CamRotationWorldSpace = aimRot;

            data.RootRotation = inputData.rootRotation;

            data.AimCamPositionWorldSpace = data.CamPivotWorldSpace + currentAimPositionFromCameraPivot;
            data.AimCamRotationWorldSpace = currentAimRot; 
        }
        else
        {
            // In a vehicle the pivot height and root offset are in vehicle space, so they are
            // rotated by the vehicle rotation and then shifted by its position.
            data.CamPivotWorldSpace = insidePosition + insideRotation * (camPivotCameraSpace + insideRootPosition);
            data.CamPositionWorldSpace = insidePosition + insideRotation * (camPivotCameraSpace + insideRootPosition + aimCamPosFromCameraPivot);
            data.CamRotationWorldSpace = insideRotation * aimRot;
            data.RootRotation = insideRotation * inputData.rootRotation;

            // In a vehicle the aim pose copies the camera pose, so currentAim and bulletRecoil
            // have no effect there.
            data.AimCamPositionWorldSpace = data.CamPositionWorldSpace;
            data.AimCamRotationWorldSpace = data.CamRotationWorldSpace;
        }

        var fireCamRot = data.AimCamRotationWorldSpace;
        
        // Computed from the aim camera's forward line and the pivot before any vehicle camera
        // override below, so fire values never depend on that override.
        data.FirePositionWorldSpace = Mathfx.NearestPointDirection(data.AimCamPositionWorldSpace, data.AimCamRotationWorldSpace * Vector3.forward, data.CamPivotWorldSpace);
        data.FireRotationWorldSpace = fireCamRot;

        data.FireDirectionWorldSpace = data.AimCamRotationWorldSpace * Vector3.forward;
        
        // For a third-person vehicle seat with a rotation lock, the vehicle overwrites camera
        // position, rotation and pivot; the aim and fire values set above are left unchanged.
        if(isInsideVehicle && !inputData.isFPS && _refCache.Motor.InsideVehicle.GetRotationLockLevel() != EVehicleRotationLockLevel.Unrestricted)
        {
            _refCache.Motor.InsideVehicle.GetVehicleCamera(inputData.lookDirection, insideRotation, out data.CamPositionWorldSpace, 
                out data.CamRotationWorldSpace, out data.CamPivotWorldSpace);
        }
    }
    
    public void UpdateCameraTickServer()
    {
        EquiptmentRewindDependantState state = _refCache.EquipHandlerSim.RewindState; 
        
        // The server uses first person when the motor is in first person or the equipment rewind
        // state forces it.
        UpdateCamDataForPerspective(SimData, _refCache.Motor.State.Perspective == EPerspective.FirstPerson || state.IsForceFirstPerson);
    }

    public CamData UpdateCamDataForPerspective(CamData toWrite = null, bool isFps = true)
    {
        if (toWrite == null)
            toWrite = _tempCamData;

        var motorState = _refCache.Motor.State;
        
        // CrouchHeight is inverted here; for example, CrouchHeight 1 gives 0, which is remapped to
        // about 0.083 with the default overshoot.
        float crouchAmount = 1 - motorState.CrouchHeight;
        float sightedAmount = motorState.SightedAmount;

        // apply overshoot amount
        crouchAmount = (crouchAmount + CrouchOvershoot) / (1 + CrouchOvershoot * 2);
        sightedAmount = (sightedAmount + CrouchOvershoot) / (1 + CrouchOvershoot * 2);

		// add in recoil at the end so we can cache the calculated position without any offsets
		Quaternion recoilRotation;
        Quaternion bulletRotation;
        // The first out value is bullet recoil, used for the aim pose. The second is camera
        // recoil, which this path feeds in as aim recoil.
        _refCache.AttackConfiguration.CalculateRecoil(false, out bulletRotation, out recoilRotation);

        _inputData.data = toWrite;
        _inputData.rootPosition = _refCache.Motor.State.LastSimulationPosition;
        _inputData.currentAim = _refCache.Motor.RotationToAimDirectionCache;
        _inputData.lookDirection = Quaternion.LookRotation(_refCache.Motor.InputControls.DirectionVector);
        _inputData.rootRotation = _refCache.Motor.RootRotationXCache;
        _inputData.aimRecoil = recoilRotation;
        _inputData.bulletRecoil = bulletRotation;
        _inputData.crouchingAmount = crouchAmount;
        _inputData.sightedAmount = sightedAmount;
        _inputData.isFPS = isFps;
        
        UpdateCameraData(_inputData);

        return toWrite;
    }

    public float GetSightedAmount()
    {
        // Inverts the remap: x · (1 + 2o) − o. For example, 0.9167 · 1.2 − 0.1 = 1.
        return _inputData.sightedAmount * (1f + 2f * CrouchOvershoot) - CrouchOvershoot;
    }

    public void UpdateCameraRender(Vector3 rootPosition, Quaternion currentAim, Quaternion lookDirection, Quaternion rootRotation, 
        float crouchingAmount, float sightedAmount, bool isFPS)
    {
        Quaternion effectsRot;
        Quaternion recoilRot;
        float inaccuracy = _refCache.AttackConfiguration.GetInaccuracy();
        // Here the second recoil output does not enter UpdateCameraData; it only drives the
        // spring, and aimRecoil is set to identity below.
        _refCache.AttackConfiguration.CalculateRecoil(true, out recoilRot, out effectsRot);
        
        // add in recoil at the end so we can cache the calculated position without any offsets
        Vector3 eulerValue = effectsRot.eulerAngles;
        eulerValue = eulerValue.Clamp360Ranges();
        
        // Steps the offset and angular velocity toward the clamped effect angles over this frame's
        // delta time.
        RenderRecoilSpring.RK4Spring(eulerValue, ref CameraSpringRotationOffset, ref CameraSpringAngularVelocity, Time.deltaTime);

        // apply overshoot amount
        crouchingAmount = (crouchingAmount + CrouchOvershoot) / (1 + CrouchOvershoot * 2);
        sightedAmount = (sightedAmount + CrouchOvershoot) / (1 + CrouchOvershoot * 2);

        _inputData.data = RenderData;
        _inputData.rootPosition = rootPosition;
        _inputData.currentAim = currentAim;
        _inputData.lookDirection = lookDirection;
        _inputData.rootRotation = rootRotation;
        _inputData.aimRecoil = Quaternion.identity;
        _inputData.bulletRecoil = recoilRot;
        // This path takes crouching in the opposite sense to UpdateCamDataForPerspective. For
        // example, 1 is remapped to 0.917, then becomes 0.083, which puts the pivot near standing
        // height.
        _inputData.crouchingAmount = 1 - crouchingAmount;
        _inputData.sightedAmount = sightedAmount;
        _inputData.isFPS = isFPS;

        UpdateCameraData(_inputData);

		RenderData.WeaponInacuracy = inaccuracy;
		// Right-multiplied, so the spring rotates the camera in its own local frame; position, aim
		// and fire values are not changed.
		RenderData.CamRotationWorldSpace *= Quaternion.Euler(CameraSpringRotationOffset);
    }

    /// <summary>
    /// Applies a force to the camera world position and rotation. The relative position is relative to the camera's canonical position (RenderData.CamRotationWorldSpace)
    /// </summary>
    public void ApplyForceToCamera(Vector3 relativePosition, Vector3 force)
    {
        // The rotation used for the local conversion is read from the focused player's camera,
        // while the spring velocity changed below belongs to this instance.
        PlayerCamera playerCamera = Singleton<GameManager>.Instance.FocusedPlayerReferenceCache.PlayerCamera;

        Quaternion undoCamRotationOffset = Quaternion.Inverse(playerCamera.RenderData.CamRotationWorldSpace);

        force = undoCamRotationOffset * force;
        relativePosition = undoCamRotationOffset * relativePosition;

	    // Torque is r × F, both taken in camera-local space.
	    Vector3 angularForce = Vector3.Cross(relativePosition, force);

	    Vector3 inertiaTensor = CameraSpringInertiaTensor * CameraSpringMass;

	    // Per-axis division by mass times tensor; a zero component gives an infinite or NaN
	    // acceleration on that axis.
	    Vector3 angularAcceleration = new Vector3(angularForce.x / inertiaTensor.x, angularForce.y / inertiaTensor.y, angularForce.z / inertiaTensor.z); 

	    // Added as an instant velocity change with no time step; the next UpdateCameraRender
	    // integrates it.
	    CameraSpringAngularVelocity += angularAcceleration;
    }

    /// <summary>
    /// A single instance is reused by both update paths, so its fields hold only the most recent
    /// call's inputs.
    /// </summary>
    public class CamUpdateInputData
    {
        // defines a static callstructure for updating the render camera for a simualation frame
        public CamData data;
        public Vector3 rootPosition;
        public Quaternion currentAim;
        public Quaternion lookDirection;
        public Quaternion rootRotation;
        public Quaternion aimRecoil;
        public Quaternion bulletRecoil;
        public float crouchingAmount;
        public float sightedAmount;
        public bool isFPS;
    }
}
