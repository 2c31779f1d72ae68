/*
 * Turns keyboard and mouse into InputControls snapshots for a first-person player. Update runs
 * every frame, toggling UI focus with Tab, locking the cursor when unfocused, and accumulating
 * mouse motion and held buttons. SampleInput, called by another component at its own rate,
 * consumes those buffers into a look direction and key states, and filters one-shot actions so
 * they fire once per press.
 */
using UnityEngine;

[SDKScriptAttribute(Full = true)]
public class TestFPSInputController : MonoBehaviour
{
	public float xSensitivity = 3f;

	public float ySensitivity = 3f;

	public float MinY = -89f;

	public float MaxY = 89f;

	private float _rotationX;

	private float _rotationY;

	private InputControls _lastInput;

	private InputControls _lastInputRaw;

	private Vector3 _baseDirectionVector = new Vector3(0f, 0f, 1f);

	private float _mouseBufferX;

	private float _mouseBufferY;

	private bool _jumpSinceLastUpdate;

	private bool _primarySinceLastUpdate;

	public float MouseWheelIncrementSize = 0.1f;

	public Vector2[] _smoothMouseBuffer;

	public bool SmoothMouse = true;

	public int SmoothSteps = 3;

	public float SightedSensitivityScale = 0.6f;

	public EPerspective Perspective;

	private bool _lastToggle;

	private Vector2 _lastMouseSample = Vector2.zero;

	private bool _uiFocused = true;

	public InputControls LastState => _lastInput;

	private void Awake()
	{
		_jumpSinceLastUpdate = false;
		_primarySinceLastUpdate = false;
	}

	private void Start()
	{
		_lastInput.DirectionVector = Vector3.forward;
		_mouseBufferX = 0f;
		_mouseBufferY = 0f;
	}

	private void Update()
	{
		if (Input.GetKey(KeyCode.Tab))
		{
			// Acts only on the frame Tab goes down, so holding it toggles once.
			if (!_lastToggle)
			{
				_uiFocused = !_uiFocused;
			}
			_lastToggle = true;
		}
		else
		{
			_lastToggle = false;
		}
		Cursor.visible = _uiFocused;
		Cursor.lockState = (_uiFocused ? CursorLockMode.None : CursorLockMode.Locked);
		if (!_uiFocused)
		{
			// Motion accumulates until the next GetDirectionVector call, so none is lost when
			// sampling runs slower than frames.
			_mouseBufferX += Input.GetAxis("Mouse X");
			_mouseBufferY += Input.GetAxis("Mouse Y");
		}
		_jumpSinceLastUpdate = _jumpSinceLastUpdate || Input.GetButton("Jump");
		_primarySinceLastUpdate = _primarySinceLastUpdate || Input.GetButton("Fire1");
	}

	public Vector3 GetDirectionVector()
	{
		_lastMouseSample = new Vector2(_rotationX, _rotationY);
		_rotationX += _mouseBufferX * xSensitivity;
		_rotationY += _mouseBufferY * ySensitivity;
		_mouseBufferX = 0f;
		_mouseBufferY = 0f;
		// When yaw wraps, the previous angle shifts by the same 360 so the average below stays
		// between old and new, e.g. 350 plus 15 wraps to 5, previous becomes -10, giving -2.5, the
		// same heading as 357.5.
		_lastMouseSample.x = ((_rotationX > 360f) ? (_lastMouseSample.x - 360f) : _lastMouseSample.x);
		_lastMouseSample.x = ((_rotationX < -360f) ? (_lastMouseSample.x + 360f) : _lastMouseSample.x);
		_rotationX = ((_rotationX > 360f) ? (_rotationX - 360f) : _rotationX);
		_rotationX = ((_rotationX < -360f) ? (_rotationX + 360f) : _rotationX);
		_rotationY = Mathf.Clamp(_rotationY, MinY, MaxY);
		// Uses the midpoint between the previous and new angles rather than the new angle alone.
		Quaternion yawRotation = Quaternion.AngleAxis((_rotationX + _lastMouseSample.x) / 2f, Vector3.up);
		Quaternion pitchRotation = Quaternion.AngleAxis((_rotationY + _lastMouseSample.y) / 2f, Vector3.left);
		Vector3 pitchedDirection = pitchRotation * _baseDirectionVector;
		return yawRotation * pitchedDirection;
	}

	public InputControls SampleInput()
	{
		InputControls inputControls = _lastInput;
		if (_uiFocused)
		{
			// While the UI has focus, the last direction and movement keys are kept but jump,
			// crouch and sprint are cleared.
			inputControls.Jump = false;
			inputControls.Crouch = false;
			inputControls.Sprint = false;
		}
		else
		{
			inputControls = new InputControls
			{
				DirectionVector = GetDirectionVector(),
				StrafeLeft = Input.GetKey(KeyCode.A),
				StrafeRight = Input.GetKey(KeyCode.D),
				Forward = Input.GetKey(KeyCode.W),
				Backward = Input.GetKey(KeyCode.S),
				Jump = (_jumpSinceLastUpdate || Input.GetKey(KeyCode.Space)),
				Crouch = Input.GetKey(KeyCode.C),
				Sprint = Input.GetKey(KeyCode.LeftShift)
			};
		}
		InputControls rawInput = inputControls;
		// Jump and perspective change pass only on the sample where the unfiltered value turns
		// true, so a held key fires once.
		inputControls.Jump = (_lastInputRaw.Jump ? false : inputControls.Jump);
		inputControls.ChangePerspective = (_lastInputRaw.ChangePerspective ? false : inputControls.ChangePerspective);
		_jumpSinceLastUpdate = false;
		_primarySinceLastUpdate = false;
		// The unfiltered state is kept for the next comparison; storing the filtered one would let
		// a held key fire again every other sample.
		_lastInputRaw = rawInput;
		_lastInput = inputControls;
		return inputControls;
	}
}
