/*
 * Turns Rewired player input into InputControls snapshots for a first-person player on the client.
 * Rewired event handlers registered in Awake latch discrete button states into _lastInput. Update
 * buffers look axes, scroll and held jump or fire between samples. SampleInput then merges that
 * latched state with live button polls, turns buffered look into a direction vector through
 * GetDirectionVector, applies edge detection and clears the one-shot triggers. The server resets
 * the view through the RPCResetViewAngle RPC, and other code can overwrite or nudge yaw and pitch.
 * Sensitivities are loaded from configuration on net instantiation and saved on destroy.
 */
using System;
using UnityEngine;
using Rewired;
using uLink;

public class FPSInputController : HurtMonoBehavior
{
    private Rewired.Player _playerInput;
    /// <summary>
    /// When true, SampleInput leaves the hotbar slot alone and the scroll total is not drained.
    /// </summary>
    public static bool DisableHotbarScroll;
    /// <summary>
    /// Holds state latched by the event handlers between samples; SampleInput copies it into its
    /// result and stores the result back here, so it also holds the previous sample.
    /// </summary>
    private InputControls _lastInput;
    /// <summary>
    /// Holds the previous sample's values before edge detection, so Jump, Crouch and
    /// ChangePerspective fire only on the sample where they turn on.
    /// </summary>
    private InputControls _lastInputRaw;

    /// <summary>
    /// Yaw and pitch in degrees; GetDirectionVector wraps _rotationX within ±360 and clamps
    /// _rotationY to MinY..MaxY.
    /// </summary>
    private float _rotationX;
    private float _rotationY;
    /// <summary>
    /// Look-axis deltas summed across frames by Update, then consumed and zeroed by
    /// GetDirectionVector, so the frame rate and the sample rate can differ.
    /// </summary>
    private float _mouseBufferX;
    private float _mouseBufferY;
    /// <summary>
    /// Signed scroll total that SampleInput drains in MouseWheelIncrementSize steps to move the
    /// hotbar slot.
    /// </summary>
    private float _mouseWheelAccum;

    /// <summary>
    /// Set when Jump or PrimaryFire was held during any Update since the last sample, so a press
    /// shorter than the sampling interval is not lost.
    /// </summary>
    private bool _jumpSinceLastUpdate;
    private bool _primarySinceLastUpdate;

    /// <summary>
    /// Counts consecutive samples with PrimaryFire held. It lets a latched short press count only
    /// when the button was not already held.
    /// </summary>
    private int _primaryConsecutiveTicks;
    /// <summary>
    /// Set to 5 on a sprint press and decremented once per sample; SprintTrigger is reported while
    /// it is above zero.
    /// </summary>
    private int SprintTriggerTimeout;

    [SerializeField] public float xSensitivity = 3f;
    [SerializeField] public float ySensitivity = 3f;
    [SerializeField]
    public float MinY = -60F;
    [SerializeField]
    public float MaxY = 60F;
    [SerializeField]
    public float MouseWheelIncrementSize = 0.1f;

    private float _last_lookX, _last_lookY;
    /// <summary>
    /// Scales both sensitivities and is changed only through SetSensitivityMultiplier.
    /// </summary>
    private float _sensitivityMultiplier = 0.6f;

    private readonly Vector3 _baseDirectionVector = Vector3.forward;

    /// <summary>
    /// Yaw and pitch from before the newest buffered movement, blended into the output to smooth
    /// it.
    /// </summary>
    private Vector2 _lastMouseSample = Vector2.zero;

    public FPSInputController()
    {
    }

    /// <summary>
    /// True when no UI element holds focus; the handlers and SampleInput use it to keep gameplay
    /// input out while menus are open.
    /// </summary>
    public bool HasFocus
    {
        get { return !UIFocusManager.Instance.UIFocused; }
    }

