// Stand-in for UnityEngine.Input and KeyCode (Unity engine API): a headless machine with no keyboard or mouse, so nothing is ever pressed.
namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0, Tab = 9, Return = 13, Space = 32,
		Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53,
		A = 97, C = 99, D = 100, S = 115, W = 119,
		KeypadEnter = 271, UpArrow = 273, DownArrow = 274, LeftShift = 304, LeftAlt = 308
	}

	public static class Input
	{
		public static Vector3 mousePosition { get { return Vector3.zero; } }
		public static bool GetKey(KeyCode key) { return false; }
		public static bool GetKeyDown(KeyCode key) { return false; }
		public static bool GetKeyUp(KeyCode key) { return false; }
		public static float GetAxis(string axisName) { return 0f; }
		public static bool GetButton(string buttonName) { return false; }
		public static bool GetMouseButtonUp(int button) { return false; }
	}
}
