/*
 * Drives the scene camera in each LateUpdate from the focused player's camera render data. In
 * third person, a box cast against scene geometry pulls the camera in along the orbit line, and
 * the camera eases back out once the path clears. Options changes reconfigure the world camera's
 * rendering path, depth texture, far plane, sky scale and HDR, and game state changes toggle the
 * world and weapon cameras. FocusRagdoll keeps the camera in place and aims it at a ragdoll until
 * SetTarget or FocusPlayer clears that focus. HandleJumpNicely starts a half-second blend from the
 * pose held at that call. Each frame also writes the near and far planes and a pitch-scaled
 * billboard forward vector to global shader properties.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class CameraManager : Singleton<CameraManager>
{
    // Runtime variables and caches
    private float _lastClippedDistance;

    private EntityReferenceCache _focusedPlayer;
    private Transform _transform;
    private Ray collisionRay;
    private RaycastHit hit;

    public bool DebugMode;
    private bool RagdollFocus;
    private Transform _ragdollObject;

    /// <summary>
    /// Gap kept between a box cast hit and the camera, so a hit at 2.2 places the camera at 2.0,
    /// and never below 0.
    /// </summary>
    private float CollisionOffset = 0.2f;

    /// <summary>
    /// This class sets these springs only in FocusRagdoll, from the camera's forward direction and
    /// position.
    /// </summary>
    public SpringVector3 RotationSpring;
    public SpringVector3 ThirdPersonPositionSpring;

    public float TreeBillboardAngleLimit = 30.0f;

    /// <summary>
    /// Seconds of jump blend left. It starts negative so no blend runs, is set to 0.5 by
    /// HandleJumpNicely, and drops by deltaTime every frame.
    /// </summary>
    private float _smoothTimeLeft = -1f;
    private Quaternion _smoothStartRotation;
    private Vector3 _smoothStartPosition;

    /// <summary>
    /// Final camera position written at the end of the latest LateUpdate.
    /// </summary>
    public Vector3 PositionCache = Vector3.zero;

    /// <summary>
    /// Reused buffer filled by CalculateFrustumCorners in LateUpdate, before
    /// IsFirstPersonNearClipSafe and the box cast read it.
    /// </summary>
    private Vector3[] _frustrumCorners = new Vector3[4];

    public override void Awake()
    {
        base.Awake();

        // Subscribes only when an OptionsManager exists; without one, OnOptionsInvalidated never
        // runs here.
        if(Singleton<OptionsManager>.HasInstance())
        {
            Singleton<OptionsManager>.Instance.OnInvalidated.AddListener(OnOptionsInvalidated);
        }
        else
        {
            Debug.LogWarning("No OptionsManager found in scene!");
        }

        _transform = GetComponent<Transform>();
    }

    void OnOptionsInvalidated(OptionsConfiguration currentOptions)
    {
        Camera worldCamera = Singleton<WorldCamera>.Instance.Camera;

        switch(currentOptions.RenderingPath)
        {
            case OptionsConfiguration.ERenderPath.Forward:
                worldCamera.renderingPath = UnityEngine.RenderingPath.Forward;
                break;
            case OptionsConfiguration.ERenderPath.Deferred:
                worldCamera.renderingPath = UnityEngine.RenderingPath.DeferredShading;
                break;
        }

        // The depth texture is enabled only when SSAO or atmospheric scattering is on.
        worldCamera.depthTextureMode = currentOptions.SSAOOn || currentOptions.AtmosphericScattering ? DepthTextureMode.Depth : DepthTextureMode.None;
        // This way the fog stays more consistent,
        // but we don't actually have to draw more of the world
        worldCamera.farClipPlane = (currentOptions.PotatoMode ? 800 : 2000) * 0.75f;
        // The sky sits 50 units inside the far plane: a far plane of 1500 gives 1450, and potato
        // mode's 600 gives 550.
        Singleton<TOD_Sky>.Instance.transform.localScale = (worldCamera.farClipPlane - 50f) * Vector3.one;
        // HDR is allowed only when bloom or god rays are on.
        worldCamera.allowHDR = currentOptions.BloomOn || currentOptions.GodRaysOn;
        worldCamera.allowMSAA = false;
    }

    public void Start()
    {
        Camera worldCamera = Singleton<WorldCamera>.Instance.Camera;
        worldCamera.layerCullSpherical = true;
        // Mouse events go only to layers this camera does not render.
        worldCamera.eventMask = ~worldCamera.cullingMask;

        worldCamera.eventMask = ~worldCamera.cullingMask;

        if ( GameManager.HasInstance() ) {
            GameManager gmanager = GameManager.Instance;
            // Appends StateChanged to the existing delegate chain instead of replacing it; nothing
            // is subscribed when there is no GameManager.
            gmanager.OnGameStateChange =
                (GameManager.GameStateChangeEvent)Delegate.Combine(
                    gmanager.OnGameStateChange,
                    new GameManager.GameStateChangeEvent(this.StateChanged)
                );
        }

        // On macOS players the eye adaptation component is disabled, if present.
        if ( Application.platform == RuntimePlatform.OSXPlayer ) {
            DeluxeEyeAdaptation eyeScript = GetComponent<DeluxeEyeAdaptation>();
            if ( eyeScript != null ) {
                eyeScript.enabled = false;
            }
        }
    }

    public void SetTarget(GameObject target)
    {
        // Switches the new target's animation inputs out of first person and drops any ragdoll
        // focus.
        _focusedPlayer = target.GetComponent<EntityReferenceCache>();
        _focusedPlayer.RenderManager.AnimationInputs.SetFirstPerson(false);
        RagdollFocus = false;
    }

    private void StateChanged(EGameState oldState, EGameState newState)
    {

        // Hosting disables both cameras; every other state enables them again.
        if (newState == EGameState.Hosting)
        {
            Singleton<WeaponCamera>.Instance.Camera.enabled = false;
            Singleton<WorldCamera>.Instance.Camera.enabled = false;
        }
        else
        {
            Singleton<WeaponCamera>.Instance.Camera.enabled = true;
            Singleton<WorldCamera>.Instance.Camera.enabled = true;
        }
    }

    public void LateUpdate()
    {
        // Without a focused player nothing updates, including the shader globals.
        if (_focusedPlayer == null)
        {
            return;
        }

        // x holds the near plane and y the far plane.
        Shader.SetGlobalVector("_HurtWorldCameraFrustum", new Vector2(Singleton<WorldCamera>.Instance.Camera.nearClipPlane, Singleton<WorldCamera>.Instance.Camera.farClipPlane));

        var cameraData = _focusedPlayer.PlayerCamera.RenderData;

        // Counted down before the blend check, so a fresh 0.5 already blends a little on this
        // frame.
        _smoothTimeLeft -= Time.deltaTime;

        Vector3 positionFinal = cameraData.CamPositionWorldSpace;
        Quaternion rotationFinal = cameraData.CamRotationWorldSpace;
        // Ragdoll focus keeps the camera where it is and only turns it toward the ragdoll.
        if(RagdollFocus)
        {
            positionFinal = _transform.position;
            rotationFinal = Quaternion.LookRotation(_ragdollObject.position - positionFinal, Vector3.up);
        }
        else if (_focusedPlayer.Motor.State.Perspective != EPerspective.FirstPerson)
        {
            // Move camera from orbit point past first person range to next frame's third person position
            Vector3 firstPersonFirstHop = cameraData.CamRotationWorldSpace * Vector3.forward * Singleton<WorldCamera>.Instance.Camera.nearClipPlane;

            // Both ends are pushed forward by one near-plane distance, so the cast runs from just
            // ahead of the pivot to just ahead of the desired camera spot. The hop is subtracted
            // again when the final position is built.
            Vector3 orbitPoint = (cameraData.CamPivotWorldSpace + firstPersonFirstHop);

            Vector3 targetPosition = (cameraData.CamPositionWorldSpace + firstPersonFirstHop);

            float distance = Vector3.Distance(orbitPoint, targetPosition);
            int layermask = LayerMaskManager.CameraCollisions;

            float validDistance = distance;

            Camera camera = Singleton<WorldCamera>.Instance.Camera;
            // Fills the camera-space corners of the near plane. Corner 2's x and y become the half
            // extents of a flat box, used by both the overlap check and the cast.
            camera.CalculateFrustumCorners(new Rect(0.0f, 0.0f, 1.0f, 1.0f), camera.nearClipPlane, Camera.MonoOrStereoscopicEye.Mono, _frustrumCorners);

            // If the orbit point already overlaps geometry, the distance becomes 0 and the camera
            // collapses onto the pivot.
            if (IsFirstPersonNearClipSafe(orbitPoint, cameraData.CamRotationWorldSpace, layermask))
            {

                Vector3 boxCastDirection = orbitPoint - targetPosition;

                Vector3 hitBox = _frustrumCorners[2];
                hitBox.z = 0;
                // Casts from the orbit point toward the target position, rotated with the camera,
                // for the full orbit distance, ignoring triggers.
                bool collideWithScene = Physics.BoxCast(orbitPoint, hitBox, -boxCastDirection, out hit, cameraData.CamRotationWorldSpace, distance, layermask, QueryTriggerInteraction.Ignore);

                if (DebugMode)
                {
                    // Flattens the corners onto the camera plane for the debug lines only; hitBox
                    // was already copied.
                    _frustrumCorners[0].z = 0;
                    _frustrumCorners[1].z = 0;
                    _frustrumCorners[2].z = 0;
                    _frustrumCorners[3].z = 0;

                    DebugHelper.DrawCube(targetPosition, hitBox, cameraData.CamRotationWorldSpace, collideWithScene ? Color.red : Color.green, Time.deltaTime);
                    Debug.DrawLine(orbitPoint + (cameraData.CamRotationWorldSpace * _frustrumCorners[0]), targetPosition + (cameraData.CamRotationWorldSpace * _frustrumCorners[0]), collideWithScene ? Color.red : Color.green, Time.deltaTime);
                    Debug.DrawLine(orbitPoint + (cameraData.CamRotationWorldSpace * _frustrumCorners[1]), targetPosition + (cameraData.CamRotationWorldSpace * _frustrumCorners[1]), collideWithScene ? Color.red : Color.green, Time.deltaTime);
                    Debug.DrawLine(orbitPoint + (cameraData.CamRotationWorldSpace * _frustrumCorners[2]), targetPosition + (cameraData.CamRotationWorldSpace * _frustrumCorners[2]), collideWithScene ? Color.red : Color.green, Time.deltaTime);
                    Debug.DrawLine(orbitPoint + (cameraData.CamRotationWorldSpace * _frustrumCorners[3]), targetPosition + (cameraData.CamRotationWorldSpace * _frustrumCorners[3]), collideWithScene ? Color.red : Color.green, Time.deltaTime);
                }

                if (collideWithScene)
                {
                    validDistance = Mathf.Max(0, hit.distance - CollisionOffset);
                }

                const float fastLerpSpeed = 4.0f;
                // Moving closer applies at once, but moving out is eased. With deltaTime 0.016 the
                // factor is 0.064, so going from 1 toward 3 gives 1.128 this frame.
                if (_lastClippedDistance < validDistance)
                {
                    validDistance = Mathf.Lerp(_lastClippedDistance, validDistance, fastLerpSpeed * Time.deltaTime);
                }
            }
            else
            {
                validDistance = 0;
            }

            // Without clipping, the render data position stays. Here distance is above 0, so the
            // division below has a nonzero divisor.
            if (validDistance < distance)
            {
                _lastClippedDistance = validDistance;

                // Example: distance 4 with a valid distance of 2 lands halfway between the orbit
                // point and the target, then removes the hop.
                positionFinal = (Vector3.Lerp(orbitPoint, targetPosition, _lastClippedDistance / distance)) - firstPersonFirstHop;
            }
        }

        if (_smoothTimeLeft > 0)
        {
            // With 0.5 s set, t is 0 at the start, 0.5 with 0.25 s left, and 1 as time runs out;
            // SmoothStep eases both ends.
            float t = Mathf.SmoothStep(0.0f, 1.0f, 1.0f - (_smoothTimeLeft * 2.0f));

            positionFinal = Vector3.Lerp(_smoothStartPosition, positionFinal, t);
            rotationFinal = Quaternion.Lerp(_smoothStartRotation, rotationFinal, t);
        }

        _transform.rotation = rotationFinal;
        _transform.position = positionFinal;

        // Cache camera forward in shader
        Vector3 billboardForward = Singleton<WorldCamera>.Instance.transform.forward;
        // eulerAngles.x lies in 0 to 360: 270 and above means the camera is pitched upward, below
        // that it is pitched downward.
        float pitchAngle = Singleton<WorldCamera>.Instance.transform.eulerAngles.x;

        if(pitchAngle >= 270)
        {
            // Upward example: 300 becomes 30, then 60, which normalizes to 0.667; straight up at
            // 270 gives 1.
            pitchAngle -= 270;
            // Billboard grass shouldn't billboard once angle is past vertical
            // And also shouldn't invert
            pitchAngle = 90 - pitchAngle;
        }
        else
        {
            // If above the billboard limit, smooth out the rotating up during color swaps
            if(pitchAngle > TreeBillboardAngleLimit)
            {
                // Downward pitch past the limit fades to zero. With a limit of 30, 45 uses t 0.5
                // and becomes 22.5; 60 or more gives 0. The value is then negated, so 45 ends as
                // -0.25.
                pitchAngle = Mathf.Lerp(pitchAngle, 0, (pitchAngle / TreeBillboardAngleLimit) - 1);
            }

            // Billboard grass points away from the floor when camera angle is above 0
            pitchAngle *= -1;
        }

        // Normalize
        pitchAngle /= 90.0f;

        // The vector's length and sign now carry the normalized pitch.
        billboardForward *= pitchAngle;

        Shader.SetGlobalVector("_AfsBillboardCameraForward", new Vector4(billboardForward.x, billboardForward.y, billboardForward.z, 1));

        PositionCache = positionFinal;
    }

    public void FocusRagdoll(GameObject newDoll)
    {
        RagdollFocus = true;
        _ragdollObject = newDoll.transform;

        // Starts the ragdoll view from the player's current camera pose and seeds both springs
        // from it.
        _transform.position = _focusedPlayer.PlayerCamera.RenderData.CamPositionWorldSpace;
        _transform.rotation = _focusedPlayer.PlayerCamera.RenderData.CamRotationWorldSpace;

        RotationSpring.CurrentValue = _transform.rotation * Vector3.forward;
        ThirdPersonPositionSpring.CurrentValue = _transform.position;
    }

    public void FocusPlayer(GameObject target)
    {
        // Clears ragdoll focus so LateUpdate follows the player camera data again; the focused
        // player stays the same.
        RagdollFocus = false;
    }

    public void HandleJumpNicely()
    {
        // LateUpdate blends from this pose to the computed one over 0.5 seconds.
        _smoothTimeLeft = .5f;

        _smoothStartPosition = _transform.position;
        _smoothStartRotation = _transform.rotation;
    }

    private bool IsFirstPersonNearClipSafe(Vector3 firstPosition, Quaternion rotation, int layerMask)
    {
        // Tests a flat near-plane box at the given position using corners filled earlier in
        // LateUpdate, so this must run after CalculateFrustumCorners. Returns true when nothing on
        // the mask overlaps.
        Vector3 hitBox = _frustrumCorners[2];
        hitBox.z = 0;
        bool inSolid = Physics.CheckBox(firstPosition, hitBox, rotation, layerMask, QueryTriggerInteraction.Ignore);

        if (DebugMode)
        {
            DebugHelper.DrawCube(firstPosition, hitBox, rotation, inSolid ? Color.red : Color.green, Time.deltaTime);
        }

        return !inSolid;
    }
}