    void Awake()
    {
        _primaryConsecutiveTicks = 0;
        _jumpSinceLastUpdate = false;
        _primarySinceLastUpdate = false;
        // Registration reads the player input from GameManager, so GameManager's current player
        // input must exist before Awake runs.
        _playerInput = Singleton<GameManager>.Instance.CurrentPlayerInput;

        // Registers press events for all actions. Hotbar actions only need a press, because they
        // just set a slot.
        _playerInput.AddInputEventDelegate(OnCrouchAction, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, "Crouch");
        _playerInput.AddInputEventDelegate(OnSprintAction, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, "Sprint");
        _playerInput.AddInputEventDelegate(OnHotbar1Action, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, "Hotbar1");
        _playerInput.AddInputEventDelegate(OnHotbar2Action, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, "Hotbar2");
        _playerInput.AddInputEventDelegate(OnHotbar3Action, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, "Hotbar3");
        _playerInput.AddInputEventDelegate(OnHotbar4Action, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, "Hotbar4");
        _playerInput.AddInputEventDelegate(OnHotbar5Action, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, "Hotbar5");
        _playerInput.AddInputEventDelegate(OnHotbar6Action, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, "Hotbar6");
        _playerInput.AddInputEventDelegate(OnHotbar7Action, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, "Hotbar7");
        _playerInput.AddInputEventDelegate(OnHotbar8Action, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, "Hotbar8");
        _playerInput.AddInputEventDelegate(OnDropItemAction, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, "DropItem");
        _playerInput.AddInputEventDelegate(OnReloadAction, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, "Reload");
        _playerInput.AddInputEventDelegate(OnHeadLookAction, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, "Headlook");
        _playerInput.AddInputEventDelegate(OnUseAction, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, "Use");
        _playerInput.AddInputEventDelegate(OnChangePerspectiveAction, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, "ChangePerspective");
        _playerInput.AddInputEventDelegate(OnPrimaryAction, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, "PrimaryFire");
        _playerInput.AddInputEventDelegate(OnSecondaryAction, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, "SecondaryFire");

        // Registers release events for held actions, so their latched flag clears when the button
        // is let go.
        _playerInput.AddInputEventDelegate(OnCrouchAction, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, "Crouch");
        _playerInput.AddInputEventDelegate(OnSprintAction, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, "Sprint");
        _playerInput.AddInputEventDelegate(OnDropItemAction, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, "DropItem");
        _playerInput.AddInputEventDelegate(OnReloadAction, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, "Reload");
        _playerInput.AddInputEventDelegate(OnHeadLookAction, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, "Headlook");
        _playerInput.AddInputEventDelegate(OnUseAction, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, "Use");
        _playerInput.AddInputEventDelegate(OnChangePerspectiveAction, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, "ChangePerspective");
        _playerInput.AddInputEventDelegate(OnPrimaryAction, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, "PrimaryFire");
        _playerInput.AddInputEventDelegate(OnSecondaryAction, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, "PrimaryFire");
    }

    private void OnPrimaryAction(InputActionEventData inputActionEventData)
    {
        // When the UI has focus the event still passes if the flag is set, so a release can clear
        // a held button instead of leaving it stuck on. InputLocked blocks every event.
        if ((!HasFocus && !_lastInput.PrimaryTrigger) || UIFocusManager.Instance.InputLocked)
        {
            return;
        }

        // ORed so that a press latched since the last sample survives a release before SampleInput
        // runs; SampleInput clears it after each sample.
        _lastInput.PrimaryTrigger |= inputActionEventData.GetButton();
    }

    private void OnSecondaryAction(InputActionEventData inputActionEventData)
    {
        if ((!HasFocus && !_lastInput.SecondaryTrigger) || UIFocusManager.Instance.InputLocked)
        {
            return;
        }

        _lastInput.SecondaryTrigger |= inputActionEventData.GetButton();
    }

    private void OnCrouchAction(InputActionEventData inputActionEventData)
    {
        if ((!HasFocus && !_lastInput.Crouch) || UIFocusManager.Instance.InputLocked)
        {
            return;
        }

        _lastInput.Crouch = inputActionEventData.GetButton();
    }

    private void OnSprintAction(InputActionEventData inputActionEventData)
    {
        if ((!HasFocus && !_lastInput.Sprint) || UIFocusManager.Instance.InputLocked)
        {
            return;
        }

        // Trace: a press sets the timeout to 5, and the next five samples see 5, 4, 3, 2 and 1 and
        // report SprintTrigger. A release sets it to 0 and stops the trigger at once.
        _lastInput.Sprint = inputActionEventData.GetButton();
        if (_lastInput.Sprint)
        {
            SprintTriggerTimeout = 5;
        }
        else
        {
            SprintTriggerTimeout = 0;
        }
    }

