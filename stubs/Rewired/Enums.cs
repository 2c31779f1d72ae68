// Stand-in for Rewired (input library) enums and event data: the values src names.
namespace Rewired
{
	public enum ControllerType { Keyboard, Mouse, Joystick, Custom }
	public enum ControllerElementType { Axis, Button }
	public enum AxisRange { Full, Positive, Negative }
	public enum Pole { Positive, Negative }
	public enum ModifierKeyFlags { None }
	public enum InputActionType { Axis, Button }
	public enum UpdateLoopType { Update, FixedUpdate, OnGUI }

	public enum InputActionEventType
	{
		ButtonJustPressed,
		ButtonJustReleased,
		ButtonJustDoublePressed,
		ButtonPressedOrRepeating,
	}

	// Passed to input-event delegates; this stand-in never raises input events.
	public struct InputActionEventData
	{
		public InputActionEventType eventType;
		internal bool buttonValue;

		public bool GetButton() { return buttonValue; }
	}
}