    private void OnHotbar1Action(InputActionEventData inputActionEventData)
    {
        if (!HasFocus || UIFocusManager.Instance.InputLocked)
        {
            return;
        }

        // The hotbar handlers map Hotbar1..Hotbar8 to slot indices 0..7.
        _lastInput.DesiredHotbarSlot = 0;
    }

    private void OnHotbar2Action(InputActionEventData inputActionEventData)
    {
        if (!HasFocus || UIFocusManager.Instance.InputLocked)
        {
            return;
        }

        _lastInput.DesiredHotbarSlot = 1;
    }

    private void OnHotbar3Action(InputActionEventData inputActionEventData)
    {
        if (!HasFocus || UIFocusManager.Instance.InputLocked)
        {
            return;
        }

        _lastInput.DesiredHotbarSlot = 2;
    }

    private void OnHotbar4Action(InputActionEventData inputActionEventData)
    {
        if (!HasFocus || UIFocusManager.Instance.InputLocked)
        {
            return;
        }

        _lastInput.DesiredHotbarSlot = 3;
    }

    private void OnHotbar5Action(InputActionEventData inputActionEventData)
    {
        if (!HasFocus || UIFocusManager.Instance.InputLocked)
        {
            return;
        }

        _lastInput.DesiredHotbarSlot = 4;
    }

    private void OnHotbar6Action(InputActionEventData inputActionEventData)
    {
        if (!HasFocus || UIFocusManager.Instance.InputLocked)
        {
            return;
        }

        _lastInput.DesiredHotbarSlot = 5;
    }

    private void OnHotbar7Action(InputActionEventData inputActionEventData)
    {
        if (!HasFocus || UIFocusManager.Instance.InputLocked)
        {
            return;
        }

        _lastInput.DesiredHotbarSlot = 6;
    }

    private void OnHotbar8Action(InputActionEventData inputActionEventData)
    {
        if (!HasFocus || UIFocusManager.Instance.InputLocked)
        {
            return;
        }

        _lastInput.DesiredHotbarSlot = 7;
    }

    private void OnReloadAction(InputActionEventData inputActionEventData)
    {
        if ((!HasFocus && !_lastInput.Reload) || UIFocusManager.Instance.InputLocked)
        {
            return;
        }

        _lastInput.Reload = inputActionEventData.GetButton();
    }

    private void OnHeadLookAction(InputActionEventData inputActionEventData)
    {
        if ((!HasFocus && !_lastInput.Headlook) || UIFocusManager.Instance.InputLocked)
        {
            return;
        }

        _lastInput.Headlook = inputActionEventData.GetButton();
    }

    private void OnUseAction(InputActionEventData inputActionEventData)
    {
        if ((!HasFocus && !_lastInput.Use) || UIFocusManager.Instance.InputLocked)
        {
            return;
        }

        _lastInput.Use = inputActionEventData.GetButton();
    }

    private void OnChangePerspectiveAction(InputActionEventData inputActionEventData)
    {
        if ((!HasFocus && !_lastInput.ChangePerspective) || UIFocusManager.Instance.InputLocked)
        {
            return;
        }

        _lastInput.ChangePerspective = inputActionEventData.GetButton();
    }

    private void OnDropItemAction(InputActionEventData inputActionEventData)
    {
        if ((!HasFocus && !_lastInput.DropItem) || UIFocusManager.Instance.InputLocked)
        {
            return;
        }

        _lastInput.DropItem = inputActionEventData.GetButton();
    }

    private void OnDestroy()
    {
        // Only the owning player's sensitivities are saved.
        if (networkView.isMine)
        {
            ConfigurationManager.SetFloat("xsens", xSensitivity);
            ConfigurationManager.SetFloat("ysens", ySensitivity);
        }

        // Unsubscribing is skipped when there is no player input, the game is quitting or the
        // player is not playing. A NullReferenceException during removal is ignored.
        if (_playerInput == null || GameManager.IsQuitting() || !_playerInput.isPlaying)
        { 
            return;
        }

        try
        {
            _playerInput.RemoveInputEventDelegate(OnCrouchAction, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, "Crouch");
            _playerInput.RemoveInputEventDelegate(OnSprintAction, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, "Sprint");
            _playerInput.RemoveInputEventDelegate(OnHotbar1Action, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, "Hotbar1");
            _playerInput.RemoveInputEventDelegate(OnHotbar2Action, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, "Hotbar2");
            _playerInput.RemoveInputEventDelegate(OnHotbar3Action, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, "Hotbar3");
            _playerInput.RemoveInputEventDelegate(OnHotbar4Action, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, "Hotbar4");
            _playerInput.RemoveInputEventDelegate(OnHotbar5Action, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, "Hotbar5");
            _playerInput.RemoveInputEventDelegate(OnHotbar6Action, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, "Hotbar6");
            _playerInput.RemoveInputEventDelegate(OnHotbar7Action, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, "Hotbar7");
            _playerInput.RemoveInputEventDelegate(OnHotbar8Action, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, "Hotbar8");
            _playerInput.RemoveInputEventDelegate(OnDropItemAction, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, "DropItem");
            _playerInput.RemoveInputEventDelegate(OnReloadAction, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, "Reload");
            _playerInput.RemoveInputEventDelegate(OnHeadLookAction, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, "Headlook");
            _playerInput.RemoveInputEventDelegate(OnUseAction, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, "Use");
            _playerInput.RemoveInputEventDelegate(OnChangePerspectiveAction, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, "ChangePerspective");
            _playerInput.RemoveInputEventDelegate(OnPrimaryAction, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, "PrimaryFire");
            _playerInput.RemoveInputEventDelegate(OnSecondaryAction, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, "SecondaryFire");

            _playerInput.RemoveInputEventDelegate(OnCrouchAction, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, "Crouch");
            _playerInput.RemoveInputEventDelegate(OnSprintAction, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, "Sprint");
            _playerInput.RemoveInputEventDelegate(OnDropItemAction, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, "DropItem");
            _playerInput.RemoveInputEventDelegate(OnReloadAction, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, "Reload");
            _playerInput.RemoveInputEventDelegate(OnHeadLookAction, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, "Headlook");
            _playerInput.RemoveInputEventDelegate(OnUseAction, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, "Use");
            _playerInput.RemoveInputEventDelegate(OnChangePerspectiveAction, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, "ChangePerspective");
            _playerInput.RemoveInputEventDelegate(OnPrimaryAction, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, "PrimaryFire");
            _playerInput.RemoveInputEventDelegate(OnSecondaryAction, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, "PrimaryFire");
        }
        catch (NullReferenceException)
        {

        }
    }

    /// <summary>
    /// On a client, loads the saved sensitivities for the locally owned player. The current
    /// inspector values serve as defaults when nothing is stored.
    /// </summary>
    public void OnNetInstantiate()
    {
        //if this is an actual player
        if (uLink.Network.isClient && networkView.isMine)
        {
            xSensitivity = ConfigurationManager.GetFloat("xsens", xSensitivity);
            ySensitivity = ConfigurationManager.GetFloat("ysens", ySensitivity);
        }
    }

    [uLink.RPC]
    void RPCResetViewAngle(Quaternion viewAngle, uLink.NetworkMessageInfo info)
    {
        // The server keeps no local view, so it ignores the RPC.
        if (uLink.Network.isServer)
        {
            return;
        }
        this.ResetViewAngle(viewAngle);
    }

    public void ResetViewAngle(Quaternion viewAngle)
    {
        // Euler x arrives in 0..360. Values above 180 become negative so pitch is signed, then the
        // sign is flipped because pitch rotates about Vector3.left. Example: euler x 350 gives
        // -10, so _rotationY is 10.
        this._rotationX = viewAngle.eulerAngles.y;
        float x = viewAngle.eulerAngles.x;
        if (x > 180f)
        {
            x -= 360f;
        }
        this._rotationY = -x;
    }

    void Start()
    {
        // Gives _lastInput a forward direction, because a sample taken while the UI is focused
        // returns a copy of it.
        _lastInput.DirectionVector = Vector3.forward;
        _mouseBufferX = 0;
        _mouseBufferY = 0;
        _mouseWheelAccum = 0;
    }

    public void SetSensitivityMultiplier(float multiplier)
    {
        _sensitivityMultiplier = multiplier;
    }

    void Update()
    {
        // The server reads no local devices.
        if (uLink.Network.isServer)
        {
            return;
        }

        bool uiFocused = Singleton<UIFocusManager>.Instance.UIFocused;
        if (!uiFocused)
        {
            float lx, ly;
            // Without mouse lock, the cursor is released and shown every frame, and the raw look
            // values are also kept in the _last_look fields.
            if (Singleton<GameManager>.Instance.NoMouseLock)
            {
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;

                lx = _playerInput.GetAxis("LookX");
                ly = _playerInput.GetAxis("LookY");
                _mouseBufferX += lx;
                _mouseBufferY += ly;
                _last_lookX = lx;
                _last_lookY = ly;
            }
            else
            {
                _mouseBufferX += _playerInput.GetAxis("LookX");
                _mouseBufferY += _playerInput.GetAxis("LookY");
            }

            float wheel = _playerInput.GetAxis("Scroll");
            if (Math.Abs(wheel) > 0.001)
            {
                // Scrolls in the same direction add up, while a scroll against the stored
                // direction discards the stored amount. Example: accum -0.05 and wheel 0.1 give
                // max(0.1, 0.05) = 0.1.
                _mouseWheelAccum = wheel > 0 ? Math.Max(wheel, _mouseWheelAccum + wheel) : Math.Min(wheel, _mouseWheelAccum + wheel);
            }
        }

        // Latches held Jump and PrimaryFire across frames, even while the UI is focused;
        // SampleInput clears both.
        _jumpSinceLastUpdate = _jumpSinceLastUpdate || _playerInput.GetButton("Jump");
        _primarySinceLastUpdate = _primarySinceLastUpdate || _playerInput.GetButton("PrimaryFire");
    }

    /// <summary>
    /// Adds buffered look times sensitivity and multiplier to yaw and pitch, wraps yaw and clamps
    /// pitch. It returns Vector3.forward rotated by pitch, then yaw. Each output angle is 70% the
    /// new value and 30% the value before this call, which softens sudden jumps.
    /// </summary>
    public Vector3 GetDirectionVector()
    {
        _lastMouseSample = new Vector2(_rotationX, _rotationY);
        _rotationX = _rotationX + _mouseBufferX * xSensitivity * _sensitivityMultiplier;
        _rotationY = _rotationY + _mouseBufferY * ySensitivity * _sensitivityMultiplier;
        _mouseBufferX = 0;
        _mouseBufferY = 0;

        // Shifts the previous yaw by the same 360 as the current one, so the blend does not swing.
        // Example: previous 355 and new 365 wrap to -5 and 5, giving 0.7*5 + 0.3*-5 = 2 instead of
        // 110.
        _lastMouseSample.x = _rotationX > 360 ? _lastMouseSample.x - 360 : _lastMouseSample.x;
        _lastMouseSample.x = _rotationX < -360 ? _lastMouseSample.x + 360 : _lastMouseSample.x;

        _rotationX = _rotationX > 360 ? _rotationX - 360 : _rotationX;
        _rotationX = _rotationX < -360 ? _rotationX + 360 : _rotationX;

        _rotationY = Mathf.Clamp(_rotationY, MinY, MaxY);

        Quaternion xQuaternion = Quaternion.AngleAxis((_rotationX * .7f) + (_lastMouseSample.x * .3f), Vector3.up);
        Quaternion yQuaternion = Quaternion.AngleAxis((_rotationY * .7f) + (_lastMouseSample.y * .3f), Vector3.left);

        // Pitch is applied first, about the left axis, then yaw about world up.
        Vector3 dirVector = yQuaternion * _baseDirectionVector;
        dirVector = xQuaternion * dirVector;

        return dirVector;
    }

    /// <summary>
    /// Each call consumes buffered look, scroll and the since-last-update flags, and advances the
    /// sprint countdown and edge state, so each call counts as one input tick.
    /// </summary>
    public InputControls SampleInput()
    {
        InputControls result = _lastInput;
        if (!UIFocusManager.Instance.UIFocused)
        {

            if (!FPSInputController.DisableHotbarScroll)
            {
                // Positive scroll moves to a lower slot and negative scroll to a higher one, one
                // slot per MouseWheelIncrementSize. Example: with 0.1 and accum 0.25, two
                // decrements leave 0.05.
                while (_mouseWheelAccum >= MouseWheelIncrementSize)
                {
                    _lastInput.DesiredHotbarSlot--;
                    _mouseWheelAccum -= MouseWheelIncrementSize;
                }

                while (_mouseWheelAccum <= -MouseWheelIncrementSize)
                {
                    _lastInput.DesiredHotbarSlot++;
                    _mouseWheelAccum += MouseWheelIncrementSize;
                }

                // Reduces the slot modulo 8 to match the eight hotbar slots.
                _lastInput.DesiredHotbarSlot = (byte)(_lastInput.DesiredHotbarSlot % 8);
            }
            
            // Polled once, so the same value feeds Primary and the consecutive-tick count.
            bool primaryState = _playerInput.GetButton("PrimaryFire");
            result = new InputControls()
            {
                DirectionVector = GetDirectionVector(),
                StrafeLeft = _playerInput.GetButton("StrafeLeft"),
                StrafeRight = _playerInput.GetButton("StrafeRight"),
                Forward = _playerInput.GetButton("MoveForwards"),
                Backward = _playerInput.GetButton("MoveBackwards"),
                Jump = _jumpSinceLastUpdate || _playerInput.GetButton("Jump"),

                Crouch = _lastInput.Crouch,
                Sprint = _lastInput.Sprint,
                SprintTrigger = SprintTriggerTimeout > 0,

                Primary = primaryState || (_primaryConsecutiveTicks == 0 && _primarySinceLastUpdate),
                PrimaryTrigger = _lastInput.PrimaryTrigger,

                Secondary = _playerInput.GetButton("SecondaryFire"),
                SecondaryTrigger = _lastInput.SecondaryTrigger,

                DesiredHotbarSlot = _lastInput.DesiredHotbarSlot,

                DropItem = _lastInput.DropItem,
                Reload = _lastInput.Reload,
                Headlook = _lastInput.Headlook,
                Use = _lastInput.Use,
                ChangePerspective = _lastInput.ChangePerspective
            };

            // Counting held samples lets Primary use the latched short press only when the button
            // was not held on the previous sample.
            if (primaryState)
            {
                _primaryConsecutiveTicks++;
            }
            else
            {
                _primaryConsecutiveTicks = 0;
            }
        }
        else
        {
            // While the UI has focus, movement, jump, crouch, sprint and use are cleared. The
            // other latched fields and the last direction vector are kept.
            result.Jump = false;
            result.Crouch = false;
            result.Sprint = false;
            result.SprintTrigger = false;
            result.Forward = false;
            result.Backward = false;
            result.StrafeLeft = false;
            result.StrafeRight = false;
            result.Use = false;

            // Dropping the scroll total stops scrolling done in menus from changing the slot
            // later.
            _mouseWheelAccum = 0;
        }

        // raw keeps the values from before edge detection for the next call's comparison.
        InputControls raw = result;

        // Detect if jumping actually happened
        result.Jump = !_lastInputRaw.Jump && result.Jump;
        // Like Jump, ChangePerspective is true only on the sample where it turns on.
        result.ChangePerspective = !_lastInputRaw.ChangePerspective && result.ChangePerspective;

        // Detect if crouching actually happened
        result.Crouch = !_lastInputRaw.Crouch && result.Crouch;

        _jumpSinceLastUpdate = false;
        _primarySinceLastUpdate = false;

        _lastInputRaw = raw;
        _lastInput = result;
        // Triggers are one-shot: they are cleared after being reported, so a press ORed in by the
        // handlers counts once.
        _lastInput.PrimaryTrigger = false;
        _lastInput.SecondaryTrigger = false;
        
        // Counts down the sprint trigger window set in OnSprintAction.
        SprintTriggerTimeout--;
        
        return result;
    }

    /// <summary>
    /// Takes angles as x = pitch and y = yaw and stores yaw and negated pitch, wrapping pitch into
    /// -180..180. Example: x 350 gives -350, wrapped to 10, which matches ResetViewAngle.
    /// </summary>
    public void WriteDirectionClamp(Vector3 clamped)
    {
        _rotationX = clamped.y;
        _rotationY = -clamped.x;

        if (_rotationY < -180)
            _rotationY += 360.0f;
        if (_rotationY > 180)
            _rotationY -= 360.0f;
    }

    public void PushPermutationToDirectionVector(Vector2 permutation)
    {
        // Offsets in degrees are added directly; pitch clamping and yaw wrapping take effect at
        // the next GetDirectionVector.
        _rotationX += permutation.x;
        _rotationY += permutation.y;
    }

    public InputControls GetLastInput()
    {
        // After a sample, this is that sample's result with the triggers cleared.
        return _lastInput;
    }
}
